/*
 * Turns an add-in's panel view into its pipeline contract. The width is forwarded as is, and the
 * panel's WPF element is converted so that the host can display it.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using BrasaRio.Pipeline.AddInContracts.Display;

namespace BrasaRio.Pipeline.AddInAdapters.Display
{
    [AddInAdapter()]
    public class PanelOptionPluginViewToContractAdapter : ContractBase, IPanelOption
    {
        private readonly BrasaRio.Pipeline.AddInViews.Display.IPanelOption view;

        public PanelOptionPluginViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Display.IPanelOption view)
        {
            this.view = view;
        }

        public double DesiredWidth => view.DesiredWidth;
        
        public INativeHandleContract GetPanel()
        {
            // A new native-handle contract is built from the view's element on every call, so the
            // panel UI can cross the add-in isolation boundary.
            return FrameworkElementAdapters.ViewToContractAdapter(view.GetPanel());
        }

    }
}
