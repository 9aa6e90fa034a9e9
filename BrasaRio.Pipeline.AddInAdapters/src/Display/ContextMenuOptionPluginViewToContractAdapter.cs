/*
 * Exposes an add-in's context-menu view to the host as its contract through the System.AddIn
 * pipeline. The menu text is read from the wrapped view on every access.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using BrasaRio.Pipeline.AddInContracts.Display;

namespace BrasaRio.Pipeline.AddInAdapters.Display
{
    /// <summary>
    /// The attribute lets the pipeline find this class as the add-in-side adapter.
    /// </summary>
    [AddInAdapter()]
    public class ContextMenuOptionPluginViewToContractAdapter : ContractBase, IContextMenuOption
    {
        private readonly BrasaRio.Pipeline.AddInViews.Display.IContextMenuOption view;

        public ContextMenuOptionPluginViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Display.IContextMenuOption view)
        {
            this.view = view;
        }

        public string ContextMenuText => view.ContextMenuText;
    }
}
