/*
 * Turns WebDAV search results into a ListView model for display. LoadListView makes sure the
 * view's Items and Columns lists exist, matches the requested column descriptors against the full
 * tag list from tagHelper, then adds one row per found object and one Column per matched tag. Each
 * row's Tags follow the same order as the Columns it appends. Row flags come from fixed DAV:,
 * BRASARIO: and DMUSER: properties, and permissions are read through tagValueConverter. Two
 * smaller helpers read a server modification date or a plain string value from a property list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Concrete.Internal
{
    public class FoundObjectParseHelper
    {
        private readonly TagHelper tagHelper;
        private readonly TagValueConverter tagValueConverter;
        private readonly DateConverter dateConverter;
        private readonly IContext context;

        public FoundObjectParseHelper(TagHelper tagHelper, IContext context, TagValueConverter tagValueConverter, DateConverter dateConverter)
        {
            this.tagHelper = tagHelper;
            this.context = context;
            this.tagValueConverter = tagValueConverter;
            this.dateConverter = dateConverter;
        }

        /// <summary>
        /// Existing Items and Columns are appended to, not cleared, so loading the same view twice
        /// duplicates its rows and columns.
        /// </summary>
        internal async Task LoadListView(List<FoundObject> foundObjects, List<ITagDescriptor> columns, ListView listView)
        {
            if(listView.Items == null) listView.Items = new List<ListViewItem>();
            if(listView.Columns == null) listView.Columns = new List<Column>();

            var columnsTags = await GetColumnTags(columns);

            LoadItems(foundObjects, columnsTags, listView);
            LoadColumns(columnsTags, listView);
        }

        /// <summary>
        /// Null descriptors and descriptors whose Id matches no tag are dropped, and the result
        /// keeps the order of columns. If several tags share an Id, the first one wins. Example:
        /// [A, null, X], with X unknown, gives [tag A].
        /// </summary>
        internal async Task<List<Tag>> GetColumnTags(List<ITagDescriptor> columns)
        {
            var columnsTags = new List<Tag>();
            var allTags = await tagHelper.AllTags();
            columns.Where(cu => cu != null).ToList().ForEach(c =>
            {
                var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == c.Id);
                if (tag != null) columnsTags.Add(tag);
            });

            return columnsTags;
        }

        internal void LoadItems(List<FoundObject> foundObjects, List<Tag> columns, ListView listView)
        {
            foreach (var foundObject in foundObjects)
            {
                var privilegeSet = tagValueConverter.GetPermissions(foundObject.FoundProperties.FirstOrDefault(p => p.Name == "current-user-privilege-set" && p.Namespace == "DAV:")?.Value);
                // Only Admin and ReadWriteDelete make a row deletable, and only ReadOnly sets
                // IsReadOnly. Any other permission leaves both flags false.
                var isDeletable = false;
                if (privilegeSet == Permission.Admin) isDeletable = true;
                else if (privilegeSet == Permission.ReadWriteDelete) isDeletable = true;
                // IsCheckedOut only checks that DAV:checked-out is present, not its value.
                // CheckedOutToMe compares the checked-out-user text with context.UserName by exact
                // string equality.
                var listViewItem = new ListViewItem
                {
                    Path = foundObject.Path,
                    IsCheckedOut = foundObject.FoundProperties.Any(p => p.Id == "DAV:checked-out"),
                    CheckedOutToMe = foundObject.FoundProperties.FirstOrDefault(p => p.Name == "checked-out-user" && p.Namespace == "BRASARIO:")?.Value?.ToString() == context.UserName,
                    BackgroundColor = foundObject.FoundProperties.FirstOrDefault(p => p.Name == "BackgroundColour" && p.Namespace == "DMUSER:")?.Value?.ToString(),
                    ForegroundColor = foundObject.FoundProperties.FirstOrDefault(p => p.Name == "ForegroundColour" && p.Namespace == "DMUSER:")?.Value?.ToString(),
                    Name = foundObject.FoundProperties.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString(),
                    VersionNumber = foundObject.FoundProperties.FirstOrDefault(p => p.Name == "version-name" && p.Namespace == "DAV:")?.Value?.ToString(),
                    IsReadOnly = privilegeSet == Permission.ReadOnly,
                    IsDeletable = isDeletable,
                    Tags = new List<TagValue>()
                };
                // Each column adds exactly one TagValue, so row tags stay aligned with the
                // columns. A missing or null-valued property gives a TagValue with the column's Id
                // and a null Value, and the converter is not called.
                foreach (var column in columns)
                {
                    var foundProperty = foundObject.FoundProperties.FirstOrDefault(p => p.Id == column.Descriptor.Id);
                    listViewItem.Tags.Add(foundProperty == null || foundProperty.Value == null ? new TagValue {Id = column.Descriptor.Id, Value = null} : tagValueConverter.GetTagValue(column, foundProperty));
                }
                listView.Items.Add(listViewItem);
            }
        }

        /// <summary>
        /// Each tag becomes a Column built from its descriptor and is added after any columns
        /// already present.
        /// </summary>
        internal void LoadColumns(List<Tag> columns, ListView history)
        {
            history.Columns.AddRange(columns.Select(c => new Column(c.Descriptor)));
        }

        internal DateTime? GetServerFileModified(List<PropertyFound> foundProperties)
        {
            // BRASARIO:file-modified takes precedence, and DAV:getlastmodified is used only when
            // that property is missing or has a null value.
            var serverModifiedTag =
                foundProperties.FirstOrDefault(p => p.Id == "BRASARIO:file-modified" )?.Value ?? foundProperties.FirstOrDefault(p => p.Id == "DAV:getlastmodified")?.Value;
            // Null only when neither property exists with a non-null value. Otherwise the raw
            // value is handed to dateConverter for parsing.
            if (serverModifiedTag == null) return null;
            return dateConverter.ToDateTime(serverModifiedTag, null);
        }

        /// <summary>
        /// The first property with a matching Id is used. The result is null when there is no match
        /// or when its Value is null.
        /// </summary>
        internal string PropertyStringValue(List<PropertyFound> foundProperties, string propertyTagId)
        {
            var property = foundProperties.FirstOrDefault(p => p.Id == propertyTagId);
            if (property == null) return null;
            return property.Value?.ToString();
        }
    }
}
