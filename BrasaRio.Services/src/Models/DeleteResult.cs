/*
 * Result of a delete: objects removed, and objects kept, each with a reason.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;

    public class DeleteResult
    {
        public List<ObjectDescriptor> DeletedObjects { get; set; }
        public List<NotDeletedObject> NotDeletedObjects { get; set; }
    }
}
