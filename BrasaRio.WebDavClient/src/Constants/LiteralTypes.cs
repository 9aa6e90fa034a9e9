namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// Values of the type attribute of a search typed-literal.
    /// </summary>
    internal static class LiteralTypes
    {
        internal const string String = "string";
        internal const string Date = "dateTime";
        internal const string Boolean = "boolean";
        internal const string Integer = "int";
        internal const string Float = "float";
    }
}
