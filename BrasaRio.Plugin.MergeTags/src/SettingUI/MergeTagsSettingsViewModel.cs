/*
 * Holds the plugin's default merge tag values. The constructor loads them as XML from a host
 * setting, handlers set IsChanged on any add, remove or value edit, and SavePreferences writes the
 * whole list back and clears the flag.
 */
using BrasaRio.Pipeline.AddInViews;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BrasaRio.Plugin.MergeTags.SettingUI
{
    /// <summary>
    /// A tag id with the value merged for it whatever the document or its folders hold.
    /// </summary>
    public class MergeTagValue : INotifyPropertyChanged
    {
        private object value;

        public string Id { get; set; }

        public object Value
        {
            get => value;
            // Raises PropertyChanged even when the new value equals the old one, so any assignment
            // marks the settings as changed.
            set
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Default merge tag values, kept in the plugin's settings; edits go to the host only when
    /// SavePreferences is called.
    /// </summary>
    public class MergeTagsSettingsViewModel
    {
        private const string MergeTagsSettingKey = "MergeTags";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<MergeTagValue>));

        private readonly IPluginApi pluginApi;

        public MergeTagsSettingsViewModel(IPluginApi pluginApi)
        {
            this.pluginApi = pluginApi;
            // A null or empty setting starts an empty list; otherwise the setting must hold XML of
            // a List<MergeTagValue>.
            var stored = pluginApi.GetSetting(MergeTagsSettingKey);
            MergeTags = new ObservableCollection<MergeTagValue>(string.IsNullOrEmpty(stored)
                ? new List<MergeTagValue>()
                : (List<MergeTagValue>)Serializer.Deserialize(new StringReader(stored)));
            // This is hooked only after the stored items are in the collection, so loading them
            // does not set IsChanged.
            MergeTags.CollectionChanged += (sender, args) =>
            {
                foreach (var added in args.NewItems?.Cast<MergeTagValue>() ?? Enumerable.Empty<MergeTagValue>())
                {
                    added.PropertyChanged += OnValueChanged;
                }
                IsChanged = true;
            };
            foreach (var tag in MergeTags)
            {
                tag.PropertyChanged += OnValueChanged;
            }
        }

        public ObservableCollection<MergeTagValue> MergeTags { get; }

        public MergeTagValue SelectedTag { get; set; }

        public bool IsChanged { get; private set; }

        /// <summary>
        /// Adds the tags the user picks among the merge tags; tags already listed are kept as
        /// they are.
        /// </summary>
        public void AddTags()
        {
            // The ids already listed are passed to the picker, and a null result counts as no
            // selection.
            var selected = pluginApi.SelectTags(MergeTags.Select(x => x.Id).ToList(), TagSelectionType.MergeTags) ?? new List<string>();
            // The All check runs lazily as each id is reached, so an id picked twice is added
            // once: picking a, a into an empty list adds a, then finds it already there.
            foreach (var id in selected.Where(id => MergeTags.All(x => x.Id != id)))
            {
                MergeTags.Add(new MergeTagValue { Id = id });
            }
        }

        public void RemoveSelectedTag()
        {
            // SelectedTag stays set after removal; a second call finds nothing to remove and
            // raises no change.
            if (SelectedTag != null)
            {
                MergeTags.Remove(SelectedTag);
            }
        }

        public bool SavePreferences()
        {
            var writer = new StringWriter();
            // Always returns true here; failures from the serializer or the host propagate as
            // exceptions.
            Serializer.Serialize(writer, MergeTags.ToList());
            pluginApi.SetSetting(MergeTagsSettingKey, writer.ToString());
            IsChanged = false;
            return true;
        }

        private void OnValueChanged(object sender, PropertyChangedEventArgs args)
        {
            IsChanged = true;
        }
    }
}
