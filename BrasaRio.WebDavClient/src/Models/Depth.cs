namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// CurrentOnly, Children or Infinity, numbered 0 to 2 explicitly.
    /// </summary>
    public enum Depth
    {
        CurrentOnly = 0,
        Children = 1,
        Infinity = 2
    }
}
