/*
 * Wraps an add-in's main-menu view in the contract the host sees across the add-in pipeline. The
 * menu text is read through live from the view on each request.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using BrasaRio.Pipeline.AddInContracts.Display;

namespace BrasaRio.Pipeline.AddInAdapters.Display
{
    [AddInAdapter()]
    public class MainMenuOptionPluginViewToContractAdapter : ContractBase, IMainMenuOption
    {
        private readonly BrasaRio.Pipeline.AddInViews.Display.IMainMenuOption view;

        public MainMenuOptionPluginViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Display.IMainMenuOption view)
        {
            this.view = view;
        }

        public string MainMenuText => view.MainMenuText;
    }
}
