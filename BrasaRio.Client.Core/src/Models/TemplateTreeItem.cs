/*
 * A bindable template tree node built on the services template tree item, turning a whole services
 * subtree into client nodes. Only IsExpanded raises PropertyChanged on every set; IsSelected is a
 * plain property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

using ServicesTemplateTreeItem = BrasaRio.Services.Models.Administration.Templates.TemplateTreeItem;

namespace BrasaRio.Client.Core.Models
{
    public class TemplateTreeItem : ServicesTemplateTreeItem, INotifyPropertyChanged
    {
        private bool isExpanded;

        public bool IsSelected { get; set; }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hides the base Children with a list of client nodes. The converting constructor fills
        /// only this list, so code reading Children through the base type does not see these nodes.
        /// </summary>
        public new List<TemplateTreeItem> Children { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TemplateTreeItem(ServicesTemplateTreeItem baseItem)
        {
            // Recurses into each child, so a three-level services tree becomes three levels of
            // client nodes. A null base Children stays null.
            this.Children = baseItem.Children?.Select(i => new TemplateTreeItem(i)).ToList();
            this.Path = baseItem.Path;
            this.CheckedOutUserName = baseItem.CheckedOutUserName;
            this.IsLocked = baseItem.IsLocked;
            this.Type = baseItem.Type;
            this.Name = baseItem.Name;
            this.Title = baseItem.Title;
        }

        public TemplateTreeItem()
        {
        }
    }
}
