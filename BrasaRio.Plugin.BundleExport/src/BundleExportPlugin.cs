/*
 * Exposes the bundle export feature to the host as an add-in with a toolbar button, a panel and a
 * settings page. Initialize stores the host API and builds one settings view model. The settings
 * page and every panel share that model, so a panel sees the bundle size chosen in settings.
 * IsChanged and SavePreferences delegate to it.
 */
using System;
using System.AddIn;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using BrasaRio.Plugin.BundleExport.PanelUI;
using BrasaRio.Plugin.BundleExport.SettingsUI;

namespace BrasaRio.Plugin.BundleExport
{
    [AddIn("Export to bundle")]
    public class BundleExportPlugin : IPluginView, IToolbarOption, IOption, IPanelOption, ISettingsOption
    {
        private const string FullPluginName = "Export to bundle";
        private const string ShortPluginName = "Export";

        private IPluginApi pluginApi;
        /// <summary>
        /// Created once in Initialize, and GetPanel, Element, IsChanged and SavePreferences all use
        /// it, so none of them may be called before Initialize.
        /// </summary>
        private BundleExportSettingsViewModel settingsViewModel;

        public string Name => FullPluginName;

        public PluginType Type => PluginType.UI;

        public BrasaRio.Pipeline.AddInViews.Display.DisplayOptions DisplayOptions => BrasaRio.Pipeline.AddInViews.Display.DisplayOptions.Panel |
                                                        BrasaRio.Pipeline.AddInViews.Display.DisplayOptions.Settings |
                                                        BrasaRio.Pipeline.AddInViews.Display.DisplayOptions.Toolbar;

        public IExtension Extension => null;

        public string Id => "BundleExportPlugin";
        public string ButtonText => ShortPluginName;
        public string IconPath => Path.Combine(PluginUtils.AssemblyDirectory(), "export.png");
        public string Tooltip => "Export documents as bundles";

        public FrameworkElement GetPanel() {
            return new BundleExportPanelView {
                DataContext = new BundleExportPanelViewModel(pluginApi, settingsViewModel)
            };
        }

        public IOption FindDisplayOption(BrasaRio.Pipeline.AddInViews.Display.DisplayOptions option)
        {
            // Returns this instance for any option whose flags are all contained in
            // DisplayOptions, otherwise null.
            return DisplayOptions.HasFlag(option) ? this : null;
        }

        public void Initialize(IPluginApi api)
        {
            pluginApi = api;
            settingsViewModel = new BundleExportSettingsViewModel(api);
        }

        public bool CanRun(object[] args = null)
        {
            return true;
        }

        public PluginResult Run(object[] args = null)
        {
            return null;
        }

        public double DesiredWidth => 410;

        public string Header => FullPluginName;

        /// <summary>
        /// Each read builds a new view, but all of them share the same view model, so unsaved edits
        /// survive closing and reopening the page.
        /// </summary>
        public FrameworkElement Element => new BundleExportSettingsView {
            DataContext = settingsViewModel
        };

        public bool IsChanged()
        {
            return settingsViewModel.IsChanged;
        }

        public bool SavePreferences()
        {
            return settingsViewModel.Save();
        }
    }
}
