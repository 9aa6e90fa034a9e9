/*
 * Turns tag values and tag ids into WebDAV property changes. Each entry becomes a PropertyToUpdate
 * whose name and namespace come from the matching tag definition or from an ns:name id, and Date
 * values are formatted through the shared DateConverter. It also appends a file-created property
 * taken from a local file's creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Administration.Tags;

namespace BrasaRio.Services.Concrete.Internal.Tags
{
    public class TagPropertyConverter
    {
        private readonly DateConverter dateConverter;
        private readonly IFileSystemHelper fileSystemHelper;

        public TagPropertyConverter(DateConverter dateConverter, IFileSystemHelper fileSystemHelper)
        {
            this.dateConverter = dateConverter;
            this.fileSystemHelper = fileSystemHelper;
        }

        internal List<PropertyToUpdate> PropertiesToUpdate(List<TagValue> tagValues, List<Tag> allTags)
        {
            // A null input yields null, not an empty list.
            if (tagValues == null)
                return null;

            return tagValues.Select(t =>
            {
                var tagDefinition = allTags.FirstOrDefault(a => a.Descriptor.Id == t.Id);

                // Date tags carrying a DateTime are sent as converted strings; any other value,
                // including a Date tag given as a string, passes through unchanged.
                var property = new PropertyToUpdate
                {
                    Name = tagDefinition?.Descriptor.Name ?? t.Id,
                    Namespace = tagDefinition?.Descriptor.Namespace ?? string.Empty,
                    Remove = false,
                    Value = tagDefinition?.TypeDefinition.Type == TagType.Date && t.Value is DateTime ? dateConverter.ConvertToString((DateTime)t.Value) : t.Value
                };

                // This runs after the initializer, so a prefixed id wins over the definition: id
                // ns:title becomes Name title and Namespace ns:, whatever the definition says.
                SetNameAndNameSpace(t.Id, property);

                return property;
            }).ToList();
        }

        internal List<PropertyToUpdate> PropertiesToRemove(List<string> tags, List<Tag> allTags)
        {
            if (tags == null)
                return null;

            return tags.Select(id =>
            {
                var tagDefinition = allTags.FirstOrDefault(a => a.Descriptor.Id == id);

                var idSplit = id.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                // Here the definition wins, and the id is split only when no definition matches,
                // the reverse of PropertiesToUpdate. Empty parts are dropped, so an unknown id :x
                // stays whole as the Name with an empty namespace.
                var property = new PropertyToUpdate
                {
                    Name = tagDefinition?.Descriptor.Name ?? (idSplit.Length > 1 ? idSplit[1] : id),
                    Namespace = tagDefinition?.Descriptor.Namespace ?? (idSplit.Length > 1 ? idSplit[0] + ":" : string.Empty),
                    Remove = true
                };

                return property;
            }).ToList();
        }

        internal void SetFileCreatedDate(List<PropertyToUpdate> properties, string localFileName)
        {
            // The local file's creation time is sent as a BRASARIO file-created property,
            // formatted the same way as Date tags.
            var fileInfo = fileSystemHelper.CheckFile(localFileName);

            properties.Add(new PropertyToUpdate
            {                
                Name = "file-created",
                Namespace = "BRASARIO:",
                Remove = false,
                Value = dateConverter.ConvertToString(fileInfo.Created.DateTime)
            });
        }

        private void SetNameAndNameSpace(string tagId, PropertyToUpdate property)
        {
            // Only the first two parts are used: a:b:c gives Name b and Namespace a:.
            var idSplit = tagId.Split(new[] { ':' });

            if (idSplit.Length > 1)
            {
                property.Name = idSplit[1];
                property.Namespace = idSplit[0] + ":";
            }
            else
            {
                property.Name = property.Name ?? tagId;
            }
        }
    }
}
