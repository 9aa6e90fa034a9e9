// The example's own plug-in API (the client's PluginApi needs the WPF client): the smallest host-view implementation
// the example's plug-ins call, answering from the local file system. Tags are the names given on the command line,
// as if the server defined them; folders define and hold none. Settings live in memory. Anything else is not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Messages;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.Models.Search;
using BrasaRio.Pipeline.HostViews.Operation;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Examples.PluginHost
{
	class LocalPluginApi : IPluginApi
	{
		/// <summary>
		/// Built once in the constructor. AllTags hands back this same list, not a copy, so a
		/// caller that changes it changes what later calls see.
		/// </summary>
		readonly List<Tag> tags;
		/// <summary>
		/// Uses the default comparer, so keys that differ only in case are separate settings. Every
		/// plug-in given this object shares them, and they are gone when the process exits.
		/// </summary>
		readonly Dictionary<string, string> settings = new Dictionary<string, string>();

		/// <summary>
		/// Each name becomes one tag whose Id and Name are the name itself and whose DisplayName
		/// wraps it in braces, so Client gives {Client}. Duplicate names give duplicate tags. The
		/// names are read once, here.
		/// </summary>
		public LocalPluginApi(IEnumerable<string> tagNames)
		{
			tags = tagNames.Select(name => new Tag { Id = name, Name = name, DisplayName = "{" + name + "}" }).ToList();
		}

		public List<Tag> AllTags() => tags;

		/// <summary>
		/// Whatever the folder, this returns a new empty list on each call, so a caller may add to
		/// it without touching other answers.
		/// </summary>
		public List<Tag> ListDocumentTagDefinitionsForFolders(ItemDescriptor folder) => new List<Tag>();

		/// <summary>
		/// Every item reads as having no tag values, even when tags were named on the command line.
		/// </summary>
		public Dictionary<string, object> GetTags(ItemDescriptor item) => new Dictionary<string, object>();

		public ItemDescriptor GetParent(ItemDescriptor item)
		{
			// The path is first made absolute against the current directory, so a relative name
			// such as b.docx still has a parent. For /home/a/b.docx this gives /home/a.
			// GetDirectoryName gives null only for a root, and then null is returned.
			var parent = Path.GetDirectoryName(Path.GetFullPath(item.Path));
			// The parent is built with true as the second argument, without checking that the
			// folder exists.
			return parent == null ? null : new ItemDescriptor(parent, true);
		}

		/// <summary>
		/// Lists the files and folders directly under the path in the order the file system returns
		/// them. Each entry carries its file name and whether it is itself a directory. A path that
		/// is a file or does not exist gives null, not an empty list.
		/// </summary>
		public IList<NamedDescriptor> GetChildren(ItemDescriptor item) => Directory.Exists(item.Path)
			? Directory.GetFileSystemEntries(item.Path).Select(path => new NamedDescriptor(path, Path.GetFileName(path), Directory.Exists(path))).ToList()
			: null;

		/// <summary>
		/// An unknown key gives null rather than throwing.
		/// </summary>
		public string GetSetting(string key) => settings.TryGetValue(key, out var value) ? value : null;

		/// <summary>
		/// Overwrites any earlier value for the key. A null key throws ArgumentNullException from
		/// the dictionary.
		/// </summary>
		public void SetSetting(string key, string value) => settings[key] = value;

		/// <summary>
		/// From here on, every member throws NotSupportedException when called, including those
		/// returning void. A plug-in that reaches one gets an exception instead of an empty answer.
		/// </summary>
		public IList<string> AllUsers() => throw new NotSupportedException();
		public IList<string> AllGroups() => throw new NotSupportedException();
		public UserDetails UserDetails(string login) => throw new NotSupportedException();
		public string UserName() => throw new NotSupportedException();
		public IList<string> AllReports() => throw new NotSupportedException();
		public ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters) => throw new NotSupportedException();
		public void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues) => throw new NotSupportedException();
		public Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items) => throw new NotSupportedException();
		public void RemoveTags(ItemDescriptor item, List<string> tagNames) => throw new NotSupportedException();
		public Dictionary<string, object> GetDetails(ItemDescriptor item) => throw new NotSupportedException();
		public IList<NamedDescriptor> SelectedItems() => throw new NotSupportedException();
		public NamedDescriptor ActiveTabRootFolder() => throw new NotSupportedException();
		public PluginResult BrowseItem(ItemDescriptor item, bool openNewTab) => throw new NotSupportedException();
		public void SelectItems(IList<ItemDescriptor> items) => throw new NotSupportedException();
		public string LocalPath(ItemDescriptor item) => throw new NotSupportedException();
		public string SnippetUserFolderPath() => throw new NotSupportedException();
		public string SnippetMasterFolderPath() => throw new NotSupportedException();
		public FilesPluginResult DownloadToTempFolder(List<ItemDescriptor> items, string tempFolder) => throw new NotSupportedException();
		public FilePluginResult DownloadToTempFolder(ItemDescriptor item) => throw new NotSupportedException();
		public PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters) => throw new NotSupportedException();
		public PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters) => throw new NotSupportedException();
		public ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters) => throw new NotSupportedException();
		public ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters) => throw new NotSupportedException();
		public FilePluginResult ConvertToPDF(string sourcePath, string destinationPath) => throw new NotSupportedException();
		public string GetTempFolderPath() => throw new NotSupportedException();
		/// <summary>
		/// Messages, notifications and dialogs throw as well, so this example shows nothing to the
		/// user except what Program writes to the console.
		/// </summary>
		public void ShowMessage(string title, string message) => throw new NotSupportedException();
		public void ShowNotification(NotificationType type, string title, string message) => throw new NotSupportedException();
		public bool ShowConfirmation(ConfirmationParameters parameters) => throw new NotSupportedException();
		public string ShowChooseMessage(OptionsParameters parameters) => throw new NotSupportedException();
		public void Print(string fileName) => throw new NotSupportedException();
		public List<string> SelectTags(List<string> selected, TagSelectionType selectionType) => throw new NotSupportedException();
		public List<string> SelectFiles(bool multiselect) => throw new NotSupportedException();
		public List<string> SelectFolders(bool multiselect) => throw new NotSupportedException();
		public IProgressHostView StartProgress() => throw new NotSupportedException();
		public NamedDescriptor GetActiveView() => throw new NotSupportedException();
		public List<NamedDescriptor> AllViews() => throw new NotSupportedException();
		public SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit) => throw new NotSupportedException();
		public SearchResult RunSearch(SearchCriteria search) => throw new NotSupportedException();
		public List<NamedDescriptor> AllTemplates() => throw new NotSupportedException();
		public Dictionary<string, object> TemplateTags(NamedDescriptor item) => throw new NotSupportedException();
		public FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template) => throw new NotSupportedException();
		/// <summary>
		/// Even error reporting throws, so a plug-in that reports a failure through Error gets a
		/// new NotSupportedException in its place.
		/// </summary>
		public void Error(Exception exception, string messageTemplate) => throw new NotSupportedException();
		public void ClosePluginExpander() => throw new NotSupportedException();
	}
}
