using System;

namespace BrasaRio.Client.Core.Models.Plugins
{
    /// <summary>
    /// Defines single installed plugin
    /// 
    /// Plugin: Complete assebly (may reference other packages)
    /// </summary>
    [Serializable]
    public class PluginConfig
    {
        /// <summary>
        /// Stored setting for whether the plugin at Url gets loaded.
        /// </summary>
        public bool IsEnabled { get; set; }
        public String Url { get; set; }
    }
}
