/*
 * Holds the maximum bundle size for the settings page, loaded from and saved to the host's
 * settings store as an invariant-culture number. The setter raises PropertyChanged and marks the
 * model as changed. Save writes the value and clears that mark.
 */
using BrasaRio.Plugin.BundleExport.Annotations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using BrasaRio.Pipeline.AddInViews;

namespace BrasaRio.Plugin.BundleExport.SettingsUI
{
    public class BundleExportSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Also used as the PropertyChanged name, which works only because it equals the property's
        /// name.
        /// </summary>
        private const string BundleMaxSizeSettingKey = "BundleMaxSize";

        private readonly IPluginApi pluginApi;
        private double bundleMaxSize;
        /// <summary>
        /// The sizes offered for choice; a stored value outside this list is still loaded as it is.
        /// </summary>
        private readonly List<double> possibleValues = new List<double>
        {
            0.5,
            1,
            1.5,
            2,
            2.5,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10
        };

        public BundleExportSettingsViewModel(IPluginApi pluginApi)
        {
            this.pluginApi = pluginApi;

            string bundleMaxSizeStr = pluginApi.GetSetting(BundleMaxSizeSettingKey);
            double bundleMaxSize;
            // A missing or unparsable stored value falls back to 1.
            if (!string.IsNullOrEmpty(bundleMaxSizeStr) && double.TryParse(bundleMaxSizeStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out bundleMaxSize))
            {
                this.BundleMaxSize = bundleMaxSize;
            }
            else
            {
                this.BundleMaxSize = 1;
            }

            // Cleared because assigning BundleMaxSize above set it.
            this.IsChanged = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [UsedImplicitly]
        public List<double> PossibleValues => this.possibleValues;

        public double BundleMaxSize
        {
            get => this.bundleMaxSize;
            set
            {
                // Assigning an equal value raises no event and leaves IsChanged alone.
                if (this.bundleMaxSize != value)
                {
                    this.bundleMaxSize = value;
                    OnPropertyChanged(BundleMaxSizeSettingKey);

                    this.IsChanged = true;
                }
            }
        }

        public bool IsChanged { get; private set; }

        public bool Save()
        {
            // Invariant culture keeps the saved text readable by the constructor's parse under any
            // locale; Save always returns true.
            this.pluginApi.SetSetting(BundleMaxSizeSettingKey, this.BundleMaxSize.ToString(CultureInfo.InvariantCulture));
            this.IsChanged = false;
            return true;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
