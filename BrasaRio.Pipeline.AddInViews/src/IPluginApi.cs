using System;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Messages;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.Models.Search;
using BrasaRio.Pipeline.AddInViews.Operation;
using BrasaRio.Pipeline.AddInViews.PluginResults;

namespace BrasaRio.Pipeline.AddInViews
{
    /// <summary>
    /// Host services offered to plugins after Initialize.
    /// </summary>
    public interface IPluginApi
    {
        #region Environment: Users and Groups

        /// <summary>
        /// Returns plain strings, not UserDetails; use UserDetails to look up one login.
        /// </summary>
        IList<string> AllUsers();

        IList<string> AllGroups();

        /// <summary>
        /// Looks up a single user by login name.
        /// </summary>
        UserDetails UserDetails(string login);

        /// <summary>
        /// Returns the current user's name as a plain string.
        /// </summary>
        string UserName();

        #endregion

        #region Environment: Reports

        /// <summary>
        /// Report names returned here are the names accepted by RunReport.
        /// </summary>
        IList<string> AllReports();

        /// <summary>
        /// Parameters go by name; the result comes back as columns plus rows.
        /// </summary>
        ReportResult RunReport(String reportName, Dictionary<string, object> reportParamerters);

        #endregion

        #region Environment: Tags

        /// <summary>
        /// Retrieves list of all tags defined in current archive. 
        /// </summary>
        List<Tag> AllTags();

        /// <summary>
        /// Retrieves list of document tags defined on specified level (can be used on archive, folder or document levels).
        /// Document tags have the same value as tag used on parent level. Important!: there is not such required association, for example column may be defined on folder level as region tag, but on archive/document level as "owner". 
        /// Document could has own set of document tags it they are not available as folder tags. 
        /// </summary>
        /// <param name="item">Archive, folder or document to retrieve tags for.</param>
        List<Tag> ListDocumentTagDefinitionsForFolders(ItemDescriptor item);

        #endregion

        #region Tags

        /// <summary>
        /// Get the tags by environment definition, from item or from config, depending on RetrieveType.
        /// </summary>
        Dictionary<string, object> GetTags(ItemDescriptor item);

        /// <summary>
        /// Set    the tags by environment definition, to item or config, depending on RetrieveType.
        /// </summary>
        void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues);

        /// <summary>
        /// Retrieves values of document tags for specified folders
        /// </summary>
        Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items);

        /// <summary>
        /// Remove tags from item.
        /// </summary>
        void RemoveTags(ItemDescriptor item, List<string> tagNames);

        /// <summary>
        /// Fetches all the details of an item in the list view.
        /// </summary>
        Dictionary<string, object> GetDetails(ItemDescriptor item);

        #endregion

        #region Environment list view

        /// <summary>
        /// Provides list of currently selected items in the archive list including documents and folders. 
        /// </summary>
        IList<NamedDescriptor> SelectedItems();

        /// <summary>
        /// Provides path to folder of the active database tab. This folder is the archive root folder unless user browsed to another one and run plugin from within the list view control. 
        /// </summary>       
        NamedDescriptor ActiveTabRootFolder();

        /// <summary>
        /// Provides item to open or setup filter to use provided folder as list view search context. 
        /// </summary>
        PluginResult BrowseItem(ItemDescriptor item, Boolean openNewTab);

        /// <summary>
        /// Updates list view selection with provided items. 
        /// </summary>
        void SelectItems(IList<ItemDescriptor> items);

        /// <summary>
        /// Provides path to parent folder for specified folder.
        /// </summary>
        ItemDescriptor GetParent(ItemDescriptor item);

        /// <summary>
        /// Provides references to documents and folders contained in specified folder.
        /// </summary>
        IList<NamedDescriptor> GetChildren(ItemDescriptor item);

        #endregion

        #region Operations: Files

        /// <summary>
        /// Returns a local file system path for the given item.
        /// </summary>
        string LocalPath(ItemDescriptor item);

        /// <summary>
        /// Path to user snippet folder. This is by default very specific local windows folder but it can be modified in settings. 
        /// </summary>
        string SnippetUserFolderPath();

        /// <summary>
        /// Path to master snippet folder.
        /// </summary>
        string SnippetMasterFolderPath();

        /// <summary>
        /// Retrieves file with specified ID to a public temporary directory. 
        /// Directory will not be deleted after a session.
        /// </summary>
        /// <returns>path to the file</returns>
        FilePluginResult DownloadToTempFolder(ItemDescriptor item);

        /// <summary>
        /// Retrieves files to a public temporary directory. 
        /// </summary>
        /// <returns>Path to download directory</returns>
        FilesPluginResult DownloadToTempFolder(List<ItemDescriptor> items, string tempFolder);


        /// <summary>
        /// Options control overwrite prompts and opening the file after check-out.
        /// </summary>
        PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters);

        /// <summary>
        /// Takes only the shared refresh and dialog flags.
        /// </summary>
        PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters);

        /// <summary>
        /// Returns a descriptor of the added item inside the destination.
        /// </summary>
        ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters);

        /// <summary>
        /// Returns a descriptor of the item after it has moved to the trash.
        /// </summary>
        ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters);

        /// <summary>
        /// Both paths are plain strings, not archive descriptors.
        /// </summary>
        FilePluginResult ConvertToPDF(string sourcePath, string destinationPath);

        #endregion

        #region Plugin: Setup

        /// <summary>
        /// Retrieves value of configuration setting stored in plugin folder (configuration.xml) or as computer regestry key.
        /// </summary>
        string GetSetting(string key);

        /// <summary>
        /// Sets value of configuration setting stored in plugin folder (configuration.xml) or as computer regestry key.
        /// </summary>
        void SetSetting(string key, string value);


        #endregion

        #region Utils

        /// <summary>
        /// Retrieves path to system temporary folder
        /// </summary>
        /// <returns>Path to system temporary folder</returns>
        string GetTempFolderPath();

        #endregion

        #region Messages

        /// <summary>
        /// Simple modal message; nothing is returned.
        /// </summary>
        void ShowMessage(string title, string message);

        /// <summary>
        /// Non-blocking notice whose look depends on the type.
        /// </summary>
        void ShowNotification(NotificationType type, string title, string message);

        /// <summary>
        /// Shows BrasaRio dialog window with a confirmation message determined by given parameters
        /// </summary>
        /// <returns>Returns true if confirmation button was clicked, false otherwise</returns>
        bool ShowConfirmation(ConfirmationParameters parameters);

        /// <summary>
        /// Shows BrasaRio dialog window with a message that allows users to choose one of several options
        /// </summary>
        /// <returns>Returns the option chosed by user or null if none was chosen</returns>
        string ShowChooseMessage(OptionsParameters parameters);

        #endregion

        #region Operations: Common ones

        /// <summary>
        /// Takes a file name, not an item descriptor.
        /// </summary>
        void Print(string fileName);

        #endregion

        #region Selection

        /// <summary>
        /// Launches native BrasaRio tag selection dialog
        /// </summary>
        /// <param name="selected">List of already selected tags that will by highlighted as selected by dialog. Can be empty</param>
        /// <param name="selectionType">Type of tags defined: FOLDER_TAGS or DOCUMENT_TAGS</param>
        /// <returns>Returns list of Id's of all selected tags. Tags can be reused for operations on folders or documents</returns>
        List<string> SelectTags(List<string> selected, TagSelectionType selectionType);
        /// <summary>
        /// Picks a single path unless multiselect is true; the result is a list either way.
        /// </summary>
        List<string> SelectFiles(bool multiselect = false);
        /// <summary>
        /// Picks a single folder unless multiselect is true; the result is a list either way.
        /// </summary>
        List<string> SelectFolders(bool multiselect = false);

        /// <summary>
        /// Returns a progress handle that the caller drives until Complete or Cancel.
        /// </summary>
        IProgress StartProgress();

        #endregion

        #region Views and Search

        /// <summary>
        /// Returns the view active in the host as a named item.
        /// </summary>
        NamedDescriptor GetActiveView();

        /// <summary>
        /// Views returned here can be passed to RunView.
        /// </summary>
        List<NamedDescriptor> AllViews();

        /// <summary>
        /// The limit caps the number of items returned.
        /// </summary>
        SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit);

        /// <summary>
        /// Runs a full SearchCriteria request and returns columns with items.
        /// </summary>
        SearchResult RunSearch(SearchCriteria search);

        #endregion

        #region Templates

        /// <summary>
        /// Templates returned here can be passed to CreateFolderFromTemplate.
        /// </summary>
        List<NamedDescriptor> AllTemplates();

        /// <summary>
        /// Returns the tag values stored on a template.
        /// </summary>
        Dictionary<string, object> TemplateTags(NamedDescriptor item);

        /// <summary>
        /// Creates folderName under parent from the template and reports the result as a file
        /// result.
        /// </summary>
        FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template);

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Hands an exception and a message template to the host.
        /// </summary>
        void Error(Exception exception, string messageTemplate);
        /// <summary>
        /// Asks the host to close the expander that shows this plugin.
        /// </summary>
        void ClosePluginExpander();

        #endregion
    }
}
