using System;

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Subscription types and flags are contained in Logging.xsd which is part of the client installation.
    /// </summary>
    [Flags]
    public enum SubscriptionType
    {
        None = 0x00, //no subscription to anything

        DocumentAdded = 0x01,                                      

        FolderAdded = 0x02,                                        

        DocumentUpdated = 0x04,                                    

        DocumentDeleted = 0x08,                                    

        FolderDeleted = 0x010,                                     

        PropertyUpdated = 0x020,                                   

        PropertyDeleted = 0x40,                                    

        DocumentRenamed = 0x80,                                    

        FolderRenamed = 0x0100,                                    

        DocumentMoved = 0x0200,                                    

        FolderMoved = 0x0400,                                      

        DocumentCheckedOut = 0x0800,                               

        NotifyRecursively = 0x8000                                
    }
}
