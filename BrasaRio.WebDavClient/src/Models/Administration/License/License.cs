/*
 * Plain data holder for the licence fields; it contains no parsing or checks.
 */
using System;

namespace BrasaRio.WebDavClient.Models.Administration.License
{
    /// <summary>
    /// The server licence, field for field as the LicenceInfo element carries it.
    /// </summary>
    public class License
    {
        public string Application { get; set; }
        public string ComputerSerialNumber { get; set; }
        public string BrasaRioSerialNumber { get; set; }
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// Full and level 2 users each have a floating and a named limit, four counts in all.
        /// </summary>
        public int FullUsersFloating { get; set; }
        public int Level2UsersFloating { get; set; }
        public string Key { get; set; }
        public int DiskSpace { get; set; }
        public int MaximumDocuments { get; set; }
        public int FullUsersNamed { get; set; }
        public int Level2UsersNamed { get; set; }
        /// <summary>
        /// Others, Ports and Version are kept as strings, unparsed.
        /// </summary>
        public string Others { get; set; }
        public string Ports { get; set; }
        public string Version { get; set; }
    }
}
