/*
 * Lightweight entry that identifies a template object by name, path and item type.
 */
namespace BrasaRio.Services.Models.Administration.Templates
{
    public class TemplateItem
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public TemplateItemType Type { get; set; }
    }
}
