/*
 * Turns file-system activity under the client's contents folder into changed paths that callers
 * drain with GetChangedPaths. A System.IO.FileSystemWatcher on the connection data folder feeds
 * four Rx streams, whose handlers stamp monitored paths with a UTC time in changingEvents. A
 * sampled ProcessEvents pass then moves the stamped paths that pass ShouldBeIgnored into
 * changedPaths. Paths the client writes itself arrive as FileChanged messages and are marked in
 * ignoredEvents, so their echoes are dropped. Connection and preference messages call Run, which
 * must Initialize the collections before any handler reads them, and Stop, which disables the
 * watcher and clears that state.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FileAttributes = System.IO.FileAttributes;

namespace BrasaRio.Client.Helpers;

public class FileSystemWatcher : IDisposable
{
    private readonly BrasaRio.Services.Abstracts.IMessageHub messageHub;

    private readonly BrasaRio.Services.Abstracts.IFileSystemHelper fileSystemHelper;

    private readonly System.IO.FileSystemWatcher watcher;

    private readonly CompositeDisposable compositeDisposable = new CompositeDisposable();

    /// <summary>
    /// A watcher event this close to a client-written mark counts as the echo of that write; it is
    /// also the minimum age before a mark may be discarded.
    /// </summary>
    private readonly TimeSpan sameChangeInterval = TimeSpan.FromSeconds(0.5);

    /// <summary>
    /// ProcessEvents takes lockIgnoredObject while holding this lock (through ShouldBeIgnored), so
    /// these two locks must only ever be nested in that order.
    /// </summary>
    private readonly object lockEventsObject = new object();

    private readonly object lockIgnoredObject = new object();

    private readonly object lockChangesObject = new object();

    private const int EventsProcessingIntervalSeconds = 1;

    /// <summary>
    /// Holds only the FileChanged subscription, which Stop disposes and each Run recreates. The
    /// watcher event subscriptions live in compositeDisposable and survive Stop.
    /// </summary>
    private readonly CompositeDisposable stopDisposables = new CompositeDisposable();

    private IObservable<string> WhenFileCreated { get; }

    private IObservable<string> WhenFileDeleted { get; }

    private IObservable<string> WhenFileChanged { get; }

    private IObservable<KeyValuePair<string, string>> WhenFileRenamed { get; }

    /// <summary>
    /// Folder prefixes a path must start with to be tracked. Stop empties this list, so events that
    /// arrive afterwards match nothing.
    /// </summary>
    private List<string>? monitoredFolders;

    /// <summary>
    /// Pending raw events, mapping each path to the UTC time of its first event; only renames
    /// refresh an existing time. Guarded by lockEventsObject.
    /// </summary>
    private Dictionary<string, DateTime>? changingEvents;

    /// <summary>
    /// Paths the client wrote itself, with the UTC time of their first mark; guarded by
    /// lockIgnoredObject.
    /// </summary>
    private Dictionary<string, DateTime>? ignoredEvents;

    /// <summary>
    /// Keyed by the new path, valued with the old path; GetChangedPaths removes the entries of the
    /// paths it returns.
    /// </summary>
    private Dictionary<string, string>? renamedPaths;

    private List<string>? changedPaths;

    /// <summary>
    /// Watermark of the last ProcessEvents pass: pending events stamped at or before it count as
    /// handled. It is null until the first pass after Initialize.
    /// </summary>
    private DateTime? lastProcessedEventTime;

    private IDisposable createdSubscription;

    private IDisposable processChangesAfterCreatedSubscription;

    private IDisposable processChangesAfterChangedSubscription;

    private IDisposable processChangesAfterRenamedSubscription;

    private IDisposable processChangesAfterDeletedSubscription;

    private IDisposable fileSystemHelperSubscription;

    private IDisposable renamedSubscription;

    private IDisposable deletedSubscription;

    private IDisposable changedSubscription;

    public FileSystemWatcher(IMessageHub messageHub, IFileSystemHelper fileSystemHelper, IPreferencesService preferencesService)
    {
        this.messageHub = messageHub;
        this.fileSystemHelper = fileSystemHelper;
        // The filter limits Changed events to name and size changes. Events stay off until
        // RunWatcher has set Path.
        watcher = new System.IO.FileSystemWatcher
        {
            IncludeSubdirectories = true, 
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size, 
            EnableRaisingEvents = false
        };
        // Each subscription to these streams attaches its own handler to the watcher event, so one
        // raw event reaches both the recording handler and the sampled processing handler.
        WhenFileCreated = from x in Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(delegate(FileSystemEventHandler h)
                          {
                              watcher.Created += h;
                          }, delegate(FileSystemEventHandler h)
                          {
                              watcher.Created -= h;
                          })
                          select x.EventArgs.FullPath;
        // Key is the old path and Value the new one.
        WhenFileRenamed = from x in Observable.FromEventPattern<RenamedEventHandler, RenamedEventArgs>(delegate(RenamedEventHandler h)
                          {
                              watcher.Renamed += h;
                          }, delegate(RenamedEventHandler h)
                          {
                              watcher.Renamed -= h;
                          })
                          select new KeyValuePair<string, string>(x.EventArgs.OldFullPath, x.EventArgs.FullPath);
        WhenFileDeleted = from x in Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(delegate(FileSystemEventHandler h)
                          {
                              watcher.Deleted += h;
                          }, delegate(FileSystemEventHandler h)
                          {
                              watcher.Deleted -= h;
                          })
                          select x.EventArgs.FullPath;
        WhenFileChanged = from x in Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(delegate(FileSystemEventHandler h)
                          {
                              watcher.Changed += h;
                          }, delegate(FileSystemEventHandler h)
                          {
                              watcher.Changed -= h;
                          })
                          select x.EventArgs.FullPath;
        // On connect, monitoring starts unless the preferences say not to monitor; on disconnect,
        // it stops.
        IDisposable connectionSubscription = messageHub.Messages<Core.Messages.ConnectionChanged>().Subscribe(async delegate(Core.Messages.ConnectionChanged e)
        {
            if (e.IsConnected)
            {
                if ((await preferencesService.Load()).OptionMonitorContents != Services.Models.Preferences.OptionMonitorContentsType.DoNotMonitor)
                {
                    Run();
                }
            }
            else
            {
                Stop();
            }
        });
        compositeDisposable.Add(connectionSubscription);
        // A preferences change starts or stops monitoring only when that differs from the
        // watcher's current state.
        IDisposable preferencesSubscription = (from e in messageHub.Messages<Core.Messages.CommonChangeRequest>()
                                     where e.Action == Core.Models.CommonAction.PreferencesChangeRequested
                                     select e).Subscribe(async delegate(Core.Messages.CommonChangeRequest e)
        {
            if ((await preferencesService.Load()).OptionMonitorContents != Services.Models.Preferences.OptionMonitorContentsType.DoNotMonitor)
            {
                if (!watcher.EnableRaisingEvents)
                {
                    Run();
                }
            }
            else if (watcher.EnableRaisingEvents)
            {
                Stop();
            }
        });
        compositeDisposable.Add(preferencesSubscription);
    }

    /// <summary>
    /// Drains every path in changedPaths, pairing each with the old path from its last rename, or
    /// null. Example: changedPaths [A\x, A\y, B\z] with renamedPaths {A\y: A\w} returns x and z
    /// with no old path and y with A\w, then removes all of them from both collections. Returns an
    /// empty list when nothing changed. The collections are null until the first Run, so this must
    /// not be called before monitoring first starts.
    /// </summary>
    public List<MonitoredPath> GetChangedPaths()
    {
        List<MonitoredPath> pathsToProcess = new List<MonitoredPath>();
        string pathToProcess = null;
        List<string> parallelPaths = new List<string>();
        lock (lockChangesObject)
        {
            if (changedPaths.Any())
            {
                pathToProcess = changedPaths.First();
                string parentFolder = Path.GetDirectoryName(pathToProcess);
                parallelPaths = changedPaths.Where((string p) => p != pathToProcess && Path.GetDirectoryName(p) == parentFolder).ToList();
            }
            if (pathToProcess != null)
            {
                changedPaths.ForEach(delegate(string path)
                {
                    renamedPaths.TryGetValue(path, out var oldPath);
                    pathsToProcess.Add(new MonitoredPath
                    {
                        NewPath = path, 
                        OldPath = oldPath
                    });
                });
                parallelPaths.ForEach(delegate(string path)
                {
                    if (!changedPaths.Contains(path))
                    {
                        pathsToProcess.Add(new MonitoredPath
                        {
                            NewPath = path, 
                            OldPath = null
                        });
                    }
                });
            }
        }
        lock (lockChangesObject)
        {
            // Only the returned paths are removed, so paths added between the two locks stay for
            // the next call.
            changedPaths.RemoveAll((string p) => pathsToProcess.Select((MonitoredPath n) => n.NewPath).Contains<string>(p));
            pathsToProcess.ForEach(delegate(MonitoredPath n)
            {
                renamedPaths.Remove(n.NewPath);
            });
        }
        return pathsToProcess;
    }

    /// <summary>
    /// Order matters: the collections and the monitored folder must exist before any handler runs.
    /// The Subscribe methods skip streams already subscribed by an earlier Run.
    /// </summary>
    private void Run()
    {
        Initialize();
        RunWatcher();
        SubscribeToBrasaRioChanged();
        SubscribeToCreated();
        SubscribeToChanged();
        SubscribeToDeleted();
        SubscribeToRenamed();
        RunProcessingChanges();
    }

    private void Initialize()
    {
        // Every Run creates fresh collections, so no state from before a Stop carries over. The
        // single monitored folder is the local path of the contents descriptor.
        changingEvents = new Dictionary<string, DateTime>();
        ignoredEvents = new Dictionary<string, DateTime>();
        changedPaths = new List<string>();
        renamedPaths = new Dictionary<string, string>();
        monitoredFolders = new List<string> { fileSystemHelper.LocalName(new ObjectDescriptor()
        {
            Path = Services.Constants.ObjectDescriptors.Contents.Path
        }) };
        lastProcessedEventTime = null;
    }

    private void RunWatcher()
    {
        watcher.Path = fileSystemHelper.ConnectionDataFolder;
        watcher.EnableRaisingEvents = true;
    }

    private void SubscribeToBrasaRioChanged()
    {
        fileSystemHelperSubscription = (from e in messageHub.Messages<Core.Messages.FileChanged>()
                                        select e).Subscribe(delegate(Core.Messages.FileChanged e)
        {
            if (PathIsMonitored(e.Path))
            {
                IgnoreFileChanges(e.Path);
            }
        });
        stopDisposables.Add(fileSystemHelperSubscription);
    }

    private void SubscribeToCreated()
    {
        // The null check keeps a second Run from attaching a duplicate handler; the subscription
        // then lasts until Dispose.
        if (createdSubscription == null)
        {
            createdSubscription = WhenFileCreated.Subscribe(CheckAndAddEvent);
            compositeDisposable.Add(createdSubscription);
        }
    }

    private void SubscribeToChanged()
    {
        if (changedSubscription == null)
        {
            changedSubscription = WhenFileChanged.Subscribe(CheckAndAddEvent);
            compositeDisposable.Add(changedSubscription);
        }
    }

    private void SubscribeToDeleted()
    {
        if (deletedSubscription == null)
        {
            deletedSubscription = (from x in WhenFileDeleted
                                   select x).Subscribe(delegate(string path)
            {
                CheckAndRemoveEvent(path);
                // A deleted path is also withdrawn from changedPaths, so a file removed after a
                // pass is not handed out by GetChangedPaths.
                lock (lockChangesObject)
                {
                    if (changedPaths.Contains(path))
                    {
                        changedPaths.Remove(path);
                    }
                }
            });
            compositeDisposable.Add(deletedSubscription);
        }
    }

    private void SubscribeToRenamed()
    {
        if (renamedSubscription == null)
        {
            renamedSubscription = (from paths in WhenFileRenamed
                                   select paths).Subscribe(delegate(KeyValuePair<string, string> paths)
            {
                // A rename counts if either side is monitored. The old path's pending entry is
                // dropped. A freshly stamped entry is added for the new path, or for the old path
                // when the file moved out of the monitored folders.
                if (PathIsMonitored(paths.Key) || PathIsMonitored(paths.Value))
                {
                    lock (lockEventsObject)
                    {
                        if (changingEvents.ContainsKey(paths.Key))
                        {
                            changingEvents.Remove(paths.Key);
                        }
                        AddChangeEvent(PathIsMonitored(paths.Value) ? paths.Value : paths.Key);
                    }
                    // Only a rename within monitored folders moves a changedPaths entry to its new
                    // name and records new-to-old in renamedPaths. Renaming onto an already
                    // recorded name replaces its old path. Example: renaming a.txt to b.txt leaves
                    // a pending b.txt event and renamedPaths {b.txt: a.txt}.
                    if (PathIsMonitored(paths.Key) && PathIsMonitored(paths.Value))
                    {
                        lock (lockChangesObject)
                        {
                            if (changedPaths.Contains(paths.Key))
                            {
                                changedPaths.Remove(paths.Key);
                                changedPaths.Add(paths.Value);
                            }
                            if (renamedPaths.ContainsKey(paths.Value))
                            {
                                renamedPaths[paths.Value] = paths.Key;
                            }
                            else
                            {
                                renamedPaths.Add(paths.Value, paths.Key);
                            }
                        }
                    }
                }
            });
            compositeDisposable.Add(renamedSubscription);
        }
    }

    /// <summary>
    /// Keeps the stamp of the first event for a path, so a burst of Created and Changed events
    /// yields a single pending entry.
    /// </summary>
    private void CheckAndAddEvent(string path)
    {
        lock (lockEventsObject)
        {
            if (PathIsMonitored(path) && !changingEvents.ContainsKey(path))
            {
                AddChangeEvent(path);
            }
        }
    }

    /// <summary>
    /// Callers must hold lockEventsObject. Unlike CheckAndAddEvent, this overwrites an existing
    /// stamp with the current time.
    /// </summary>
    private void AddChangeEvent(string path)
    {
        if (!changingEvents.ContainsKey(path))
        {
            changingEvents.Add(path, DateTime.UtcNow);
        }
        else
        {
            changingEvents[path] = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// A delete cancels a pending event for the same path, so a file created and deleted between
    /// passes is never reported. A delete with nothing pending is itself recorded as a change.
    /// </summary>
    private void CheckAndRemoveEvent(string path)
    {
        lock (lockEventsObject)
        {
            if (PathIsMonitored(path))
            {
                if (changingEvents.ContainsKey(path))
                {
                    changingEvents.Remove(path);
                }
                else
                {
                    AddChangeEvent(path);
                }
            }
        }
    }

    /// <summary>
    /// A plain string prefix test against each monitored folder. Initialize must set
    /// monitoredFolders before any handler calls this.
    /// </summary>
    private bool PathIsMonitored(string path)
    {
        return monitoredFolders.Any(path.StartsWith);
    }

    /// <summary>
    /// Sample emits the latest event at the end of each one-second window that saw any. Each stream
    /// therefore triggers ProcessEvents at most once a second, on a timer thread rather than the
    /// watcher's.
    /// </summary>
    private void RunProcessingChanges()
    {
        if (processChangesAfterCreatedSubscription == null)
        {
            processChangesAfterCreatedSubscription = (from e in WhenFileCreated.Sample(TimeSpan.FromSeconds(1.0))
                                                      select e).Subscribe(delegate
            {
                ProcessEvents();
            });
            compositeDisposable.Add(processChangesAfterCreatedSubscription);
        }
        if (processChangesAfterChangedSubscription == null)
        {
            processChangesAfterChangedSubscription = (from e in WhenFileChanged.Sample(TimeSpan.FromSeconds(1.0))
                                                      select e).Subscribe(delegate
            {
                ProcessEvents();
            });
            compositeDisposable.Add(processChangesAfterChangedSubscription);
        }
        if (processChangesAfterRenamedSubscription == null)
        {
            processChangesAfterRenamedSubscription = (from e in WhenFileRenamed.Sample(TimeSpan.FromSeconds(1.0))
                                                      select e).Subscribe(delegate
            {
                ProcessEvents();
            });
            compositeDisposable.Add(processChangesAfterRenamedSubscription);
        }
        if (processChangesAfterDeletedSubscription == null)
        {
            processChangesAfterDeletedSubscription = (from e in WhenFileDeleted.Sample(TimeSpan.FromSeconds(1.0))
                                                      select e).Subscribe(delegate
            {
                ProcessEvents();
            });
            compositeDisposable.Add(processChangesAfterDeletedSubscription);
        }
    }

    /// <summary>
    /// A repeated mark for a path already present keeps its original time; ClearProcessedEvents
    /// removes marks later.
    /// </summary>
    private void IgnoreFileChanges(string path)
    {
        lock (lockIgnoredObject)
        {
            if (!ignoredEvents.ContainsKey(path))
            {
                ignoredEvents.Add(path, DateTime.UtcNow);
            }
        }
    }

    /// <summary>
    /// The watcher event subscriptions are kept, so a later Run only re-enables events and
    /// reinitialises state. Clear disposes the FileChanged subscription and leaves stopDisposables
    /// reusable.
    /// </summary>
    private void Stop()
    {
        if (watcher != null)
        {
            watcher.EnableRaisingEvents = false;
        }
        ClearValues();
        stopDisposables.Clear();
    }

    private void ClearValues()
    {
        changingEvents?.Clear();
        ignoredEvents?.Clear();
        changedPaths?.Clear();
        monitoredFolders?.Clear();
        lastProcessedEventTime = null;
    }

    /// <summary>
    /// Snapshots the pending events that pass ShouldBeIgnored and adds them to changedPaths. The
    /// watermark moves to the latest stamp among them, or to now when none passed.
    /// ClearProcessedEvents then drops every pending event at or before the watermark, ignored ones
    /// included. Example: pending {a: 10.0, b: 10.4} processed at 11.0 with both passing sets the
    /// watermark to 10.4 and hands out both paths.
    /// </summary>
    private void ProcessEvents()
    {
        Dictionary<string, DateTime> processedChangingEvents;
        lock (lockEventsObject)
        {
            processedChangingEvents = changingEvents.Where((KeyValuePair<string, DateTime> c) => !ShouldBeIgnored(c.Key, c.Value)).ToDictionary((KeyValuePair<string, DateTime> c) => c.Key, (KeyValuePair<string, DateTime> c) => c.Value);
        }
        lastProcessedEventTime = DateTime.UtcNow;
        if (processedChangingEvents.Any())
        {
            lastProcessedEventTime = processedChangingEvents.Max((KeyValuePair<string, DateTime> c) => c.Value);
            lock (lockChangesObject)
            {
                changedPaths.AddRange(processedChangingEvents.Keys.ToList().Where((string p) => !changedPaths.Contains(p)));
            }
        }
        ClearProcessedEvents();
    }

    /// <summary>
    /// Checks run in order: stamped at or before the watermark; echo of a client write; extension
    /// listed in FileExtensions.NotMonitored; existing file that is hidden, temporary or a
    /// directory. A path that no longer exists passes, so deletions are reported.
    /// </summary>
    private bool ShouldBeIgnored(string path, DateTime eventTime)
    {
        if (lastProcessedEventTime.HasValue && eventTime <= lastProcessedEventTime.GetValueOrDefault())
        {
            return true;
        }
        if (!ignoredPathIsInCache(path))
        {
            FileInfo fileInfo = new FileInfo(path);
            if (!FileExtensions.NotMonitored.Contains(fileInfo.Extension))
            {
                if (fileInfo.Exists)
                {
                    FileAttributes attributes = fileInfo.Attributes;
                    return attributes.HasFlag(FileAttributes.Hidden) || attributes.HasFlag(FileAttributes.Temporary) || attributes.HasFlag(FileAttributes.Directory);
                }
                return false;
            }
            return true;
        }
        return true;
        bool ignoredPathIsInCache(string p)
        {
            DateTime? cachedTime;
            lock (lockIgnoredObject)
            {
                cachedTime = (ignoredEvents.ContainsKey(p) ? new DateTime?(ignoredEvents[p]) : null);
            }
            if (cachedTime.HasValue)
            {
                DateTime ignoredTime = cachedTime.Value;
                // The mark is set once the client's write has finished, and a pending event keeps
                // the time of its first raw event, so any event up to 0.5 s after the mark counts
                // as the same change. An event at 10.0 s against a mark at 10.3 s or 9.6 s is
                // ignored; against a mark at 9.4 s it is not.
                return eventTime.Subtract(ignoredTime) <= sameChangeInterval;
            }
            return false;
        }
    }

    private void ClearProcessedEvents()
    {
        // A mark is removed only once it is at or before the watermark and more than 0.5 s old, so
        // it can still suppress late echoes. Example: a mark at 10.0 survives a pass at 10.3 and
        // is removed by one at 11.0, if the watermark has reached 10.0.
        lock (lockIgnoredObject)
        {
            (from i in ignoredEvents
             where i.Value <= lastProcessedEventTime && DateTime.UtcNow.Subtract(i.Value) > sameChangeInterval
             select i.Key).ToList().ForEach(delegate(string key)
             {
                 ignoredEvents.Remove(key);
             });
        }
        lock (lockEventsObject)
        {
            (from i in changingEvents
             where i.Value <= lastProcessedEventTime
             select i.Key).ToList().ForEach(delegate(string key)
             {
                 changingEvents.Remove(key);
             });
        }
    }

    public void Dispose()
    {
        // Disposes the message subscriptions and every watcher event subscription added to
        // compositeDisposable.
        compositeDisposable?.Dispose();
    }
}
