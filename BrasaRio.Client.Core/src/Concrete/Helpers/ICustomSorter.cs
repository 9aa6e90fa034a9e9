using System.Collections;
using System.ComponentModel;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    /// <summary>Interface for custom sorting of table columns.</summary>
    public interface ICustomSorter : IComparer
    {
        /// <summary>Column's sort direction.</summary>
        ListSortDirection SortDirection  { get; set; }
        /// <summary>Column's id.</summary>
        string            ColumnId       { get; set; }
    }
}
