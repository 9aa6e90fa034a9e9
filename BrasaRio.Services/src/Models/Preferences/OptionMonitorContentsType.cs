using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum OptionMonitorContentsType
    {
        [Description("Do NOT Monitor")]
        DoNotMonitor,

        [Description("Changes to Checked Out Files Only")]
        ChangesToCheckedOutFilesOnly,

        [Description("Changes and New Files")]
        ChangesAndNewFiles
    }
}
