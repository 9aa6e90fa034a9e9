/*
 * Coordinates the shell window: it loads preferences, applies the theme on each activation, runs
 * start-up once, and starts or stops the folder monitoring timer. The constructor subscribes to
 * message-hub traffic: connection changes toggle the timer, notification requests show toasts in
 * the window area, and preference-change requests reload preferences and toggle monitoring when
 * the monitor setting crosses DoNotMonitor. LoadPreferences fills preferences, startUpType,
 * monitorContentsType and mainWindowBounds, and those handlers read them. Start-up first honours a
 * link passed as the start-up argument, then the configured start-up type.
 */
using System;
using System.Configuration;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Dialogs.Notifications;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using Notifications.Wpf;
using NotificationType = BrasaRio.Client.Core.Models.NotificationType;

namespace BrasaRio.Client.Components.Shell;

public class ShellViewModel : PropertyChangedBase
{
    private const string NotificationAreaName = "WindowArea";
    private readonly IPreferencesService preferencesService;
    private readonly IConnectionsService connectionService;
    private readonly DriveHelper driveHelper;
    private readonly IMessageHub messageHub;
    private readonly LinkParserHelper linkParseHelper;
    /// <summary>
    /// Holds the running monitoring timer; it is replaced when monitoring starts and disposed when
    /// the connection drops or monitoring is switched off.
    /// </summary>
    private IDisposable folderMonitoringTimer;
    private Preferences preferences;
    private bool activated;
    /// <summary>
    /// Set before Started runs, so a later activation cannot run start-up a second time.
    /// </summary>
    private bool started;
    private OnStartUpType startUpType;
    private OptionMonitorContentsType monitorContentsType;
    private WindowBounds mainWindowBounds;

    #region Properties

    public MainAdapterViewModel Main { get; }

    /// <summary>
    /// Each assignment of true publishes ApplyTheme; false is only stored.
    /// </summary>
    public bool Activated
    {
        get => activated;
        set
        {
            activated = value;
            if (activated)
            {
                messageHub.Publish(new CommonChangeRequest { Action = CommonAction.ApplyTheme });
                if (!started)
                {
                    started = true;
                    // Blocks until Started finishes, so SplashScreenDone and the update check are
                    // published after any initial connect request.
                    Started().GetAwaiter().GetResult();
                    messageHub.Publish(new CommonChangeRequest { Action = CommonAction.SplashScreenDone });
                    // Once per run: CommandHelper checks AutoUpdateLink (an empty one turns the check off).
                    messageHub.Publish(new CommonChangeRequest { Action = CommonAction.CheckAvailableUpdates });
                }
            }
        }
    }

    /// <summary>
    ///     Keep track of main window size and position
    /// </summary>
    public WindowBounds MainWindowBounds
    {
        get => mainWindowBounds;

        set
        {
            mainWindowBounds = value;
            NotifyOfPropertyChange(nameof(MainWindowBounds));
            // Each change saves the whole preferences object, so preferences must already be
            // loaded by LoadPreferences.
            preferences.MainWindowBounds = value;
            preferencesService.Save(preferences);
        }
    }
    #endregion

    public ShellViewModel(MainAdapterViewModel main,
        IMessageHub messageHub,
        IPreferencesService preferencesService,
        IConnectionsService connectionService,
        MonitoringHelper monitoringHelper,
        DriveHelper driveHelper,
        LinkParserHelper linkParseHelper)
    {
        this.preferencesService = preferencesService;
        this.connectionService = connectionService;
        this.driveHelper = driveHelper;
        this.messageHub = messageHub;
        this.linkParseHelper = linkParseHelper;
        Main = main;

        // On connect, the timer starts unless monitoring is DoNotMonitor; on disconnect, the
        // current timer is disposed.
        this.messageHub.Messages<ConnectionChanged>().Subscribe(e =>
        {
            if (e.IsConnected)
            {
                if (monitorContentsType != OptionMonitorContentsType.DoNotMonitor)
                {
                    folderMonitoringTimer = monitoringHelper.RunFolderMonitoringTimer();
                }
            }
            else
            {
                folderMonitoringTimer?.Dispose();
            }
        });

        // A new NotificationManager is created per message; a type other than these three shows
        // nothing.
        this.messageHub.Messages<ShowNotificationRequested>().Subscribe(m =>
        {
            var manager = new NotificationManager();
            switch (m.Type)
            {
                case NotificationType.Warning:
                    {
                        NotificationWarningViewModel content = new NotificationWarningViewModel { Title = m.Title, Message = m.Message };
                        manager.Show(content, NotificationAreaName, m.ExpirationTime);
                    }

                    break;
                case NotificationType.Error:
                    {
                        NotificationErrorViewModel content = new NotificationErrorViewModel { Title = m.Title, Message = m.Message };
                        manager.Show(content, NotificationAreaName, m.ExpirationTime);
                    }
                    break;
                case NotificationType.General:
                    {
                        NotificationGeneralViewModel content = new NotificationGeneralViewModel { Title = m.Title, Message = m.Message };
                        manager.Show(content, NotificationAreaName, m.ExpirationTime);
                    }

                    break;
            }
        });

        // Only a change across DoNotMonitor touches the timer. Example: DoNotMonitor to any other
        // type starts it, and any type to DoNotMonitor disposes it; a switch between two
        // monitoring types leaves it as is.
        this.messageHub.Messages<CommonChangeRequest>().Where(e => e.Action == CommonAction.PreferencesChangeRequested).Subscribe(async e =>
        {
            // Captured before reloading, because LoadPreferences overwrites monitorContentsType.
            OptionMonitorContentsType currentMonitorContentsType = monitorContentsType;
            await LoadPreferences();

            if (currentMonitorContentsType != monitorContentsType)
            {
                if (currentMonitorContentsType == OptionMonitorContentsType.DoNotMonitor)
                {
                    folderMonitoringTimer = monitoringHelper.RunFolderMonitoringTimer();
                }

                if (monitorContentsType == OptionMonitorContentsType.DoNotMonitor)
                {
                    folderMonitoringTimer?.Dispose();
                }
            }
        });
    }

    private async Task Started()
    {
        await LoadPreferences();

        // A missing or unparsable ShowDrive setting leaves the drive unregistered.
        if (bool.TryParse(ConfigurationManager.AppSettings["ShowDrive"], out bool showDrive) && showDrive)
        {
            driveHelper.RegisterDrive();
        }

        // A start-up link takes priority: if it resolves to a connection, that connection is
        // opened and the configured start-up type is skipped.
        if (!string.IsNullOrEmpty(Bootstrapper.StartUpArg))
        {
            Guid? connectionId = await linkParseHelper.ConnectionFromLink(Bootstrapper.StartUpArg);
            if (connectionId != null)
            {
                messageHub.Publish(new ConnectionChangeRequested { Action = ConnectionAction.SilentConnect, ConnectionId = connectionId });
                return;
            }

            // An unresolved link is cleared, and start-up continues with the configured start-up
            // type.
            Bootstrapper.StartUpArg = null;
        }

        if (startUpType == OnStartUpType.OpenSpecificConnection)
        {
            // Connects to the connection id stored in preferences.
            messageHub.Publish(new ConnectionChangeRequested { Action = ConnectionAction.SilentConnect, ConnectionId = preferences.ConnectionId });
        }
        else if (startUpType == OnStartUpType.OpenLastConnection)
        {
            // OpenLastConnection connects, using the service's last connection. Other
            // start-up types publish nothing.
            Guid connectionId = await connectionService.GetLastConnection();
            messageHub.Publish(new ConnectionChangeRequested { Action = ConnectionAction.SilentConnect, ConnectionId = connectionId });
        }
    }

    private async Task LoadPreferences()
    {
        preferences = await preferencesService.Load();

        startUpType = preferences.OnStartUp;
        monitorContentsType = preferences.OptionMonitorContents;

        // Null or empty stored bounds fall back to a maximized 1200x800 window. The field is set
        // directly, bypassing the saving setter, and the notification below lets the two-way
        // binding push it to the window.
        mainWindowBounds = !WindowBoundsHelper.BoundsIsNullOrEmpty(preferences.MainWindowBounds)
            ? preferences.MainWindowBounds
            : new WindowBounds { Maximized = true, Width = 1200, Height = 800 };
        NotifyOfPropertyChange(nameof(MainWindowBounds));
    }
}
