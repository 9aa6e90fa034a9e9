/*
 * Adapts an add-in's settings page to the host contract. The change check and the save are
 * forwarded to the view and return its result unchanged.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using BrasaRio.Pipeline.AddInContracts.Display;

namespace BrasaRio.Pipeline.AddInAdapters.Display
{
    [AddInAdapter()]
    public class SettingsPluginViewToContractAdapter : ContractBase, ISettingsOption
    {
        private readonly BrasaRio.Pipeline.AddInViews.Display.ISettingsOption view;

        public SettingsPluginViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Display.ISettingsOption view)
        {
            this.view = view;
        }

        public string Header => view.Header;

        /// <summary>
        /// Each read converts the view's current WPF element into a fresh native-handle contract.
        /// Nothing is cached.
        /// </summary>
        public INativeHandleContract Element
            => FrameworkElementAdapters.ViewToContractAdapter(view.Element);

        public bool IsChanged()
        {
            return view.IsChanged();
        }

        public bool SavePreferences()
        {
            return view.SavePreferences();
        }
    }
}
