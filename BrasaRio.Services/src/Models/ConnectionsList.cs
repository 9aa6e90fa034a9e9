/*
 * Collection of saved ConnectionOptions, plus a LastConnectionId Guid and a Version string.
 */
namespace BrasaRio.Services.Models
{
    using System;
    using System.Collections.Generic;

    public class ConnectionsList
    {
        public ConnectionsList()
        {
            // A new list starts empty, never null, with Version "1.0".
            this.Connections = new List<ConnectionOptions>();
            this.Version = "1.0";
        }

        public List<ConnectionOptions> Connections { get; set; }

        public Guid LastConnectionId { get; set; }

        public string Version { get; set; }
    }
}
