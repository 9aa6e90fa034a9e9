/*
 * Builds a list of column descriptors from an XML element. Each "property" element found at any
 * depth names a tag in its "tag" attribute, and the tag from allTags whose Id matches that name
 * and which may be used as a column is appended. Names with no match are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;

namespace BrasaRio.Services.Concrete.Extensions
{
    internal static class ColumnsExtensions
    {
        internal static void FromXml(this List<ITagDescriptor> columnDescriptors, XElement element, List<Tag> allTags)
        {
            if (columnDescriptors == null)
            {
                columnDescriptors = new List<ITagDescriptor>();
            }
            if (element != null)
            {
                var columnElements = element.Descendants().Where(e => e.Name.LocalName == "property").ToList();
                foreach (var columnElement in columnElements)
                {
                    // Slashes are stripped before matching, so a value of "/Title" is looked up as
                    // "Title". A missing attribute gives a null name.
                    string tagName = columnElement.Attribute("tag")?.Value.Replace("/", "");
                    var tag = allTags.FirstOrDefault(t=>t.Descriptor.Id == tagName && t.CanUseAsColumn);
                    if (tag?.Descriptor != null)
                    {
                        columnDescriptors.Add(tag.Descriptor);
                    }
                }
            }
        }
    }
}
