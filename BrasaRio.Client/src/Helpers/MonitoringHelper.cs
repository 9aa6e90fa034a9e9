using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Turns local file changes into FolderMonitorChanged messages. A 15-second poll started by
/// RunFolderMonitoringTimer takes changed paths from the file watcher and has the monitored
/// documents service classify them. A separate subscription answers MonitoringCheckRequested
/// messages by checking for added files that already exist. Results are published on the UI
/// dispatcher, and only when something was found.
/// </summary>
public class MonitoringHelper
{
	private readonly FileSystemWatcher fileWatcher;

	private readonly IMonitoredDocumentsService monitoredDocumentsService;

	private readonly IMessageHub messageHub;

	public MonitoringHelper(FileSystemWatcher fileWatcher, IMonitoredDocumentsService monitoredDocumentsService, IMessageHub messageHub)
	{
		this.fileWatcher = fileWatcher;
		this.monitoredDocumentsService = monitoredDocumentsService;
		this.messageHub = messageHub;
		messageHub.Messages<MonitoringCheckRequested>().Subscribe(async delegate(MonitoringCheckRequested e)
		{
			List<ObjectDescriptor> changedObjects = new List<ObjectDescriptor>();
			// Local paths take precedence: ChangedObjects is used only when ChangedLocalPaths is
			// null. An empty, non-null path list therefore means no check at all.
			if (e.ChangedLocalPaths != null)
			{
				changedObjects.AddRange(e.ChangedLocalPaths.Select((string path) => new ObjectDescriptor
				{
					Path = new WebDavClient.Models.DavPath(path)
				}));
			}
			else if (e.ChangedObjects != null)
			{
				changedObjects.AddRange(e.ChangedObjects);
			}
			if (changedObjects.Count > 0)
			{
				await CheckAddedExistingFiles(changedObjects);
			}
		});
	}

	/// <summary>
	/// The caller owns the returned subscription and must dispose it to stop polling. Because
	/// OnNext is async void, a slow check does not hold back the next tick.
	/// </summary>
	public IDisposable RunFolderMonitoringTimer()
	{
		return Observable.Interval(System.TimeSpan.FromSeconds(15.0)).Subscribe(OnNext);
		async void OnNext(long x)
		{
			List<MonitoredPath> changedPaths = fileWatcher.GetChangedPaths();
			if (changedPaths.Any())
			{
				await CheckChanges(changedPaths);
			}
		}
	}

	private async Task CheckChanges(List<MonitoredPath> changedPaths)
	{
		// A missing or non-boolean ShowDrive setting parses as false.
		bool.TryParse(ConfigurationManager.AppSettings["ShowDrive"], out var showDrive);
		MonitoredDocumentsCheckResult checkResult = await monitoredDocumentsService.CheckDocumentsForCheckIn(changedPaths, showDrive);
		// Renamed documents alone are not published; they are sent only alongside changed or added
		// documents.
		if (!checkResult.ChangedDocuments.Any() && !checkResult.AddedDocuments.Any()) { return; }

		Application.Current.Dispatcher.Invoke(delegate
		{
			messageHub.Publish(new FolderMonitorChanged
			{
				ChangedDocuments = checkResult.ChangedDocuments,
				AddedDocuments = checkResult.AddedDocuments,
				RenamedDocuments = checkResult.RenamedDocuments
			});
		});
	}

	private async Task CheckAddedExistingFiles(List<ObjectDescriptor> files)
	{
		List<ObjectDescriptor> addedFiles = await monitoredDocumentsService.CheckAddedExistingFiles(files);
		if (addedFiles.Any())
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				messageHub.Publish(new FolderMonitorChanged
				{
					AddedExisistingDocuments = addedFiles
				});
			});
		}
	}
}
