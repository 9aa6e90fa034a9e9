/*
 * Catalog of master documents: a category tree and a flat list of documents.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.MasterDocuments
{
    public class MasterDocuments
    {
        public List<Category> Categories{ get; set; }
        public List<MasterDocument> Documents { get; set; }
    }
}
