// Stand-in for the Word enumerations the plug-ins pass (members used only).
namespace Microsoft.Office.Interop.Word
{
    public enum WdCompareDestination
    {
        wdCompareDestinationNew = 2
    }

    public enum WdGranularity
    {
        wdGranularityCharLevel = 0
    }

    public enum WdFindWrap
    {
        wdFindContinue = 1
    }

    public enum WdReplace
    {
        wdReplaceAll = 2
    }
}
