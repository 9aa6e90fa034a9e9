/*
 * Kind of object found: Folder is 0, Document is 1.
 */
namespace BrasaRio.WebDavClient.Models
{
    public enum FoundObjectType
    {
        Folder,
        Document
    }
}
