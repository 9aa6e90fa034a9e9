/*
 * Presents an add-in settings page to the host, with its header, its WPF element, a dirty check
 * and a save call, all forwarded to the contract.
 */
using System.AddIn.Pipeline;
using System.Windows;
using BrasaRio.Pipeline.HostViews.Display;

namespace BrasaRio.Pipeline.HostAdapters.Display
{
    [HostAdapter]
    public class SettingsOptionContractToHostViewAdapter : ISettingsOption
    {
        private readonly AddInContracts.Display.ISettingsOption contract;
        private ContractHandle handle;

        public SettingsOptionContractToHostViewAdapter(AddInContracts.Display.ISettingsOption contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public string Header
        {
            get { return contract.Header; }
        }

        public FrameworkElement Element
        {
            // A new host-side element is built from the contract on every get, so callers should
            // keep the result rather than read the property repeatedly.
            get { return FrameworkElementAdapters.ContractToViewAdapter(contract.Element); }
        }

        public bool IsChanged()
        {
            return contract.IsChanged();
        }

        /// <summary>
        /// The add-in's own boolean result is returned unchanged, so its meaning is set by the
        /// add-in.
        /// </summary>
        public bool SavePreferences()
        {
            return contract.SavePreferences();
        }
    }
}
