using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum FileExistsWhenAddingType
    {
        [Description("Ask if new version wanted")]
        AskIfNewVersionWanted,

        [Description("Never add a new version")]
        NeverAddANewVersion,

        [Description("Append a new version without asking")]
        AppendANewVersionWithoutAsking
    }
}
