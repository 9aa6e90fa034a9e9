/*
 * Keeps the texts for the export message dialogs and the option labels as static fields that
 * callers read directly.
 */
namespace BrasaRio.Plugin.BundleExport.PanelUI
{
    using System.Collections.Generic;

    public static class StringConsts
    {
        #region Dialog messages
        public static string ErrorMessageTitle = "Export Error";
        /// <summary>
        /// Each format string here expects one argument for its {0} slot.
        /// </summary>
        public static string ErrorMessageFormat = "Error occured on bundling files: {0}";
        public static string MessageTitle = "Export Bundle";
        public static string ExportCancelled = "Export cancelled by user";
        public static string FilesExportedFormat = @"File(s) exported to '{0}'";
        public static string FilesExportedBundleSplitFormat = @"File(s) exported to split bundle because maximum bundle size has been exceeded: '{0}'";
        #endregion

        #region Options
        public static string CancelText = "Cancel";
        public static string ContinueText = "Continue";
        public static string ContinueAndLogText = "Continue and log errors";
        /// <summary>
        /// Static fields initialize in textual order, so this list is built after the three labels
        /// and copies their initial values; reassigning a label later leaves the list unchanged.
        /// </summary>
        public static IList<string> OptionsList = new List<string>() { ContinueAndLogText, ContinueText, CancelText };
        #endregion
    }
}
