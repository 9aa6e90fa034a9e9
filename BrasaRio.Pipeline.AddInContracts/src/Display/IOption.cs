using System.AddIn.Contract;

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Base of the display options that FindDisplayOption returns; it crosses the pipeline as a contract.
    /// </summary>
    public interface IOption : IContract
    {
    }
}
