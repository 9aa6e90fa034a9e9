using BrasaRio.Services.Models.Permissions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Models.Plugins
{
    /// <summary>
    /// Plugin definition as consumed by UI
    /// 
    /// Design pattern to note:  MVVM (Model View ViewModel)
    /// </summary>
    public class PluginModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Identification (Name + version)
        /// </summary>
        public AssemblyName AssemblyName { get; }

        /// <summary>
        /// Plain auto-property that raises no PropertyChanged, unlike IsEnabled and Permissions.
        /// </summary>
        public DefaultPermission DefaultPermission { get; set; }

        /// <summary>
        /// Captured once in the constructor, so IsEnabledChanged compares against the value at
        /// construction.
        /// </summary>
        private readonly bool initialIsEnabled;
        private bool isEnabled;
        /// <summary>
        /// Indicates whether Plugin will be loaded/activated when application is (re) started
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                // Always raises, even when the value is unchanged. The constructor's assignment
                // raises too, but no handler can be attached yet.
                isEnabled = value;
                // IsEnabledChanged depends on this value but raises no notification of its own.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When the package has a more recent version than this value will not be null
        /// </summary>
        public Version LatestVersion { get; }

        private List<PluginPermission> permissions;
        /// <summary>
        /// Permissions
        /// </summary>
        public List<PluginPermission> Permissions
        {
            get => permissions;
            set
            {
                // Replacing the whole list raises PropertyChanged. Adding or removing items in the
                // existing list does not.
                permissions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates whether assembly may be updated through the UI
        /// </summary>
        public bool CanBeUpdated { get; }

        /// <summary>
        /// Indicates whether asseembly may be uninstalled through the UI
        /// </summary>
        public bool CanBeUninstalled { get; }

        /// <summary>
        /// Indicates whether IsEnabled has been changed through the UI and needs a save
        /// </summary>
        public bool IsEnabledChanged => IsEnabled != initialIsEnabled;

        /// <summary>
        /// Indicates whether plugin is native and consequently can not be changed through the UI (may still be in pop-ups)
        /// </summary>
        public bool IsPermanent { get; }

        /// <param name="assemblyName">Plugin identification</param>
        /// <param name="isEnabled">Indicates whether Plugin will be loaded/activated when application is (re) started</param>
        /// <param name="isPermanent">Indicates whether plugin is native and consequently can not be changed through the UI (may still be in pop-ups)</param>
        /// <param name="latest">When latest exists (i.e. is not null), this contains the package that has a higher version than the loaded plugin</param>
        public PluginModel(
            AssemblyName assemblyName,
            bool isEnabled,
            bool isPermanent,
            Version latest = null)
        {
            AssemblyName = assemblyName;
            IsEnabled = isEnabled;
            // Baseline for IsEnabledChanged. Set from the argument, so a new model starts out
            // unchanged.
            initialIsEnabled = isEnabled;
            LatestVersion = latest;

            CanBeUpdated = assemblyName.Version != null && LatestVersion != null &&
                           (assemblyName.Version.CompareTo(LatestVersion) < 0);

            // Always true here, whatever isPermanent says.
            CanBeUninstalled = true;

            IsPermanent = isPermanent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
