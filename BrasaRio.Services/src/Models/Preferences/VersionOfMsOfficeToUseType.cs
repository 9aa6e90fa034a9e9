using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum VersionOfMsOfficeToUseType
    {
        [Description("None")]
        None,

        [Description("Let BrasaRio choose")]
        LetBrasaRioChoose,

        [Description("Microsoft Office:mac 2008")]
        MicrosoftOfficeMac2008,

        [Description("Microsoft Office:mac 2011")]
        MicrosoftOfficeMac2011,

        [Description("Microsoft Office:mac 2016")]
        MicrosoftOfficeMac2016
    }
}
