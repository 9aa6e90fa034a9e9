/*
 * Pairs a named descriptor with the list of tag values attached to that matter type.
 */
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.PluginControls.TagValuesEditor;

namespace BrasaRio.Plugin.MatterManager
{
    public class MatterType
    {
        public NamedDescriptor Descriptor { get; set; }
        public List<TagValue> Tags { get; set; }
    }
}
