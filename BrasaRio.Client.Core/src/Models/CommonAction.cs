/*
 * Lists the kinds of application-wide notification as a plain enum with implicitly numbered
 * members; it holds no logic, so the meaning of each value rests with the code that sends or
 * handles it.
 */
namespace BrasaRio.Client.Core.Models
{
    /// <summary>
    /// Application-wide notifications; paired members such as EnableButtons and DisableButtons
    /// toggle the same state in opposite directions.
    /// </summary>
    public enum CommonAction
    {
        /// <summary>
        /// OperationCancelled gets the value 0, so an uninitialized CommonAction reads as
        /// OperationCancelled; each later member counts up by one, so inserting a member mid-list
        /// renumbers every member after it.
        /// </summary>
        OperationCancelled,
        ConnectionDetailsClosed,
        PreferencesChangeRequested,
        FocusOnList,
        TabChanged,
        TagGroupChangeRequested,
        UserGroupChangeRequested,
        UserChangeRequested,
        ShowAdminFolderChanged,
        ShowEveryFolderChanged,
        CloseAdminTabs,
        CloseHiddenTabs,
        CloseEveryFolderTabs,
        EnableButtons,
        DisableButtons,
        TemplateChangesCanceled,
        CheckedOutCountersUpdate,
        CheckAvailableUpdates,
        DisableDisconnectButton,
        EnableDisconnectButton,
        ToolbarChanged,
        StartedWork,
        FinishedWork,
        ApplyTheme,
        SplashScreenDone,
        RootFolderChanged,
        ReloadRackspace,
        CollapsePluginExpander,
        PluginsLoadingStarted,
        PluginsLoadingFinished
    }
}
