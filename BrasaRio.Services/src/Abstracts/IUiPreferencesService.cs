/*
 * Persists UI state, either the whole UiPreferences or single parts such as tabs, the selected
 * tab, recent searches, column values, quick-look bounds and a server plugins hash.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IUiPreferencesService
    {
        Task<UiPreferences> Load();

        Task<int> Save(UiPreferences preferences);

        Task SaveTabs(List<Tab> tabs);

        /// <summary>
        /// Takes a nullable Guid, so it accepts null as well as a tab id.
        /// </summary>
        Task SaveSelectedTab(Guid? selectedTabId);

        Task SaveSearches(List<QuickSearchListItem> recentsearches);

        Task SaveColumns(Dictionary<string, double> columns);

        Task SaveQuickLookBounds(WindowBounds bounds);

        /// <summary>
        /// Takes a column dictionary to check and returns a dictionary of the same type.
        /// </summary>
        Task<Dictionary<string, double>> LoadColumns(Dictionary<string, double> columnsToCheck);

        Task SaveServerPluginsHash(string hash);
    }
}
