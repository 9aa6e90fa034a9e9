using System.AddIn.Contract;

namespace BrasaRio.Pipeline.AddInContracts.Extensions
{
    /// <summary>
    /// Base of the extensions a plugin offers; it crosses the pipeline as a contract.
    /// </summary>
    public interface IExtension : IContract
    {
    }
}
