/*
 * Plain data holder for a licence: application and version strings, serial numbers, ports, named
 * and floating user counts, document and disk space limits, other text, an expiry date and a key.
 */
using System;

namespace BrasaRio.Services.Models
{
    public class Licence
    {
        public string Application { get; set; }
        public string Version { get; set; }
        public string BrasaRioSerialNumber { get; set; }
        public string ComputerSerialNumber { get; set; }
        public string Ports { get; set; }
        public int FullUsersNamed { get; set; }
        public int FullUsersFloating { get; set; }
        public int MaximumDocuments { get; set; }
        public int DiskSpace { get; set; }
        public string Others { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string Key { get; set; }
    }
}
