// Stand-in for System.AddIn.Contract.INativeHandleContract: the contract a UI element crosses the pipeline as.
namespace System.AddIn.Contract
{
    public interface INativeHandleContract : IContract
    {
    }
}
