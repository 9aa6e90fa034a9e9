/*
 * Template object that adds a Source string to the shared base fields.
 */
namespace BrasaRio.Services.Models.Administration.Templates
{
    public class Document : TemplateObjectBase
    {
        public string Source { get; set; }
    }
}
