/*
 * Template with the same columns and requested tags as Folder, plus an ApplyRetrospectively flag.
 */
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Models.Administration.Templates
{
    public class Template : TemplateObjectBase
    {
        public bool ApplyRetrospectively { get; set; }
        public List<ITagDescriptor> Columns { get; set; }
        public List<FileMetatag> RequestedTags { get; set; }
    }
}
