using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum CompareWordFilesUsingType
    {
        [Description("None")]
        None,

        [Description("Let BrasaRio choose")]
        LetBrasaRioChoose,

        [Description("Word")]
        Word,

        [Description("Kaleidoscope")]
        Kaleidoscope
    }
}
