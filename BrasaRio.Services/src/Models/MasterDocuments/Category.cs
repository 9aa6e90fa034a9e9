/*
 * Node of a category tree with a name, a path and child categories.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.MasterDocuments
{
    public class Category
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public List<Category> Children{ get; set; }
    }
}
