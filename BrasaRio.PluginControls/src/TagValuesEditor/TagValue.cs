using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using BrasaRio.Pipeline.AddInViews.Models;

namespace BrasaRio.PluginControls.TagValuesEditor
{
    /// <summary>
    /// One tag and its value as the editor shows it; remembers the value it started with, so the
    /// panels write back only what the user changed.
    /// </summary>
    public class TagValue : INotifyPropertyChanged
    {
        private object value;
        private object initialValue;

        public TagValue(Tag tag) : this(tag, null)
        {
        }

        public TagValue(Tag tag, object value)
        {
            Tag = tag;
            this.value = value;
            initialValue = value;
        }

        public Tag Tag { get; }

        public string DisplayName => Tag.DisplayName ?? Tag.Name ?? Tag.Id;

        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValueChanged));
                OnPropertyChanged(nameof(IsValueValid));
            }
        }

        public bool IsValueChanged => !Equals(value, initialValue);

        /// <summary>
        /// An empty value is valid unless the tag is required; otherwise the text must read as the
        /// tag's type.
        /// </summary>
        public bool IsValueValid
        {
            get
            {
                var text = value is DateTime date ? date.ToString(CultureInfo.CurrentCulture) : value?.ToString();
                if (string.IsNullOrWhiteSpace(text))
                {
                    return !Tag.IsRequired;
                }

                switch (Tag.Type)
                {
                    case TagType.Integer:
                    case TagType.FileSize:
                        return long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
                    case TagType.Decimal:
                        return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out _);
                    case TagType.Date:
                        return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out _);
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Sets the value it starts from, so it does not count as a change.
        /// </summary>
        public void SetInitialValue(object initial)
        {
            initialValue = initial;
            Value = initial;
        }

        public void ResetIsChanged()
        {
            initialValue = value;
            OnPropertyChanged(nameof(IsValueChanged));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
