namespace BrasaRio.Pipeline.AddInViews.Display
{
    /// <summary>
    /// Base of the display options that FindDisplayOption returns.
    /// </summary>
    public interface IOption
    {
    }
}
