/*
 * Search input that pairs a folder reference with free search text.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class SimpleSearchParameters
    {
        public ItemDescriptor Folder { get; set; }

        public string Text { get; set; }
    }
}
