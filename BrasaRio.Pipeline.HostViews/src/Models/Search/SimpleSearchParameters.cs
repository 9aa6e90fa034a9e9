/*
 * Pairs a folder to search within with the text to search for.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class SimpleSearchParameters
    {
        public ItemDescriptor Folder { get; set; }

        public string Text { get; set; }
    }
}
