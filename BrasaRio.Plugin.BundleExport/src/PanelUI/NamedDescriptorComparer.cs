/*
 * Compares descriptors by Path alone, ignoring case under the invariant culture.
 */
namespace BrasaRio.Plugin.BundleExport.PanelUI
{
    using BrasaRio.Pipeline.AddInViews.Models;
    using System;
    using System.Collections.Generic;


    internal class NamedDescriptorComparer : IEqualityComparer<NamedDescriptor>
    {
        public bool Equals(NamedDescriptor x, NamedDescriptor y)
        {
            // Two nulls are unequal too, since either null gives false.
            return x != null && y != null
                && string.Compare(x.Path, y.Path, comparisonType: StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public int GetHashCode(NamedDescriptor obj)
        {
            // Hashes with the same case-insensitive rule, so equal paths hash alike.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Path);
        }
    }
}
