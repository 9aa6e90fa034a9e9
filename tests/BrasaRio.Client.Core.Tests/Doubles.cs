/*
 * Implements the shell services that the core view models and helpers call, without any window.
 * The dialog and application services record each request in a concurrent queue, and a test reads
 * that queue after driving the code under test. The tab host has one tab, whose root folder and
 * selection the test sets directly. The command provider builds plain relay commands. The plug-in
 * manager has no plug-ins, no printer and no spreadsheet export, and it records the mails it is
 * handed. Dialogs.Answer lets a test reply to a dialog while Open is still running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;

// Window-less doubles of what 011 gives 009: the tab host, dialogs, commands, the application and its plug-ins.
namespace BrasaRio.Client.Components.Main
{
	/// <summary>The tab host (011's MainViewModel is the ITabsService); one tab whose root and selection a test sets.</summary>
	public class MainViewModel : ITabsService
	{
		/// <summary>
		/// A fresh Guid per instance, so the single tab always has an id even though no tab was
		/// ever opened.
		/// </summary>
		public Guid? ActiveTabId { get; set; } = Guid.NewGuid();
		public List<Tab> OpenedTabs { get; set; } = new List<Tab>();
		public int AllowedTabsCount => 10;
		public string ActiveTabName { get; set; } = "Contents";
		/// <summary>
		/// Opening a tab only records it; a null id gets a new Guid, so every recorded tab has one.
		/// </summary>
		public void Open(string name, string folderPath, Guid? id) => OpenedTabs.Add(new Tab { Name = name, Path = folderPath, TabId = id ?? Guid.NewGuid() });
		public ObservableCollection<ListViewItemElement> ActiveSelection { get; } = new ObservableCollection<ListViewItemElement>();
		public List<ITagDescriptor> CurrentColumns { get; } = new List<ITagDescriptor>();
		/// <summary>
		/// With nothing selected, commands act on RootFolder (/Contents/). Otherwise the first
		/// selected item wins, and Select in CoreTestBase adds items in argument order.
		/// </summary>
		public ObjectDescriptor SelectedPath => ActiveSelection.Count > 0 ? ActiveSelection[0] : RootFolder;
		public ExtendedObjectDescriptor RootFolder { get; set; } = new ExtendedObjectDescriptor { Path = new WebDavClient.Models.DavPath("/Contents/") };
		/// <summary>
		/// No tab can be moved, and SingleTab is true, so the code under test sees exactly one
		/// fixed tab.
		/// </summary>
		public bool CanMoveUp => false;
		public bool CanMoveDown => false;
		public bool CanMoveOutside => false;
		public bool SingleTab => true;
	}
}

namespace BrasaRio.Client.Core.Tests
{
	/// <summary>Records every dialog opened; a test answers the parameterised ones through Answer.</summary>
	public class Dialogs : IDialogsService
	{
		/// <summary>
		/// Concurrent because async commands and message handlers may open dialogs from pool
		/// threads while the test reads the queue. The parameterless Open records null parameters.
		/// </summary>
		public readonly ConcurrentQueue<(Dialog Dialog, object Parameters)> Opened = new ConcurrentQueue<(Dialog, object)>();
		public readonly ConcurrentQueue<BaseDialogViewModel> Closed = new ConcurrentQueue<BaseDialogViewModel>();
		/// <summary>
		/// A no-op by default. It is called only from the generic Open, which also carries
		/// Notification, Confirmation and Information because they pass two arguments.
		/// </summary>
		public Action<Dialog, object> Answer = (d, p) => { };
		/// <summary>
		/// Reports no open dialog even while Opened holds entries.
		/// </summary>
		public bool HasOpenedDialogs => false;
		public void Open(Dialog dialog) => Opened.Enqueue((dialog, null));
		public void Open<T>(Dialog dialog, T parameters)
		{
			Opened.Enqueue((dialog, parameters));
			// Runs on the caller's thread after the entry is queued, so the test's reply is in
			// place before Open returns to the code under test.
			Answer(dialog, parameters);
		}
		public void CloseDialog(BaseDialogViewModel dialogViewModel) => Closed.Enqueue(dialogViewModel);
		public void Notification(NotificationParameters parameters) => Open(Dialog.GeneralNotification, parameters);
		public void Confirmation(ConfirmationParameters parameters) => Open(Dialog.Confirmation, parameters);
		public void Information(InformationParameters parameters) => Open(Dialog.Information, parameters);
		/// <summary>
		/// Runs the action inline and returns a completed task, so work meant for the UI thread
		/// finishes before the await; a null action is skipped.
		/// </summary>
		public Task ExecuteInUIContextAsync(Action action)
		{
			action?.Invoke();
			return Task.CompletedTask;
		}
		public void ExecuteInUIContext(Action action) => action?.Invoke();
	}

	public class Command : IRelayCommand
	{
		private readonly Predicate<object> canExecute;
		private readonly Action<object> execute;
		public Command(Predicate<object> canExecute, Action<object> execute)
		{
			this.canExecute = canExecute;
			this.execute = execute;
		}
		public event EventHandler CanExecuteChanged;
		/// <summary>
		/// A null predicate means the command can always execute.
		/// </summary>
		public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
		public void Execute(object parameter)
		{
			// A disabled command does nothing at all and throws nothing.
			if (CanExecute(parameter))
			{
				execute(parameter);
			}
		}
		/// <summary>
		/// The event fires only when code calls this; nothing raises it on its own.
		/// </summary>
		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public class Commands : ICommandProvider
	{
		/// <summary>
		/// The clipboard commands do not exist here, so callers get null.
		/// </summary>
		public ICommand Copy => null;
		public ICommand Cut => null;
		public ICommand Paste => null;
		public ICommand SelectAll => null;
		/// <summary>
		/// Passes a null predicate, so commands made this way are always enabled.
		/// </summary>
		public IRelayCommand CreateRelayCommand(Action<object> execute) => new Command(null, execute);
		public IRelayCommand CreateRelayCommand(Predicate<object> canExecute, Action<object> execute) => new Command(canExecute, execute);
	}

	/// <summary>The shell side: files it is asked to open are recorded, the clipboard is empty.</summary>
	public class Application : IApplicationService
	{
		/// <summary>
		/// URLs (as strings), opened files, open-with requests and show-in-folder paths all go into
		/// this one queue. A test can read a path from it but cannot tell which call put it there.
		/// </summary>
		public readonly ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();
		public void Exit()
		{
		}
		public void OpenUrl(Uri url) => Opened.Enqueue(url.ToString());
		public void CopyItemsToClipboard()
		{
		}
		public void CopyShareLinkToClipboard(string link)
		{
		}
		public void CopyLinksToClipboard(List<ClipboardItem> links)
		{
		}
		/// <summary>
		/// Every extension counts as known.
		/// </summary>
		public bool IsKnowExtension(string extension) => true;
		public void OpenFile(string file) => Opened.Enqueue(file);
		public void OpenFileWith(string file) => Opened.Enqueue(file);
		public void ShowInFolder(string fileOrFolder) => Opened.Enqueue(fileOrFolder);
		/// <summary>
		/// The clipboard never holds anything; each call returns a new empty list.
		/// </summary>
		public bool CheckClipboard() => false;
		public List<string> GetClipboardFileNames() => new List<string>();
		public List<MemoryStream> GetClipboardFiles() => new List<MemoryStream>();
		public Stream GetResourceStream(string imageName) => null;
		public void RemoveTabShade()
		{
		}
		/// <summary>
		/// Completes at once, without any reconnect dialog.
		/// </summary>
		public Task Reconnecting(string connectionName) => Task.CompletedTask;
	}

	/// <summary>No plug-ins loaded; printer and spreadsheet export absent; the mails handed to the mail program are recorded.</summary>
	public class Plugins : IPluginManager, IPrintHelper, IMailHelper, IExcelHelper
	{
		public readonly ConcurrentQueue<Services.Models.Mails.Mail> Mailed = new ConcurrentQueue<Services.Models.Mails.Mail>();
		/// <summary>
		/// Returns null, so no exported file is produced.
		/// </summary>
		public string ExportToExcel(string reportName, Services.Models.Reports.ReportResult result) => null;
		public void SendMail(Services.Models.Mails.Mail mail) => Mailed.Enqueue(mail);
		public void ExtractAttachments(string localName, Dictionary<string, string> cachepathes)
		{
		}
		/// <summary>
		/// Each getter builds a new empty list, so changes a caller makes to it are not kept.
		/// </summary>
		public List<ILazySettingsOption> PluginsSettings => new List<ILazySettingsOption>();
		public List<IPluginCommand> PluginsToolbarButtons => new List<IPluginCommand>();
		public List<MenuItem> PluginsMainMenuItems => new List<MenuItem>();
		public List<MenuItem> PluginsContextMenuItems => new List<MenuItem>();
		public IPluginHostView FindPlugin(PluginType type) => null;
		/// <summary>
		/// Gives default(T): null for reference types, so no extension is found.
		/// </summary>
		public T FindPluginExtension<T>() where T : IExtension => default;
		public IPluginCommand FindPluginCommand(PluginType type) => null;
		public List<AssemblyName> PluginAssemblies() => new List<AssemblyName>();
		public void Print(string fileName)
		{
		}
		public string GetSelectedPrinter() => null;
		public void Print(string printerName, string filePath)
		{
		}
	}
}
