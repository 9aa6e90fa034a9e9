namespace BrasaRio.Services.Abstracts.Tags
{
    /// <summary>
    /// Limits on the values of a tag type (integer, decimal or string constraints).
    /// </summary>
    public interface ITypeConstraints
    {
    }
}
