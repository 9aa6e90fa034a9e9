/*
 * A nullable connection Guid plus an auto-connect flag for a connection dialog.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class ConnectionDialogParameters
    {
        public Guid? ConnectionId { get; set; }

        public bool AutoConnect { get; set; }
    }
}
