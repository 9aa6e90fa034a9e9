namespace BrasaRio.Services.Models.Preferences
{
    public enum FormatTextType
    {
        RichText,

        Simplpe,

        Choose
    }
}
