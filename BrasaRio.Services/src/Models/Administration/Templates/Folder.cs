/*
 * Template folder that adds display columns and requested file metatags to the common name, path,
 * tag values and permissions.
 */
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Models.Administration.Templates
{
    public class Folder : TemplateObjectBase
    {
        public List<ITagDescriptor> Columns { get; set; }
        public List<FileMetatag> RequestedTags { get; set; }
    }
}
