/*
 * Names of the plugin-related folders and cache or config files; the temp and settings paths are
 * relative and built under the Plugins folder.
 */
namespace BrasaRio.Services.Constants
{
    public class PluginsPaths
    {
        public const string AddInsFolderName = "AddIns";
        public const string PipelineFolderName = "Pipeline";
        public const string PluginsFolderName = "Plugins";
        /// <summary>
        /// Joined with a backslash, giving "Plugins\Temp" and, below, "Plugins\Settings".
        /// </summary>
        public const string PluginsTempFolderPath = PluginsFolderName + "\\Temp";
        public const string PluginsSettingsFolderPath = PluginsFolderName + "\\Settings";
        public const string AddInsCacheFileName = "AddIns.store";
        public const string PluginConfigFileName = "plugin_config.xml";
        public const string PipelineCacheFileName = "PipelineSegments.store";
    }
}
