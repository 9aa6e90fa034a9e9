/*
 * Presents an add-in toolbar button to the host by forwarding its id, text, icon path and tooltip
 * to the contract on each read.
 */
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.HostViews.Display;

namespace BrasaRio.Pipeline.HostAdapters.Display
{
    [HostAdapter]
    public class ToolbarOptionContractToHostViewAdapter : IToolbarOption
    {
        private readonly AddInContracts.Display.IToolbarOption contract;
        /// <summary>
        /// Holds a lifetime token on the contract so the add-in object stays alive as long as this
        /// adapter does.
        /// </summary>
        private ContractHandle handle;

        public ToolbarOptionContractToHostViewAdapter(AddInContracts.Display.IToolbarOption contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public string Id { get { return contract.Id; } }

        public string ButtonText
        {
            get { return contract.ButtonText; }
        }

        public string IconPath
        {
            get { return contract.IconPath; }
        }

        public string Tooltip
        {
            get { return contract.Tooltip; }
        }
    }
}
