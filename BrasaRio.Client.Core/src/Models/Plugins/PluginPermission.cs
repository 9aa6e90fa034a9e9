using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Models.Plugins
{
    /// <summary>
    /// Permissions for a single plugin + group combination
    /// </summary>
    public class PluginPermission : INotifyPropertyChanged
    {
        /// <summary>
        /// The value at construction. IsChanged compares against it.
        /// </summary>
        private readonly bool initialHasAccess;
        public PluginPermission(string groupName, bool isAdmin, bool hasAccess)
        {
            GroupName = groupName;
            IsAdmin = isAdmin;
            initialHasAccess = hasAccess;
            // Assigns the field directly, so construction raises no PropertyChanged.
            this.hasAccess = hasAccess;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Group name
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Indicates whether the group should have the "Admin" role in order to be granted acces
        /// </summary>
        public bool IsAdmin { get; }

        /// <summary>
        /// Nullable, so a third "not set" state exists next to grant and deny.
        /// </summary>
        private bool? hasAccess;
        /// <summary>
        /// Grant / leave out
        /// </summary>
        public bool? HasAccess
        {
            get => hasAccess;
            set
            {
                hasAccess = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates whether HasAccess has been changed through the UI and needs a save
        /// </summary>
        public bool IsChanged => hasAccess != null && initialHasAccess != hasAccess;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
