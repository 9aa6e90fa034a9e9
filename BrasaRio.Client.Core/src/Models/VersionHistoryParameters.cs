/*
 * A document name, whether it is checked out and whether it is checked out to the current user,
 * and tool preferences.
 */
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Core.Models
{
    public class VersionHistoryParameters
    {
        public string DocumentName { get; set; }
        public bool IsCheckedOut { get; set; }
        public bool IsCheckedOutToMe { get; set; }
        public Preferences ToolsPreferences { get; set; }
    }
}
