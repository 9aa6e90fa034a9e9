/*
 * Holds the plugin's five settings for the settings page, loading them from the host when built
 * and writing them back in Save. The origin folder is picked through an embedded folder tree.
 * ChooseOriginFolder opens the tree, and a selection in it copies the chosen path into
 * OriginFolderPath and closes the tree again. Settings are stored as strings, with the two flags
 * written through bool.ToString and parsed back with bool.TryParse, so "True" and "False"
 * round-trip.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Plugin.MatterManager.Annotations;

namespace BrasaRio.Plugin.MatterManager.SettingsUI
{
    public class MatterManagerSettingsViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Each key equals its property's name, so the setters can pass the key to
        /// OnPropertyChanged as the property name that bindings listen for.
        /// </summary>
        private const string CreateInSelectedFolderSettingKey = "CreateInSelectedFolder";
        private const string OriginFolderPathSettingKey = "OriginFolderPath";
        private const string ListTwoLevelsBeneathSettingKey = "ListTwoLevelsBeneath";
        private const string FirstLevelLabelSettingKey = "FirstLevelLabel";
        private const string SecondLevelLabelSettingKey = "SecondLevelLabel";

        private readonly IPluginApi pluginApi;

        private bool createInSelectedFolder;
        private string originFolderPath;
        private bool listTwoLevelsBeneath;
        private string firstLevelLabel;
        private string secondLevelLabel;
        private bool isFoldersTreeOpened;

        #endregion

        #region Properties

        public ICommand ChooseOriginFolder { get; }

        /// <summary>
        /// Read by the plugin's IsChanged; it is cleared after loading and after each Save.
        /// </summary>
        public bool IsChanged { get; private set; }

        public bool CreateInSelectedFolder
        {
            get { return this.createInSelectedFolder; }
            set
            {
                this.createInSelectedFolder = value;
                this.OnPropertyChanged(CreateInSelectedFolderSettingKey);
            }
        }

        public string OriginFolderPath
        {
            get { return this.originFolderPath; }
            set
            {
                this.originFolderPath = value;
                this.OnPropertyChanged(OriginFolderPathSettingKey);
            }
        }

        public bool ListTwoLevelsBeneath
        {
            get { return this.listTwoLevelsBeneath; }
            set
            {
                this.listTwoLevelsBeneath = value;
                this.OnPropertyChanged(ListTwoLevelsBeneathSettingKey);
            }
        }

        public string FirstLevelLabel
        {
            get { return this.firstLevelLabel; }
            set
            {
                this.firstLevelLabel = value;
                this.OnPropertyChanged(FirstLevelLabelSettingKey);
            }
        }

        public string SecondLevelLabel
        {
            get { return this.secondLevelLabel; }
            set
            {
                this.secondLevelLabel = value;
                this.OnPropertyChanged(SecondLevelLabelSettingKey);
            }
        }

        public FoldersTreeControlModel FoldersTreeModel { get; }

        public bool IsFoldersTreeOpened
        {
            get { return this.isFoldersTreeOpened; }
            set
            {
                this.isFoldersTreeOpened = value;
                this.OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Builds the tree model and wires its selection handler first, then loads the stored
        /// settings.
        /// </summary>
        public MatterManagerSettingsViewModel(IPluginApi pluginApi)
        {
            this.pluginApi = pluginApi;

            this.FoldersTreeModel = new FoldersTreeControlModel(pluginApi);
            // Stores the picked path and hides the tree in one step, so picking a folder takes a
            // single click.
            this.FoldersTreeModel.SelectionChanged += (sender, args) =>
            {
                this.OriginFolderPath = this.FoldersTreeModel.SelectedPath;
                this.IsFoldersTreeOpened = false;
            };

            this.ChooseOriginFolder = new Command(arg =>
            {
                this.IsFoldersTreeOpened = true;
            });

            this.LoadSettings();

            this.IsChanged = false;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes all five keys on every call, whether or not anything was edited, and always
        /// reports success. Null strings are passed to the host unchanged.
        /// </summary>
        public bool Save()
        {
            this.pluginApi.SetSetting(CreateInSelectedFolderSettingKey, this.CreateInSelectedFolder.ToString());
            this.pluginApi.SetSetting(OriginFolderPathSettingKey, this.OriginFolderPath);
            this.pluginApi.SetSetting(ListTwoLevelsBeneathSettingKey, this.ListTwoLevelsBeneath.ToString());
            this.pluginApi.SetSetting(FirstLevelLabelSettingKey, this.FirstLevelLabel);
            this.pluginApi.SetSetting(SecondLevelLabelSettingKey, this.SecondLevelLabel);

            this.IsChanged = false;

            return true;
        }

        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private methods

        private void LoadSettings()
        {
            // A missing or unparseable value makes TryParse fail, so this flag defaults to true.
            // For example, a stored "False" gives false, while null or "no" gives true.
            bool success = Boolean.TryParse(this.pluginApi.GetSetting(CreateInSelectedFolderSettingKey), out var createInSelectedFolder);
            this.CreateInSelectedFolder = success ? createInSelectedFolder : true;

            this.OriginFolderPath = this.pluginApi.GetSetting(OriginFolderPathSettingKey);

            success = Boolean.TryParse(this.pluginApi.GetSetting(ListTwoLevelsBeneathSettingKey), out var listTwoLevelsBeneath);
            // Parsed the same way, but this flag defaults to false when the stored value is
            // missing or unreadable.
            this.ListTwoLevelsBeneath = success ? listTwoLevelsBeneath : false;

            // The labels, like the origin path above, are taken exactly as the host returns them,
            // with no default.
            this.FirstLevelLabel = this.pluginApi.GetSetting(FirstLevelLabelSettingKey);
            this.SecondLevelLabel = this.pluginApi.GetSetting(SecondLevelLabelSettingKey);
        }
        #endregion
    }
}
