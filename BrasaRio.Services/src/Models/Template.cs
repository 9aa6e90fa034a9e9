/*
 * An object descriptor with a display name and a selection flag.
 */
namespace BrasaRio.Services.Models
{
    public class Template : ObjectDescriptor
    {
        public string DisplayName { get; set; }
        public bool IsSelected { get; set; }
    }
}
