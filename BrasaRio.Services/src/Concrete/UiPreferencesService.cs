/*
 * Keeps the user's UI preferences (recent searches, open tabs with their navigation history,
 * column widths, selected tab, quick look window bounds and a server plugins hash) by reading and
 * writing one UiPreferences object through UiPreferencesHelper. Each Save* method works as
 * read-modify-write: it calls Load for the whole object, replaces one member and hands the object
 * to Save, which writes it with SaveToFile. Every public method uses the same wrapper: it builds a
 * scope name, times the call when tracing is on, and passes any exception to HandleException.
 * Column layouts are stored under an MD5 hex key made from the joined column names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Models;

using Serilog;

namespace BrasaRio.Services.Concrete
{
    public class UiPreferencesService : BaseService, IUiPreferencesService
    {
        /// <summary>
        /// Format string for trace and error scopes; {0} takes the method name, so Load produces
        /// "UiPreferencesService.Load".
        /// </summary>
        private const string ScopePrefix = "UiPreferencesService.{0}";
        /// <summary>
        /// All reading and writing of the stored preferences goes through this helper; this class
        /// keeps no copy of its own between calls.
        /// </summary>
        private readonly UiPreferencesHelper uiPreferencesHelper;
        private object settingsLock = new object();

        public UiPreferencesService(
            IContext context,
            ILogger logger,
            UiPreferencesHelper uiPreferencesHelper)
            : base(context, logger)
        {
            this.uiPreferencesHelper = uiPreferencesHelper;
        }

        /// <summary>
        /// Nothing is cached here, so each call asks the helper again; every Save* method calls
        /// this first so it edits the latest stored values.
        /// </summary>
        public async Task<UiPreferences> Load()
        {
            var scope = string.Format(ScopePrefix, "Load");

            try
            {
                // Stays null when tracing is off; TraceServiceCallEnd runs only under the same
                // flag, so it never receives the null.
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var result = await this.uiPreferencesHelper.Load();

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return result;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }

            // Reached only if HandleException returns without throwing, so callers then get null
            // instead of preferences.
            return default(UiPreferences);
        }

        public async Task SaveSearches(List<BrasaRio.Services.Models.QuickSearchListItem> recentSearches)
        {
            var scope = string.Format(ScopePrefix, "SaveSearches");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // If Load returned null after a handled failure, setting the property below throws
                // inside this try and goes to HandleException, so nothing is written.
                var uiPreferences = await this.Load();

                // The caller's list is stored by reference and replaces the whole previous list.
                uiPreferences.RecentSearches = recentSearches;

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        /// <summary>
        /// Before saving, trims each tab's history to at most 15 back and 15 forward entries and
        /// drops the matching entries from AllItems.
        /// </summary>
        public async Task SaveTabs(List<BrasaRio.Services.Models.Tab> tabs)
        {
            var scope = string.Format(ScopePrefix, "SaveTabs");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var uiPreferences = await this.Load();

                // Trim the history to a predefined number of items.
                foreach (var tab in tabs)
                {
                    // Tabs whose NavigationHistory is null, or whose AllItems is null or empty,
                    // are saved unchanged.
                    if (tab.NavigationHistory != null)
                    {
                        if (tab.NavigationHistory.AllItems?.Count > 0)
                        {
                            // Take(15) keeps the first 15 entries in collection order; with 20
                            // back items and 3 forward items, back keeps 15, forward keeps all 3
                            // and five paths are marked for removal.
                            NavigationHistory history = new NavigationHistory()
                            {
                                CurrentItem = tab.NavigationHistory.CurrentItem,
                                AllItems = tab.NavigationHistory.AllItems,
                                BackItems = new System.Collections.ObjectModel.ObservableCollection<NavigationHistoryItem>(tab.NavigationHistory.BackItems.Take(15)),
                                ForwardItems = new System.Collections.ObjectModel.ObservableCollection<NavigationHistoryItem>(tab.NavigationHistory.ForwardItems.Take(15))
                            };

                            // Removal matches on Path, so if a cut entry shares a path with a kept
                            // entry, every AllItems entry with that path is removed.
                            var itemsToRemove = tab.NavigationHistory.BackItems.Skip(15).Select(i => i.Path).ToList();
                            itemsToRemove.AddRange(tab.NavigationHistory.ForwardItems.Skip(15).Select(i => i.Path).ToList());
                            history.AllItems = new System.Collections.ObjectModel.ObservableCollection<NavigationHistoryItem>(history.AllItems.Where(i => !itemsToRemove.Contains(i.Path)).ToList());

                            // The new history replaces the one on the caller's tab object, so the
                            // caller also sees the trimmed history after this call.
                            tab.NavigationHistory = history;
                        }
                    }
                }

                uiPreferences.Tabs = tabs;

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        /// <summary>
        /// Widths are stored under a key built from the column names, so a view with the same
        /// columns finds its stored widths again through LoadColumns.
        /// </summary>
        public async Task SaveColumns(Dictionary<string, double> columns)
        {
            var scope = string.Format(ScopePrefix, "SaveColumns");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // Keys are joined in the dictionary's enumeration order; keys "Name" and "Size"
                // give "Name,Size", and the same names in another order give a different key.
                var columnNames = string.Join(",", columns.Keys);
                var hash = CreateMD5(columnNames);

                var uiPreferences = await this.Load();

                // The map is created the first time any column layout is saved.
                if (uiPreferences.Columns == null)
                {
                    uiPreferences.Columns = new Dictionary<string, Dictionary<string, double>>();
                }

                // An existing layout for the same column set is overwritten; otherwise a new entry
                // is added.
                if (uiPreferences.Columns.ContainsKey(hash))
                {
                    uiPreferences.Columns[hash] = columns;
                }
                else
                {
                    uiPreferences.Columns.Add(hash, columns);
                }

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        /// <summary>
        /// Builds the same key as SaveColumns and returns the stored widths for it, or the caller's
        /// dictionary when nothing is stored.
        /// </summary>
        public async Task<Dictionary<string, double>> LoadColumns(Dictionary<string, double> columns)
        {
            var scope = string.Format(ScopePrefix, "LoadColumns");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var columnNames = string.Join(",", columns.Keys);
                var hash = CreateMD5(columnNames);

                var uiPreferences = await this.Load();
                Dictionary<string, double> result;

                // A null Columns map means no layout has been saved yet, so the passed columns act
                // as the default.
                if (uiPreferences.Columns != null && uiPreferences.Columns.ContainsKey(hash))
                {
                    result = uiPreferences.Columns[hash];
                }
                else
                {
                    result = columns;
                }

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return result;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }

            // Reached only after a handled failure, in which case the caller gets null and not its
            // own columns.
            return default(Dictionary<string, double>);
        }

        /// <summary>
        /// A null id is stored as is.
        /// </summary>
        public async Task SaveSelectedTab(Guid? selectedTabId)
        {
            var scope = string.Format(ScopePrefix, "SaveSelectedTab");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var uiPreferences = await this.Load();

                uiPreferences.SelectedTabId = selectedTabId;

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        public async Task SaveQuickLookBounds(WindowBounds bounds)
        {
            var scope = string.Format(ScopePrefix, "SaveQuickLookBounds");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var uiPreferences = await this.Load();

                uiPreferences.QuickLookBounds = bounds;

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        public async Task SaveServerPluginsHash(string hash)
        {
            var scope = string.Format(ScopePrefix, "SaveServerPluginsHash");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var uiPreferences = await this.Load();

                uiPreferences.ServerPluginsHash = hash;

                await this.Save(uiPreferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        /// <summary>
        /// The returned value is 0 whether or not the write succeeded, so it carries no status;
        /// failures go only to HandleException.
        /// </summary>
        public async Task<int> Save(UiPreferences preferences)
        {
            var scope = string.Format(ScopePrefix, "Save");

            try
            {
                Stopwatch stopwatch = null;

                // Start trace if enabled.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // The helper writes the whole object, so any member changed by a caller is
                // persisted together with the rest.
                await this.uiPreferencesHelper.SaveToFile(preferences);

                // End trace if enabled.
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }

            return await Task.FromResult(0);
        }

        /// <summary>
        /// Gives a new UiPreferences with its constructor defaults; nothing is loaded or saved
        /// here.
        /// </summary>
        internal Task<UiPreferences> Default()
        {
            return Task.FromResult(new UiPreferences());
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with MD5 and returns them as a 32-character
        /// uppercase hex string, which is used only as a dictionary key for column layouts.
        /// </summary>
        private string CreateMD5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                foreach (var item in hashBytes)
                {
                    // "X2" pads each byte to two uppercase hex digits, so byte 10 becomes "0A" and
                    // every key has the same length.
                    sb.Append(item.ToString("X2"));
                }

                return sb.ToString();
            }
        }
    }
}
