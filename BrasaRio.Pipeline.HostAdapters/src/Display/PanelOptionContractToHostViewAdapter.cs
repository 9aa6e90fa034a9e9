/*
 * Presents an add-in panel option to the host, forwarding the desired width and turning the
 * add-in's panel contract into a WPF element the host can place.
 */
using System.AddIn.Pipeline;
using System.Windows;
using BrasaRio.Pipeline.HostViews.Display;

namespace BrasaRio.Pipeline.HostAdapters.Display
{
    [HostAdapter]
    public class PanelOptionContractToHostViewAdapter : IPanelOption
    {
        private readonly AddInContracts.Display.IPanelOption contract;
        private ContractHandle handle;

        public PanelOptionContractToHostViewAdapter(AddInContracts.Display.IPanelOption contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public double DesiredWidth
        {
            get { return contract.DesiredWidth; }
        }

        public FrameworkElement GetPanel()
        {
            // Each call asks the add-in for a new panel contract and wraps it as a host-side
            // FrameworkElement, so the UI can cross the add-in boundary.
            return FrameworkElementAdapters.ContractToViewAdapter(contract.GetPanel());
        }
    }
}
