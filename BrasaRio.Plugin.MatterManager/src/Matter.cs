using System;
using System.Collections.ObjectModel;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.PluginControls.TagValuesEditor;

namespace BrasaRio.Plugin.MatterManager
{
    /// <summary>
    /// A matter folder found by the panel's search, with its name, template and key data.
    /// </summary>
    public class Matter
    {
        public NamedDescriptor Descriptor { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public ObservableCollection<TagValue> Tags { get; set; }
    }
}
