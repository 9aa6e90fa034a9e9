/*
 * One search hit: the found item with its name, and its column values keyed by string.
 */
using System;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Models;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class SearchItem
    {
        public NamedDescriptor Item { get; set; }
        public Dictionary<string, object> ColumnValues { get; set; }
    }
}
