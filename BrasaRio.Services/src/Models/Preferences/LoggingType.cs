using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum LoggingType
    {
        [Description("Warnings and Errors")]
        WarningsAndErrors,

        [Description("Simple Tracing")]
        Simple,

        [Description("Full")]
        Full
    }
}
