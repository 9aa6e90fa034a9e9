using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum CompareOtherFileTypesUsingType
    {
        [Description("None")]
        None,

        [Description("Black Pixel Kaleidoscope")]
        BlackPixelKaleidoscope
    }
}
