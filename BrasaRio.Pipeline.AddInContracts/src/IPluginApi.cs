using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInContracts.Messages;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.Models.Search;
using BrasaRio.Pipeline.AddInContracts.Operation;
using BrasaRio.Pipeline.AddInContracts.PluginResults;

namespace BrasaRio.Pipeline.AddInContracts
{
    /// <summary>
    /// Pipeline's services available to plugins
    /// </summary>
    public interface IPluginApi : IContract
    {
        /// <summary>
        /// takes no parameters 
        /// returns list of the users names
        /// </summary>
        IList<string> AllUsers();

        /// <summary>
        /// takes no parameters
        /// returns list of the groups names
        /// </summary>
        IList<string> AllGroups();

        /// <summary>
        /// Returns details of a given user and a groups assigned to it
        /// </summary>
        UserDetails UserDetails(string login);

        /// <summary>
        /// Get the current user name
        /// </summary>
        string UserName();

        /// <summary>
        /// Returns a list of all available reports
        /// </summary>
        IList<string> AllReports();

        /// <summary>
        /// takes reportName a report name and Dictionary((string)name, (object)value) of parameters
        /// returns Object[][] a table of values of the columns in the report
        /// </summary>
        ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters);

        /// <summary>
        /// takes no parameters 
        /// returns list of all tags in the system
        /// </summary>
        string AllTags();

        /// <summary>
        /// takes an item descriptor (file or a folder path)
        /// returns the list of tag definitions that are used by the folders assigned to the file or the folder
        /// </summary>
        string ListDocumentTagDefinitionsForFolders(ItemDescriptor item);

        /// <summary>
        /// reads tag in the file or a folder
        /// takes an item descriptor (file or folder path)
        /// returns a list of tag names and values
        /// </summary>
        Dictionary<string, object> GetTags(ItemDescriptor item);

        /// <summary>
        /// takes local path of a folser or a file + Dictionary (tag name, tag value)
        /// tags values can be null, as well as the argument
        /// </summary>
        void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues);

        /// <summary>
        /// takes a collection of item descriptors (file or folder paths)
        /// returns a collection of item descriptors - dictionary of (tag name, tag value)
        /// </summary>
        Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items);

        /// <summary>
        /// takes a file or a folder path + a list of tag names
        /// removed specified tags from the file
        /// </summary>
        void RemoveTags(ItemDescriptor item, List<string> tagNames);

        /// <summary>
        /// takes an item descriptor (file or folder path)
        /// returns a dictioinary of various item details - key = a detail name
        /// </summary>
        Dictionary<string, object> GetDetails(ItemDescriptor item);

        /// <summary>
        /// takes no parameters
        /// returns an item descriptor of selected items
        /// </summary>
        string SelectedItems();

        /// <summary>
        /// takes no parameters
        /// returns selected folder the BrasaRio display
        /// Returns: the root folder of the active tab.
        /// </summary>
        NamedDescriptor ActiveTabRootFolder();

        /// <summary>
        /// takes an item descriptor and option to open either in the new tab or not
        /// tells the BrasaRio to select a given file or a folder in the BrasaRio display
        /// returns PluginResult/Error
        /// Navigates to the given folder in a new explorer tab or within the existing tab.
        /// </summary>
        PluginResult BrowseItem(ItemDescriptor item, bool openNewTab);

        /// <summary>
        /// takes a collection of item descriptors (file or folder paths)
        /// tells the BrasaRio to select given files or a folders in the BrasaRio display
        /// </summary>
        void SelectItems(string items);

        /// <summary>
        /// takes an item descriptor (folder path)
        /// returns an item descriptor of the parent folder or null
        /// </summary>
        ItemDescriptor GetParent(ItemDescriptor item);

        /// <summary>
        /// takes an item descriptor 
        /// returns collection of item descriptors of the childen items
        /// </summary>
        string GetChildren(ItemDescriptor item);

        /// <summary>
        /// takes an item descriptor (mandatory)
        /// returns the local path of the item
        /// </summary>
        string LocalPath(ItemDescriptor item);

        /// <summary>
        /// takes no parameters
        /// returns the path to the current user's snippet folder
        /// </summary>
        string SnippetUserFolderPath();

        /// <summary>
        /// takes no parameters 
        /// returns the path to the master snippet folder
        /// </summary>
        string SnippetMasterFolderPath();

        /// <summary>
        /// takes one item descriptor of file to download
        /// returns FilePluginResult with the path of the downloaded file
        /// </summary>
        FilePluginResult DownloadToTempFolder(ItemDescriptor item);

        /// <summary>
        /// tale: 1) item descriptors (s) of a document or a folder to download
        ///       2) a folder where files will be downloaded
        /// returns PluginResult, where the output value corresponds to the CustomData of the PluginResult class
        /// </summary>
        FilesPluginResult DownloadToTempFolder(string items, string tempFolder);

        /// <summary>
        /// takes one item descriptor of file + depending on the switches, the file will be open or displayed in the BrasaRio
        /// returns PluginResult with error message if the file could not be checked out
        /// </summary>
        PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters);

        /// <summary>
        /// Checks in the document file.  
        /// </summary>
        /// <param name="item">A document file's URL.</param>
        PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters);

        /// <summary>
        /// takes a file path + destination folder (folder paths) + Dictionary(string tagName, object value) + add parameters
        /// returns an item descriptor of the added file
        /// </summary>
        ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters);

        /// <summary>
        /// Deletes a file or a folder and unassigns all his di-children, sub-children, etc.
        /// returns info about the deleted object - will be used in the memo, returned by the plugin call
        /// </summary>
        ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters);

        /// <summary>
        /// takes two file paths - source and destination
        /// converts the source file to PDF and saves the result into the destination file
        /// </summary>
        FilePluginResult ConvertToPDF(string sourcePath, string destinationPath);

        /// <summary>
        /// takes the key (string) of settings will be stored in the common area of BrasaRio and identifed by plugin name
        /// the value parameters should used to pass it to a UI control
        /// </summary>
        string GetSetting(string key);

        /// <summary>
        /// Takes the key (string) and value (string) of the settings 
        /// </summary>
        void SetSetting(string key, string value);

        /// <summary>
        /// Returns the path to the BrasaRio temporal folder
        /// BrasaRio gives random folders to the plugin and they find them in the %Temp% folder using some proprietary logic to identify BrasaRio temp folders
        /// This is a formal way to find the parent former of the temp folders they're using.
        /// </summary>
        string GetTempFolderPath();

        /// <summary>
        /// Displays error to the user in the message box
        /// </summary>
        void ShowMessage(string title, string message);

        /// <summary>
        /// Displays pipeline wide balloon notifications in the lower right corner of the explorer.
        /// </summary>
        void ShowNotification(NotificationType type, string title, string message);

        /// <summary>
        /// Shows the confirmation modal dialog with specified parameters and returns whether Confirm button was clicked.
        /// </summary>
        bool ShowConfirmation(ConfirmationParameters parameters);

        /// <summary>
        /// Calls the method on the BrasaRio
        /// returns user selection from the optionsList
        /// Shows the selection modal dialog with specified parameters and returns selected option.
        /// </summary>
        string ShowChooseMessage(OptionsParameters parameters);

        /// <summary>
        /// takes file name of a local file and asks the BrasaRio to print it
        /// </summary>
        void Print(string fileName);

        /// <summary>
        /// Takes a list of currently selected tag IDs and the selection type.
        /// Returns a list of tag IDs that the user selected in the tags selection dialog.
        /// </summary>
        List<string> SelectTags(List<string> selected, TagSelectionType selectionType);

        /// <summary>
        /// Displays a file selection dialog and returns the paths of selected files.
        /// </summary>
        /// <param name="multiselect">Whether several files can be selected.</param>
        List<string> SelectFiles(bool multiselect);

        /// <summary>
        /// Displays a folder selection dialog and returns the paths of selected folders.
        /// </summary>
        /// <param name="multiselect">Whether several folders can be selected.</param>
        List<string> SelectFolders(bool multiselect);

        /// <summary>
        /// Gets progress dialog that can be used by the plugin.
        /// </summary>
        IProgress StartProgress();
        
        /// <summary>
        /// Takes no parameters
        /// Returns the active view from the application.
        /// </summary>
        NamedDescriptor GetActiveView();

        /// <summary>
        /// Gets the display options specifically for this plugin. List of views in the view combobox
        /// </summary>
        string AllViews();

        /// <summary>
        /// Runs the specified view and returns its output.
        /// </summary>
        SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit);

        /// <summary>
        /// Runs search on specified folder (scope) with specified search condition and returns the result.
        /// </summary>
        SearchResult RunSearch(SearchCriteria search);

        /// <summary>
        /// Gets list of templates available.
        /// </summary>
        string AllTemplates();

        /// <summary>
        /// Gets list of tags defined over the specified template.
        /// </summary>
        Dictionary<string, object> TemplateTags(NamedDescriptor item);

        /// <summary>
        /// Creates new folder for folder creation template.
        /// </summary>
        FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template);

        /// <summary>
        /// Logs exceptions using the application's current log/monitoring framework.
        /// </summary>
        void Error(System.Exception exception, string messageTemplate);

        /// <summary>
        /// Request from plugin to BrasaRio to close the plugin expander panel.
        /// </summary>
        void ClosePluginExpander();
    }
}
