/*
 * Event bits that can be combined, one power of two from 1 to 2048. The values 4096 through 16384
 * name no member, and DocumentAdded|NotifyRecursively gives 32769.
 */
namespace BrasaRio.WebDavClient.Models.Subscriptions
{
    [System.Flags]
    public enum SubscriptionType
    {
        None = 0,
        DocumentAdded = 1,
        FolderAdded = 2,
        DocumentUpdated = 4,
        DocumentDeleted = 8,
        FolderDeleted = 16,
        PropertyUpdated = 32,
        PropertyDeleted = 64,
        DocumentRenamed = 128,
        FolderRenamed = 256,
        DocumentMoved = 512,
        FolderMoved = 1024,
        DocumentCheckedOut = 2048,
        NotifyRecursively = 32768
    }
}
