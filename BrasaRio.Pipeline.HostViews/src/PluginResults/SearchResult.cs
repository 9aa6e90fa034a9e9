/*
 * The output of RunSearch and RunView: the column tags and one SearchItem per hit, each holding
 * the item and its column values keyed by string.
 */
using System.Collections.Generic;

using BrasaRio.Pipeline.HostViews.Models;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    public class SearchItem
    {
        public NamedDescriptor Item { get; set; }

        public Dictionary<string, object> ColumnValues { get; set; }
    }

    public class SearchResult
    {
        public List<Tag> Columns { get; set; }

        public List<SearchItem> Items { get; set; }
    }
}
