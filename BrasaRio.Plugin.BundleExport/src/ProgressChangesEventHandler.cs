/*
 * Delegate shape for progress-change events: a sender plus an argument object.
 */
namespace BrasaRio.Plugin.BundleExport
{
    internal delegate void ProgressChangesEventHandler(object sender, ProgressChangesEventargs args);
}
