// Stand-in for System.Management.ManagementObject: one Win32_Product, with its Name and IdentifyingNumber.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(string identifyingNumber, string name)
        {
            properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "IdentifyingNumber", identifyingNumber },
                { "Name", name }
            };
        }

        public object this[string propertyName]
        {
            // An unknown property throws KeyNotFoundException here, while System.Management throws
            // ManagementException.
            get { return properties[propertyName]; }
        }
    }
}
