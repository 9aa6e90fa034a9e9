/*
 * Describes the state and operations of a set of opened tabs: the opened list, a nullable active
 * tab identifier, a tab limit, the active tab's selection, columns and paths, and flags for move
 * directions. Only Open changes state apart from settable properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Abstracts
{
    public interface ITabsService
    {
        Guid? ActiveTabId { get; }
        List<Tab> OpenedTabs { get; set; }
        int AllowedTabsCount { get; }
        string ActiveTabName { get; set; }

        /// <summary>
        /// The id is nullable, so a caller may open a tab without supplying an identifier.
        /// </summary>
        void Open(string name, string folderPath, Guid? id);

        ObservableCollection<ListViewItemElement> ActiveSelection { get; }
        List<ITagDescriptor> CurrentColumns { get; }
        ObjectDescriptor SelectedPath { get; }
        ExtendedObjectDescriptor RootFolder { get; }
        bool CanMoveUp { get; }
        bool CanMoveDown { get; }
        bool CanMoveOutside { get; }
        bool SingleTab { get; }
    }
}
