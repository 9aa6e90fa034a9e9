#region

using System.AddIn.Contract;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Extensions
{
    /// <summary>
    /// Interface for plugins implementing the "Compare" type
    /// </summary>
    public interface ICompareExtension : IExtension
    {
        /// <summary>
        /// Verifies whether the given file can be compared by the plugin.
        /// </summary>
        /// <param name="path">The path of a file.</param>
        /// <returns>True if the file can be compared, false otherwise.</returns>
        bool CanStartCompare(string path);
    }
}
