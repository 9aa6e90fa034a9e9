/*
 * These are the host services a plugin receives through IPluginHostView.Initialize and calls back
 * into. They cover users and reports, tag reads and writes, selection and navigation, file
 * operations, dialogs and settings, search, templates and error reporting. Items are addressed by
 * ItemDescriptor. Results come back either as plain values or as PluginResult subclasses that
 * carry Success and ErrorMessage.
 */
using System.Collections.Generic;

using BrasaRio.Pipeline.HostViews.Messages;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.Models.Search;
using BrasaRio.Pipeline.HostViews.Operation;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostViews
{
    public interface IPluginApi
    {
        // Users, groups and reports
        IList<string> AllUsers();

        IList<string> AllGroups();

        UserDetails UserDetails(string login);

        string UserName();

        IList<string> AllReports();

        ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters);

        // Tags and document properties
        List<Tag> AllTags();

        List<Tag> ListDocumentTagDefinitionsForFolders(ItemDescriptor folder);

        Dictionary<string, object> GetTags(ItemDescriptor item);

        void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues);

        /// <summary>
        /// The dictionary keys are ItemDescriptor instances, and ItemDescriptor keeps default
        /// reference equality, so look results up with the same objects you passed in, not with new
        /// ones that have an equal Path.
        /// </summary>
        Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items);

        void RemoveTags(ItemDescriptor item, List<string> tagNames);

        Dictionary<string, object> GetDetails(ItemDescriptor item);

        //Selection, Browsing and Navigation
        IList<NamedDescriptor> SelectedItems();

        NamedDescriptor ActiveTabRootFolder();

        PluginResult BrowseItem(ItemDescriptor item, bool openNewTab);

        void SelectItems(IList<ItemDescriptor> items);

        ItemDescriptor GetParent(ItemDescriptor item);

        IList<NamedDescriptor> GetChildren(ItemDescriptor item);

        string LocalPath(ItemDescriptor item);

        // Files And Folders operations
        string SnippetUserFolderPath();

        string SnippetMasterFolderPath();

        /// <summary>
        /// The list overload takes a target folder and returns every path plus a log path, while
        /// the single-item overload below returns one FilePath.
        /// </summary>
        FilesPluginResult DownloadToTempFolder(List<ItemDescriptor> items, string tempFolder);

        FilePluginResult DownloadToTempFolder(ItemDescriptor item);

        PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters);

        PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters);

        /// <summary>
        /// Unlike CheckOut and CheckIn, this returns an ItemDescriptor rather than a PluginResult.
        /// </summary>
        ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters);

        ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters);

        FilePluginResult ConvertToPDF(string sourcePath, string destinationPath);

        // Settings, dialogs and user interations
        string GetSetting(string key);

        void SetSetting(string key, string value);

        string GetTempFolderPath();

        void ShowMessage(string title, string message);

        void ShowNotification(NotificationType type, string title, string message);

        bool ShowConfirmation(ConfirmationParameters parameters);

        /// <summary>
        /// The result is a string rather than an index into OptionsList.
        /// </summary>
        string ShowChooseMessage(OptionsParameters parameters);

        void Print(string fileName);

        List<string> SelectTags(List<string> selected, TagSelectionType selectionType);

        List<string> SelectFiles(bool multiselect);

        List<string> SelectFolders(bool multiselect);

        /// <summary>
        /// The returned handle is driven with UpdateTotal and Step, is polled through
        /// IsCancellationRequested, and is finished with Complete or Cancel.
        /// </summary>
        IProgressHostView StartProgress();


        //Search      
        NamedDescriptor GetActiveView();

        List<NamedDescriptor> AllViews();

        /// <summary>
        /// The limit caps how many results the view returns within scope.
        /// </summary>
        SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit);

        SearchResult RunSearch(SearchCriteria search);


        //Templates
        List<NamedDescriptor> AllTemplates();

        Dictionary<string, object> TemplateTags(NamedDescriptor item);

        FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template);


        // Errors processing
        void Error(System.Exception exception, string messageTemplate);

        // Panel UI Behaviours
        void ClosePluginExpander();
    }

    /// <summary>
    /// This picks which tag set SelectTags offers the user.
    /// </summary>
    public enum TagSelectionType
    {
        DocumentTags,
        FolderTags,
        MergeTags
    }
}
