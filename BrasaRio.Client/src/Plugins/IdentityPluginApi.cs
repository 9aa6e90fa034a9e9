/*
 * Wraps one host IPluginApi for a single plugin, holding four readonly values set once in the
 * constructor: the host api, a preferences store, a file-system helper and the plugin id. Most
 * members delegate straight to the host api with the same arguments and return its result
 * unchanged. GetSetting and SetSetting go to the preferences store instead, always passing
 * pluginId as the owner, and GetTempFolderPath builds a folder under the helper's
 * ConnectionDataFolder. There is no mutable state, so members can be called in any order once the
 * object is built.
 */
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Messages;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.Operation;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using System.Collections.Generic;
using System.IO;

namespace BrasaRio.Client.Plugins
{
    /// <summary>
    /// Per-plugin wrapper over the host IPluginApi. Nearly every call passes straight through to
    /// the host; only settings and the temp folder are scoped by pluginId, so one plugin cannot
    /// read or write another's preferences or temp path through this wrapper.
    /// </summary>
    public class IdentityPluginApi : IPluginApi
    {
        /// <summary>
        /// Preferences store used only by GetSetting and SetSetting, which always pass pluginId
        /// first, so two plugins that use the same key such as "theme" read and write separate
        /// values.
        /// </summary>
        private readonly IPluginPreferencesService pluginPreferences;
        /// <summary>
        /// Used only for ConnectionDataFolder in GetTempFolderPath.
        /// </summary>
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Host implementation behind every forwarding member; the wrapper adds no checks, logging
        /// or error handling, so what the host returns or throws reaches the plugin directly.
        /// </summary>
        private readonly IPluginApi api;
        /// <summary>
        /// Fixed for the life of the wrapper; it names the preference owner and is the last segment
        /// of the temp folder path. Path.Combine throws ArgumentNullException if it is null, so
        /// GetTempFolderPath fails for a null id.
        /// </summary>
        private readonly string pluginId;

        /// <summary>
        /// No argument is checked here; a null dependency shows up only when a member that uses it
        /// is called.
        /// </summary>
        public IdentityPluginApi(
            IPluginPreferencesService pluginPreferences, 
            IFileSystemHelper fileSystemHelper, 
            IPluginApi api, 
            string pluginId)
        {
            this.pluginPreferences = pluginPreferences;
            this.fileSystemHelper = fileSystemHelper;
            this.api = api;
            this.pluginId = pluginId;
        }

        /// <summary>
        /// User, group and report queries are not filtered by pluginId, so every plugin sees the
        /// same lists the host returns.
        /// </summary>
        public IList<string> AllUsers()
        {
            return api.AllUsers();
        }

        public IList<string> AllGroups()
        {
            return api.AllGroups();
        }

        public UserDetails UserDetails(string login)
        {
            return api.UserDetails(login);
        }

        public string UserName()
        {
            return api.UserName();
        }

        public IList<string> AllReports()
        {
            return api.AllReports();
        }

        /// <summary>
        /// The parameter dictionary is handed to the host as given; any validation of names or
        /// values happens there.
        /// </summary>
        public ReportResult RunReport(string reportName, Dictionary<string, object> reportParameters)
        {
            return api.RunReport(reportName, reportParameters);
        }

        public List<Tag> AllTags()
        {
            return api.AllTags();
        }

        public List<Tag> ListDocumentTagDefinitionsForFolders(ItemDescriptor item)
        {
            return api.ListDocumentTagDefinitionsForFolders(item);
        }

        public Dictionary<string, object> GetTags(ItemDescriptor item)
        {
            return api.GetTags(item);
        }

        /// <summary>
        /// Tag writes are not scoped by pluginId, so any plugin can change tags on any item it can
        /// describe.
        /// </summary>
        public void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues)
        {
            api.SetTags(item, tagValues);
        }

        public Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items)
        {
            return api.GetItemsTags(items);
        }

        /// <summary>
        /// Only the named tags are passed for removal; which tags remain is decided by the host.
        /// </summary>
        public void RemoveTags(ItemDescriptor item, List<string> tagNames)
        {
            api.RemoveTags(item, tagNames);
        }

        public Dictionary<string, object> GetDetails(ItemDescriptor item)
        {
            return api.GetDetails(item);
        }

        public IList<NamedDescriptor> SelectedItems()
        {
            return api.SelectedItems();
        }

        public NamedDescriptor ActiveTabRootFolder()
        {
            return api.ActiveTabRootFolder();
        }

        /// <summary>
        /// openNewTab is passed on unchanged; whether the item opens in a new tab is decided by the
        /// host.
        /// </summary>
        public PluginResult BrowseItem(ItemDescriptor item, bool openNewTab)
        {
            return api.BrowseItem(item, openNewTab);
        }

        public void SelectItems(IList<ItemDescriptor> items)
        {
            api.SelectItems(items);
        }

        public ItemDescriptor GetParent(ItemDescriptor item)
        {
            return api.GetParent(item);
        }

        public IList<NamedDescriptor> GetChildren(ItemDescriptor item)
        {
            return api.GetChildren(item);
        }

        public string LocalPath(ItemDescriptor item)
        {
            return api.LocalPath(item);
        }

        public string SnippetUserFolderPath()
        {
            return api.SnippetUserFolderPath();
        }

        public string SnippetMasterFolderPath()
        {
            return api.SnippetMasterFolderPath();
        }

        /// <summary>
        /// Single-item download into the host's own temp location, which is separate from the
        /// per-plugin folder from GetTempFolderPath.
        /// </summary>
        public FilePluginResult DownloadToTempFolder(ItemDescriptor item)
        {
            return api.DownloadToTempFolder(item);
        }

        /// <summary>
        /// Unlike the single-item overload, the caller chooses the target folder; a plugin can pass
        /// the path from GetTempFolderPath to keep its files under its own folder.
        /// </summary>
        public FilesPluginResult DownloadToTempFolder(List<ItemDescriptor> items, string tempFolder)
        {
            return api.DownloadToTempFolder(items, tempFolder);
        }

        /// <summary>
        /// Check-out, check-in, add and trash all go to the host with the caller's parameter
        /// objects, so their side effects are not limited to the calling plugin.
        /// </summary>
        public PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters)
        {
            return api.CheckOut(item, parameters);
        }

        public PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters)
        {
            return api.CheckIn(item, parameters);
        }

        public ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters)
        {
            return api.Add(path, destination, tagValues, parameters);
        }

        public ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters)
        {
            return api.MoveToTrash(item, parameters);
        }

        public FilePluginResult ConvertToPDF(string sourcePath, string destinationPath)
        {
            return api.ConvertToPDF(sourcePath, destinationPath);
        }

        /// <summary>
        /// This blocks on the async preference lookup. If the lookup needs the calling thread's
        /// synchronization context, for example when called on the UI thread, this call can
        /// deadlock.
        /// </summary>
        public string GetSetting(string key)
        {
            // The key is looked up under pluginId, so a key written by another plugin is not
            // visible here.
            return pluginPreferences.GetPreference(pluginId, key).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The returned value or task is not awaited, so the write may still be in progress when
        /// this returns, and its failures do not reach the caller.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            // Stored under pluginId, so it does not overwrite a setting of the same key owned by
            // another plugin.
            pluginPreferences.SetPreference(pluginId, key, value);
        }

        /// <summary>
        /// The path is built from pluginId, and the folder is made if missing. For plugin "p1" it
        /// is "&lt;ConnectionDataFolder&gt;\Plugins\Temp\p1".
        /// </summary>
        public string GetTempFolderPath()
        {
            // Path.Combine adds the separators between the three parts; the middle literal already
            // holds a backslash, so the layout follows Windows path rules.
            var path = Path.Combine(fileSystemHelper.ConnectionDataFolder, @"Plugins\Temp", pluginId);
            // CreateDirectory does nothing when the folder exists and also makes missing parent
            // folders, so calling this on every request is harmless and the returned path exists.
            Directory.CreateDirectory(path);
            return path;
        }

        public void ShowMessage(string title, string message)
        {
            api.ShowMessage(title, message);
        }

        public void ShowNotification(NotificationType type, string title, string message)
        {
            api.ShowNotification(type, title, message);
        }

        /// <summary>
        /// The explicit interface member forwards to the public method so both routes reach the
        /// host in the same way.
        /// </summary>
        bool IPluginApi.ShowConfirmation(ConfirmationParameters parameters)
        {
            // Going through the public method rather than the api field means any change made to
            // the public ShowConfirmation also covers calls made through the interface.
            return ShowConfirmation(parameters);
        }

        public string ShowChooseMessage(OptionsParameters parameters)
        {
            return api.ShowChooseMessage(parameters);
        }

        public bool ShowConfirmation(ConfirmationParameters parameters)
        {
            return api.ShowConfirmation(parameters);
        }

        public void Print(string fileName)
        {
            api.Print(fileName);
        }

        /// <summary>
        /// The host shows the tag picker; the returned list comes from the host, not from the
        /// selected argument passed in.
        /// </summary>
        public List<string> SelectTags(List<string> selected, TagSelectionType selectionType)
        {
            return api.SelectTags(selected, selectionType);
        }

        public List<string> SelectFiles(bool multiselect)
        {
            return api.SelectFiles(multiselect);
        }

        public List<string> SelectFolders(bool multiselect)
        {
            return api.SelectFolders(multiselect);
        }

        /// <summary>
        /// The progress view is the host's own object; this wrapper neither tracks nor closes it.
        /// </summary>
        public IProgressHostView StartProgress()
        {
            return api.StartProgress();
        }

        public NamedDescriptor GetActiveView()
        {
            return api.GetActiveView();
        }

        public List<NamedDescriptor> AllViews()
        {
            return api.AllViews();
        }

        /// <summary>
        /// The limit is passed unchanged, so the meaning of zero or a negative value is decided by
        /// the host.
        /// </summary>
        public SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit)
        {
            return api.RunView(viewItem, scope, limit);
        }

        public SearchResult RunSearch(SearchCriteria search)
        {
            return api.RunSearch(search);
        }

        public List<NamedDescriptor> AllTemplates()
        {
            return api.AllTemplates();
        }

        public Dictionary<string, object> TemplateTags(NamedDescriptor item)
        {
            return api.TemplateTags(item);
        }

        public FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template)
        {
            return api.CreateFolderFromTemplate(parent, folderName, template);
        }

        /// <summary>
        /// Closes the host's plugin expander for every plugin, not just the calling one, since no
        /// pluginId is passed.
        /// </summary>
        public void ClosePluginExpander()
        {
            api.ClosePluginExpander();
        }

        /// <summary>
        /// Error is reachable only through the IPluginApi interface; it passes the exception and
        /// message template to the host unchanged.
        /// </summary>
        void IPluginApi.Error(System.Exception exception, string messageTemplate)
        {
            api.Error(exception, messageTemplate);
        }
    }
}
