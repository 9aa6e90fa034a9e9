using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum AskOnFileOverwriteType
    {
        [Description("Only if Writable")]
        OnlyIfWritable,

        [Description("Never")]
        Never
    }
}
