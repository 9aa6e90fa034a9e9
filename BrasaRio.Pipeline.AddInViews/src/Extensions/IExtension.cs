namespace BrasaRio.Pipeline.AddInViews.Extensions
{
    /// <summary>
    /// Base of the extensions a plugin offers.
    /// </summary>
    public interface IExtension
    {
    }
}
