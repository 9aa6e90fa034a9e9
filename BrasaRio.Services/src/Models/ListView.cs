/*
 * A titled grid: DisplayName, the Column definitions and the ListViewItem rows.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Tags;

    public class ListView
    {
        public string DisplayName { get; set; }
        public List<Column> Columns { get; set; }
        public List<ListViewItem> Items { get; set; }
    }
}
