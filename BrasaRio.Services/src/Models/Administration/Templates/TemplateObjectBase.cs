/*
 * Fields shared by documents, folders and templates: name, path, a separate display path, assigned
 * tag values and object permissions. The list and permission members stay null until they are
 * assigned.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Models.Administration.Templates
{
    public class TemplateObjectBase
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string DisplayPath { get; set; }
        public List<TagValue> TagValues { get; set; }
        public ObjectPermissions Permissions { get; set; }
    }
}
