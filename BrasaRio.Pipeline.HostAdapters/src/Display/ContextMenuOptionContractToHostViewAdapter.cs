/*
 * Presents an add-in's context menu option contract to the host as its view interface and reads
 * the menu text from the contract on every access.
 */
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.HostViews.Display;

namespace BrasaRio.Pipeline.HostAdapters.Display
{
    [HostAdapter]
    public class ContextMenuOptionContractToHostViewAdapter : IContextMenuOption
    {
        private readonly AddInContracts.Display.IContextMenuOption contract;
        /// <summary>
        /// Holds a lifetime token on the contract so the add-in object stays alive while this
        /// adapter is in use.
        /// </summary>
        private ContractHandle handle;

        public ContextMenuOptionContractToHostViewAdapter(AddInContracts.Display.IContextMenuOption contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public string ContextMenuText
        {
            get { return contract.ContextMenuText; }
        }
    }
}
