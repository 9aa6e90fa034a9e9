/*
 * A column model that adds a sort direction.
 */
using System.ComponentModel;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class ColumnSortable : Column
    {
        public ColumnSortable()
        {
        }

        /// <summary>
        /// Copies through the base constructor, then sets Type from the source column again.
        /// </summary>
        public ColumnSortable(Column column): base(column)
        {
            Type = column.Type;
        }

        public ListSortDirection SortDirection { get; set; }
    }
}
