namespace BrasaRio.Services.Models.Preferences
{
    public enum DateFormatType
    {
        Local,

        /// <summary>
        /// ISO-8601
        /// </summary>
        Raw
    }
}
