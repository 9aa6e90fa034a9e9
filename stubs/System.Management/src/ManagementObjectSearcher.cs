// Stand-in for System.Management.ManagementObjectSearcher (WMI): answers "SELECT * FROM Win32_Product"
// from the installed-products list file (see InstalledProducts.cs).
using System;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only the ending of the query is checked, while System.Management would run any WQL
            // query against WMI.
            if (!query.Trim().EndsWith("FROM Win32_Product", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This stand-in answers only SELECT * FROM Win32_Product: " + query);
            }
            return new ManagementObjectCollection(InstalledProducts.Read()
                .Select(p => new ManagementObject(p[0], p[1])).ToList());
        }
    }
}
