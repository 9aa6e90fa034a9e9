/*
 * Exposes an add-in's toolbar button description to the host as its contract. Each of the four
 * string properties is read through from the wrapped view when it is accessed.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using BrasaRio.Pipeline.AddInContracts.Display;

namespace BrasaRio.Pipeline.AddInAdapters.Display
{
    [AddInAdapter()]
    public class ToolbarOptionPluginViewToContractAdapter : ContractBase, IToolbarOption
    {
        private readonly BrasaRio.Pipeline.AddInViews.Display.IToolbarOption view;

        public ToolbarOptionPluginViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Display.IToolbarOption view)
        {
            this.view = view;
        }

        /// <summary>
        /// The id is passed through exactly as the view reports it, including null.
        /// </summary>
        public string Id => view.Id;

        public string ButtonText => view.ButtonText;

        public string IconPath => view.IconPath;

        public string Tooltip => view.Tooltip;
    }
}
