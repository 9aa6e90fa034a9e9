/*
 * Outcome flags of a template operation: success, and whether a file was not accessible.
 */
namespace BrasaRio.Services.Models.Administration.Templates
{
    public class TemplateResult
    {
        public bool Success { get; set; }

        public bool FileNotAccessible { get; set; }

    }
}
