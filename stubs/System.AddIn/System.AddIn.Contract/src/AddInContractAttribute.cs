// Stand-in for System.AddIn.Pipeline.AddInContractAttribute: marks a contract interface for the pipeline store.
namespace System.AddIn.Pipeline
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class AddInContractAttribute : Attribute
    {
    }
}
