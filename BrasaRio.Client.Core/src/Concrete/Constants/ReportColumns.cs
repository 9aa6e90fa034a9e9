namespace BrasaRio.Client.Core.Concrete.Constants
{
    /// <summary>
    /// List of predefined Report column names
    /// </summary>
    public static class ReportColumns
    {
        /// <summary>
        /// Names start with an underscore, so ordinary report column names are kept apart from
        /// these predefined ones.
        /// </summary>
        public const string Hidden = "_hidden";
        public const string Color =  "_color";
        public const string FgColor =  "_fgcolor";
        public const string BgColor =  "_bgcolor";
        public const string Image =  "_image";
    }
}
