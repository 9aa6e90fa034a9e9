/*
 * Exposes the plugin to the host as a UI add-in with a toolbar button, a side panel and a settings
 * page. Initialize stores the host API and builds one settings view model. That view model is then
 * shared by the settings page and by every panel created afterwards, so Initialize must run before
 * GetPanel, Element, IsChanged or SavePreferences.
 */
using System;
using System.AddIn;
using System.IO;
using System.Windows;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using BrasaRio.Plugin.MatterManager.PanelUI;
using BrasaRio.Plugin.MatterManager.SettingsUI;

namespace BrasaRio.Plugin.MatterManager
{
    [AddIn("Matter Manager")]
    public class MatterManagerPlugin : IPluginView, IToolbarOption, IOption, IPanelOption, IMainMenuOption, ISettingsOption
    {
        #region Fields

        private const string PluginName = "Matter Manager";

        private IPluginApi pluginApi;
        private MatterManagerSettingsViewModel settingsViewModel;

        #endregion

        #region IPluginView members

        public string Name => PluginName;

        public PluginType Type => PluginType.UI;

        public DisplayOptions DisplayOptions => DisplayOptions.Toolbar | DisplayOptions.Panel;

        public IExtension Extension => null; // Plugin is not extensible

        public void Initialize(IPluginApi api)
        {
            this.pluginApi = api;
            this.settingsViewModel = new MatterManagerSettingsViewModel(api);
        }

        /// <summary>
        /// Returns this object only when every flag in option is also set in DisplayOptions.
        /// Toolbar, Panel or Toolbar|Panel give this, while any flag outside those two gives null.
        /// A zero option also gives this, since zero masked by anything is still zero.
        /// </summary>
        public IOption FindDisplayOption(DisplayOptions option)
        {
            return (this.DisplayOptions & option) != option ? null : this;
        }

        public bool CanRun(object[] args = null)
        {
            return true;
        }

        /// <summary>
        /// Direct runs are not supported; the plugin works only through its toolbar panel and its
        /// settings page.
        /// </summary>
        public PluginResult Run(object[] args = null)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IToolbarOption

        public string Id => "MatterManagerPlugin";

        public string ButtonText => "Matters";

        /// <summary>
        /// Resolved on each read from the folder the plugin assembly sits in.
        /// </summary>
        public string IconPath => Path.Combine(PluginUtils.AssemblyDirectory(), "matter_green.png");

        public string Tooltip => PluginName;

        public double DesiredWidth => 500;

        #endregion

        #region IPanelOption

        /// <summary>
        /// Builds a new view and panel view model on each call, and each one is handed the single
        /// shared settings view model.
        /// </summary>
        public FrameworkElement GetPanel()
        {
            return new MatterManagerPanelView
            {
                DataContext = new MatterManagerPanelViewModel(this.pluginApi, this.settingsViewModel)
            };
        }

        #endregion

        #region IMainMenuOption

        public string MainMenuText => PluginName;
        #endregion

        #region ISettingsOption

        public string Header => PluginName;

        public FrameworkElement Element => new MatterManagerSettingsView{ DataContext = this.settingsViewModel };

        public bool IsChanged()
        {
            return this.settingsViewModel.IsChanged;
        }

        public bool SavePreferences()
        {
            return this.settingsViewModel.Save();
        }

        #endregion
    }
}
