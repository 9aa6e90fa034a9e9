/*
 * Master document entry that links a name and a descriptor to a category name.
 */
namespace BrasaRio.Services.Models.MasterDocuments
{
    public class MasterDocument
    {
        public string Name { get; set; }
        public ObjectDescriptor DocumentDescriptor { get; set; }
        public string Category { get; set; }
    }
}
