namespace BrasaRio.Pipeline.HostViews.Display
{
    /// <summary>
    /// Base of the display options that FindDisplayOption returns.
    /// </summary>
    public interface IOption
    {
    }
}
