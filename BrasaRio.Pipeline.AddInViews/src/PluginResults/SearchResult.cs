/*
 * Search output: the tag columns shown and the list of matched items with their values.
 */
using System;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Models;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class SearchResult
    {
        public List<Tag> Columns { get; set; }
        public List<SearchItem> Items { get; set; }
    }
}
