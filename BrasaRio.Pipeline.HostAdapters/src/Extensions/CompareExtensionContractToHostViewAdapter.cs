/*
 * Lets the host drive an add-in compare extension through two contracts. The extension contract
 * decides whether a compare can start from one path. The general plugin contract checks and runs
 * the compare on both paths, and its untyped result is turned into a host-side result object.
 */
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostAdapters.Extensions
{
    public class CompareExtensionContractToHostViewAdapter : ICompareExtension
    {
        private readonly AddInContracts.Extensions.ICompareExtension contract;
        private readonly AddInContracts.IPluginContract pluginContract;
        /// <summary>
        /// Each contract gets its own lifetime handle, so both stay alive while the adapter exists.
        /// </summary>
        private ContractHandle handle, pluginHandle;

        public CompareExtensionContractToHostViewAdapter(AddInContracts.Extensions.ICompareExtension contract, AddInContracts.IPluginContract pluginContract)
        {
            this.contract = contract;
            this.pluginContract = pluginContract;
            handle = new ContractHandle(contract);
            pluginHandle = new ContractHandle(pluginContract);
        }

        public bool CanStartCompare(string path)
        {
            return contract.CanStartCompare(path);
        }

        public bool CanCompare(string path1, string path2)
        {
            // Both paths are packed into an object array in a fixed order; Run below uses the same
            // order.
            return pluginContract.CanRun(new object[] { path1, path2 });
        }

        public PluginResult Compare(string path1, string path2)
        {
            object result = pluginContract.Run(new object[] { path1, path2 });
            // The plugin returns a plain object. If it is not a contract PluginResult, including
            // when it is null, the method returns null instead of throwing.
            var contractResult = result as AddInContracts.PluginResults.PluginResult;
            if (contractResult != null)
            {
                // Only the error message and the success flag are copied across to the host type.
                return new PluginResult
                    {
                        ErrorMessage = contractResult.ErrorMessage,
                        Success = contractResult.Success
                    };
            }

            return null;
        }
    }
}
