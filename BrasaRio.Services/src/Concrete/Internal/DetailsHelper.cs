using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using BrasaRioTerms = BrasaRio.Localizations.Properties.Services.ServicesTerms;

namespace BrasaRio.Services.Concrete.Internal
{
    public class DetailsHelper
    {
        private readonly TagHelper tagHelper;
        private readonly WebDavHelper webDavHelper;
        private readonly TagValueConverter tagValueConverter;

        public DetailsHelper(
            TagHelper tagHelper,
            WebDavHelper webDavHelper,
            TagValueConverter tagValueConverter)
        {
            this.tagHelper = tagHelper;
            this.webDavHelper = webDavHelper;
            this.tagValueConverter = tagValueConverter;
        }

        /// <summary>
        /// Get all values for object regardless of permissions etc 
        /// (all values that are on webdav server). 
        /// 
        /// For "simple" file and folder values and permissions
        /// (with known/readable names) and "normal" 
        /// (string/int etc. values) without permissions
        /// </summary>
        internal async Task<List<TagValueDetailed>> GetDetailedTagValues(DavPath path)
        {
            PropertyFindResult findProperties;
            var foundProperties = new List<TagValueDetailed>();

            //first we'll read all tags
            var allTags = await tagHelper.AllTags();

            //get properties and values for concrete file or folder
            findProperties = await webDavHelper.Client.PropertyFind(path, Depth.CurrentOnly, null);
            if (!findProperties.Success)
            {
                throw new Exception(string.Format(BrasaRioTerms.Details_Message_CannotGetPropertyValuesFor, path));
            }

            // The lookup compares against the requested path, so a resource the server reports
            // under a different path form is not matched and the method throws below.
            var mainFolder = findProperties.FoundObjects
                .FirstOrDefault(o => o.Path == path);
            if (mainFolder == null)
            {
                throw new Exception(string.Format(BrasaRioTerms.Details_Message_CannotFindResource, path));
            }

            foreach (var foundProperty in mainFolder.FoundProperties)
            {
                // Values given as XML element lists (structured values) are left out of the
                // detailed view.
                if ((foundProperty.Value is IEnumerable<System.Xml.Linq.XElement>))
                {
                    continue; //"special" values are skipped this way
                }

                var tag = allTags
                    .FirstOrDefault(t => t.Descriptor.Id == foundProperty.Id);
                // A property is kept only when a matching tag exists and is viewable, except
                // checked-out-user, which is kept whenever it matches a tag, even a non-viewable
                // one.
                if ((tag == null || tag.IsViewable == false) &&
                     (tag?.Descriptor.Id != "BRASARIO:checked-out-user"))
                {
                    continue;    //special tag "checked-out-user" 
                                 //must be visible (even if we "cannot see it")
                }

                var value = new TagValueDetailed
                {
                    IsKnown = (tag?.ParentGroupName != null)
                };
                value.Type = value.IsKnown ? tag.TypeDefinition.Type : TagType.String;
                value.Tag = tag?.Descriptor;
                value.Name = tag?.Descriptor.DisplayName ?? foundProperty.Name;
                // The converter gets null for an unmatched tag; only the converted value is
                // stored, not its wrapper.
                value.Value = tagValueConverter.GetTagValue(tag, foundProperty)?.Value;

                foundProperties.Add(value);
            }
            return foundProperties;
        }

        /// <summary>
        /// Values for folders are not distinguished with ":folder:" namespace in foundProperty
        /// in opposite to values for files.
        /// Therefore we need to know all metatags (names) and their values
        /// and only select/show those matching "folder" definition.
        /// </summary>
        internal async Task<List<TagValueDetailed>> GetFolderTagValues(DavPath path)
        {
            var folderProperties = await webDavHelper.Client.PropertyFind(path, Depth.CurrentOnly, null);
            if (!folderProperties.Success)
            {
                throw new Exception(string.Format(BrasaRioTerms.Details_Message_CannotGetPropertyValuesFor, path));
            }
            var allTags = await tagHelper.AllTags();
            // With depth zero only the requested folder comes back, so the first found object is
            // taken without comparing paths.
            var folder = folderProperties.FoundObjects.FirstOrDefault();

            var tagsProperties = new List<TagValueDetailed>();

            if (folder != null) //should be unique anyway
            {
                foreach (var foundProperty in folder.FoundProperties)
                {
                    //need to find name
                    var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == foundProperty.Id);

                    //in some situation there can be properties that we don't know (other programs, version changes etc)
                    //so we'll ADD it as possibly modifiable (if we can't read it we cannot change it anyway)
                    if (tag == null)
                    {
                        // An unknown property gets a placeholder tag built from its raw name and
                        // namespace, so it is judged by the editable rule below.
                        tag = new Tag
                        {
                            TagDescriptor = new TagDescriptor
                            {
                                Name = foundProperty.Name,
                                Namespace = foundProperty.Namespace
                            }
                        };
                    }

                    // Folder-defined ids are always candidates; any other property needs an
                    // editable tag, so read-only extra properties are dropped.
                    if (!DetailsProperties.Folder.AllIds.Contains(foundProperty.Id)
                        && !tag.IsEditable)
                    {
                        //only properties set by user
                        continue;
                    }

                    var tagValue = new TagValueDetailed
                    {
                        IsKnown = (tag.ParentGroupName != null),
                        Name = tag.Descriptor.DisplayName,
                        Tag = tag.Descriptor,
                        Type = tag.TypeDefinition.Type
                    };

                    // Null values are dropped before the id switch, so the special cases below
                    // never see a missing value.
                    var value = tagValueConverter.GetTagValue(tag, foundProperty);

                    if (value.Value == null)
                    {
                        continue;   //some properties can have no value > "you shall not pass"
                    }

                    switch (foundProperty.Id)
                    {
                        // The column list is expanded into one entry per column with its name and
                        // type; an empty list hides the whole property.
                        case "BRASARIO:viewcolumns":
                            var viewColumns = value.Value as List<TagDescriptor>;
                            if ((viewColumns == null) || 
                                (viewColumns.Count() == 0))
                            {
                                continue;
                            }
                            tagValue.Value = ViewColumnsValue(viewColumns, allTags);
                            tagsProperties.Add(tagValue);
                            continue;

                        // The file metatag list becomes one entry per metatag, whose value shows
                        // whether it is required; an empty list hides the property.
                        case "BRASARIO:filemetatags":
                            var fileMetatags = value.Value as List<FileMetatag>;
                            if ((fileMetatags == null) || 
                                (fileMetatags.Count() == 0))
                            {
                                continue;
                            } 
                            tagValue.Value = FileMetatagsValue(fileMetatags, allTags);
                            tagsProperties.Add(tagValue);
                            continue;
                    }

                    // Only known string tags with empty text are hidden; the cast assumes a known
                    // string tag always converts to a string value.
                    if ((tagValue.Type == TagType.String) 
                        && 
                        (tagValue.IsKnown == true) 
                        && 
                        (string.IsNullOrEmpty((string)value.Value)))
                    {
                        continue;       //simple empty strings are not shown
                    }

                    tagValue.Value = value.Value;
                    tagsProperties.Add(tagValue);
                }
            }
            return tagsProperties;
        }

        private List<TagValueDetailed> ViewColumnsValue(List<TagDescriptor> columns, List<Tag> allTags)
        {
            var value = columns.Select(c => { 
                // Columns with no matching tag still produce an entry, with null name and
                // descriptor and the default type.
                var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == c.Id);
                return new TagValueDetailed {
                    IsKnown = (tag?.ParentGroupName != null),
                    Name = tag?.Descriptor.DisplayName,
                    Tag = tag?.Descriptor,
                    Type = tag?.TypeDefinition.Type ?? TagType.String
                };
            }).ToList();

            return value;
        }

        private List<TagValueDetailed> FileMetatagsValue(List<FileMetatag> fileMetatags, List<Tag> allTags)
        {
            var value = fileMetatags.Select(m => { 
                var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == m.Id);
                return new TagValueDetailed {
                    IsKnown = (tag?.ParentGroupName != null),
                    Name = tag?.Descriptor.DisplayName,
                    Tag = tag?.Descriptor,
                    Type = TagType.String,
                    Value = m.IsRequired ? "Yes" : "No"
                };
            }).ToList();
            return value;
        }
    }
}
