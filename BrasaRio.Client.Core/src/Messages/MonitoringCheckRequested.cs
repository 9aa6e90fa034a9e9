using BrasaRio.Services.Models;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating Monitor is refreshed
    /// </summary>
    public class MonitoringCheckRequested : BaseTabMessage
    {
        /// <summary>
        /// Changed local path, if null - refresh all
        /// </summary>
        public List<string> ChangedLocalPaths { get; set; }

        /// <summary>
        /// Changed objects
        /// </summary>
        public List<ObjectDescriptor> ChangedObjects { get; set; }
    }
}
