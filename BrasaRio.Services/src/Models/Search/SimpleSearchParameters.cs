/*
 * Simple search input: a folder and a text string.
 */
namespace BrasaRio.Services.Models.Search
{
    public class SimpleSearchParameters
    {
        public ObjectDescriptor Folder { get; set; }
        public string Text { get; set; }
    }
}
