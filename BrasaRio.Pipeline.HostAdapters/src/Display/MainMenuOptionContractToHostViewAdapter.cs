/*
 * Presents an add-in's main menu option contract to the host as its view interface and reads the
 * menu text live from the contract on each get.
 */
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.HostViews.Display;

namespace BrasaRio.Pipeline.HostAdapters.Display
{
    [HostAdapter]
    public class MainMenuOptionContractToHostViewAdapter : IMainMenuOption
    {
        private readonly AddInContracts.Display.IMainMenuOption contract;
        /// <summary>
        /// Holds a lifetime token on the contract so the add-in object is not released while the
        /// host still holds this adapter.
        /// </summary>
        private ContractHandle handle;

        public MainMenuOptionContractToHostViewAdapter(AddInContracts.Display.IMainMenuOption contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public string MainMenuText
        {
            get { return contract.MainMenuText; }
        }
    }
}
