/*
 * Extension that reports whether a compare can start for a given path.
 */
namespace BrasaRio.Pipeline.AddInViews.Extensions
{
    public interface ICompareExtension : IExtension
    {
        bool CanStartCompare(string path);
    }
}
