/*
 * Pairs a folder with search text; unlike the other search models it is not marked Serializable.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public class SimpleSearchParameters
    {
        public ItemDescriptor Folder { get; set; }

        public string Text { get; set; }
    }
}
