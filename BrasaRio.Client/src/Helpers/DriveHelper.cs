/*
 * Shows a Dokan-backed virtual drive in Windows Explorer while the client is connected. Each
 * ConnectionChanged message from the hub starts a background task. That task either mounts a fresh
 * DokanOperations at fileSystemHelper.DriveFolder or removes that mount. RegisterDrive writes a
 * per-user shell folder class into the registry, pinned in the navigation tree and pointed at the
 * same folder. The class's DefaultIcon is switched between the on and off icon files as mounts
 * succeed, fail or end.
 */
namespace BrasaRio.Client.Helpers;

using Microsoft.Win32;
using Serilog;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Code.Drive;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using DokanNet;

public class DriveHelper
{
    /// <summary>
    /// The same class GUID is also written out literally in the key paths below, so a change to it
    /// must be made in every place.
    /// </summary>
    private const string DriveClass = "{06DFF00E-A5F8-4243-A291-FE45D2203264}";
    private readonly string enabledIcon;
    private readonly string disabledIcon;
    private readonly IContext context;
    private readonly ILogger logger;
    private readonly IMessageHub messageHub;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly IFoldersService foldersService;
    private readonly IVersionService versionService;
    private readonly AppWindowHelper appWindowHelper;
    private readonly INotificationHelper notificationHelper;
    /// <summary>
    /// Rebuilt on every successful connect and cleared on disconnect or on a failed mount; dokan is
    /// created once and reused across reconnects.
    /// </summary>
    private IDokanOperations? dokanOperations;
    private Dokan? dokan;
    private DokanInstance? dokanInstance;

    public DriveHelper(IContext context, ILogger logger, IMessageHub messageHub, IFileSystemHelper fileSystemHelper,
        IFoldersService foldersService, AppWindowHelper appWindowHelper, INotificationHelper notificationHelper,
        IVersionService versionService)
    {
        this.context = context;
        this.logger = logger;
        this.messageHub = messageHub;
        this.fileSystemHelper = fileSystemHelper;
        this.foldersService = foldersService;
        this.versionService = versionService;
        this.appWindowHelper = appWindowHelper;
        this.notificationHelper = notificationHelper;
        // Both icon paths stay null when the assembly location or its directory is empty.
        var appLocation = typeof(App).Assembly.Location;
        if (!string.IsNullOrEmpty(appLocation))
        {
            var path = Path.GetDirectoryName(appLocation);
            if (!string.IsNullOrEmpty(path))
            {
                enabledIcon = Path.Combine(path, "drive2020_on.ico");
                disabledIcon = Path.Combine(path, "drive2020_off.ico");
            }
        }

        // The handler pushes the mount and unmount work onto pool threads through Task.Run, so
        // message delivery is not held up by Dokan calls.
        this.messageHub.Messages<ConnectionChanged>()
            .SubscribeOnDispatcher()
            .Subscribe(OnConnectionChanged);
    }

    /// <summary>
    /// The connect and disconnect tasks are neither awaited nor ordered against each other. Each
    /// one catches and logs its own exceptions instead of throwing them.
    /// </summary>
    private void OnConnectionChanged(ConnectionChanged args)
    {
        if (args.IsConnected)
        {
            Task.Run(() =>
            {
                try
                {
                    dokanOperations = new DokanOperations(context, logger, foldersService, versionService,
                        appWindowHelper, notificationHelper, fileSystemHelper);
                    dokan ??= new DriveDokan(new DokanNet.Logging.NullLogger());
                    // Clears any mount point left at the drive folder before a new mount is built
                    // there.
                    dokan.RemoveMountPoint(fileSystemHelper.DriveFolder);
                    // The icon is switched on before Build, and if Build throws, the catch below
                    // switches it back off.
                    EnableDrive();
                    dokanInstance = new DokanInstanceBuilder(dokan)
                        .ConfigureOptions(options =>
                        {
                            options.MountPoint = fileSystemHelper.DriveFolder;
                            options.Options = DokanOptions.FixedDrive;
                            options.TimeOut = TimeSpan.FromSeconds(200);
                        })
                        .Build(dokanOperations);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error on BrasaRio drive mount");
                    // A failed mount leaves the off icon and no operations object, the same state
                    // as after an unmount; dokan itself is kept for the next attempt.
                    DisableDrive();
                    dokanOperations = null;
                }
            });
        }
        else
        {
            Task.Run(() =>
            {
                try
                {
                    dokanOperations = null;
                    // Order: drop the operations, remove the mount point, dispose the instance,
                    // then show the off icon. An exception in an earlier step skips the later
                    // ones.
                    dokan?.RemoveMountPoint(fileSystemHelper.DriveFolder);
                    dokanInstance?.Dispose();
                    dokanInstance = null;
                    DisableDrive();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error on BrasaRio drive unmount");
                }
            });
        }
    }

    /// <summary>
    /// On a 64-bit system the class key is written into both the 64-bit and the 32-bit registry
    /// views; otherwise it goes into the default view. Any failure is logged and swallowed, leaving
    /// whatever keys were already written.
    /// </summary>
    internal void RegisterDrive()
    {
        try
        {
            if (Environment.Is64BitOperatingSystem)
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    CreateRegistryKey(key);
                }

                using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    CreateRegistryKey(key);
                }
            }
            else
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    CreateRegistryKey(key);
                }
            }

            using (var key = Registry.CurrentUser.CreateSubKey(
                       @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\{06DFF00E-A5F8-4243-A291-FE45D2203264}"))
            {
                key?.SetValue(string.Empty, "BrasaRio");
            }

            using (var key = Registry.CurrentUser.CreateSubKey(
                       @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel"))
            {
                // Going by the key name, the value 1 stored for the class under HideDesktopIcons
                // keeps its icon off the desktop while the desktop namespace entry above still
                // lists it.
                key?.SetValue(DriveClass, 1, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Exception during BrasaRio drive registration");
        }
    }

    /// <summary>
    /// Creates or opens the class key and fills in its name, tooltip, icon and pinning flag. The
    /// Instance subkey's TargetFolderPath points the shell entry at the drive folder. Returns
    /// quietly if the key cannot be created.
    /// </summary>
    private void CreateRegistryKey(RegistryKey baseKey)
    {
        using (var key = baseKey.CreateSubKey(
                   @"Software\Classes\CLSID\{06DFF00E-A5F8-4243-A291-FE45D2203264}"))
        {
            if (key == null) return;

            key.SetValue(string.Empty, "BrasaRio");
            key.SetValue("DescriptionID", 3, RegistryValueKind.DWord);
            key.SetValue("SortOrderIndex", 72, RegistryValueKind.DWord);
            key.SetValue("System.IsPinnedToNamespaceTree", 1, RegistryValueKind.DWord);
            key.SetValue("Infotip", "BrasaRio Drive", RegistryValueKind.ExpandString);
            using (var icon = key.CreateSubKey("DefaultIcon"))
            {
                // The icon starts as the off icon; SetDriveIcon switches it once a mount succeeds.
                icon?.SetValue(string.Empty, disabledIcon);
            }

            using (var inProc = key.CreateSubKey("InProcServer32"))
            {
                inProc?.SetValue(string.Empty, @"%SYSTEMROOT%\system32\shell32.dll");
            }

            using (var instance = key.CreateSubKey("Instance"))
            {
                instance?.SetValue("CLSID", "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}");
                using (var initPropertyBag = instance?.CreateSubKey("InitPropertyBag"))
                {
                    initPropertyBag
                        ?.SetValue("TargetFolderPath", fileSystemHelper.DriveFolder, RegistryValueKind.ExpandString);
                    initPropertyBag?.SetValue("Attributes", 17, RegistryValueKind.DWord);
                }
            }

            using (var shellFolder = key.CreateSubKey("ShellFolder"))
            {
                shellFolder?.SetValue("Attributes", -260046771, RegistryValueKind.DWord);
                shellFolder?.SetValue("FolderValueFlags", 40, RegistryValueKind.DWord);
            }
        }
    }

    private void EnableDrive()
    {
        SetDriveIcon(true);
    }

    private void DisableDrive()
    {
        SetDriveIcon(false);
    }

    private void SetDriveIcon(bool enabled)
    {
        if (Environment.Is64BitOperatingSystem)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                ChangeIconKey(key, enabled);
            }

            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                ChangeIconKey(key, enabled);
            }
        }
        else
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                ChangeIconKey(key, enabled);
            }
        }
    }

    /// <summary>
    /// CreateSubKey opens or creates, so this also creates the class key and its DefaultIcon subkey
    /// if RegisterDrive has not run yet.
    /// </summary>
    private void ChangeIconKey(RegistryKey baseKey, bool enabled)
    {
        var icon = enabled
            ? enabledIcon
            : disabledIcon;

        using (var key = baseKey.CreateSubKey(
                   @"Software\Classes\CLSID\{06DFF00E-A5F8-4243-A291-FE45D2203264}"))
        {
            if (key != null)
            {
                using (var defaultIcon = key.CreateSubKey("DefaultIcon"))
                {
                    if (defaultIcon == null) return;

                    defaultIcon.SetValue(string.Empty, icon);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Without the Dokan library the constructor's DokanInit throws, but the object is made: its finalizer's
    /// shutdown would then throw too and end the client, so that shutdown is let go.
    /// </summary>
    private sealed class DriveDokan : Dokan
    {
        /// <summary>
        /// OnConnectionChanged passes Dokan's NullLogger here, so the library's own log output is
        /// discarded.
        /// </summary>
        public DriveDokan(DokanNet.Logging.ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Only DllNotFoundException is swallowed; any other exception from the base shutdown still
        /// propagates.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch (DllNotFoundException)
            {
            }
        }
    }
}
