/*
 * Holds a single icon file name.
 */
namespace BrasaRio.Client.Core.Models.Tags
{
    public class IconFile
    {
        public string IconName { get; set; }
    }
}
