/*
 * Drives a dialog that collects report parameter values before a report runs. RunReport is enabled
 * only while IsViewValid is true. Running it publishes each parameter's id, type and value in a
 * ReportParametersChanged message and then closes the dialog.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models.Reports;
using BrasaRio.Services.Abstracts;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class ReportParametersViewModel : BaseDialogViewModel
    {
        ObservableCollection<ReportParameter> parameters;
        /// <summary>
        /// Starts as false, so RunReport stays disabled until this is set to true.
        /// </summary>
        bool isViewValid;

        public ObservableCollection<ReportParameter> Parameters
        {
            get => parameters;
            set
            {
                parameters = value;
                OnNotifyPropertyChanged(nameof(Parameters));
            }
        }

        public bool IsViewValid
        {
            get => isViewValid;
            set
            {
                isViewValid = value;
                OnNotifyPropertyChanged(nameof(IsViewValid));
            }
        }

        public ICommand RunReport { get; }

        public ReportParametersViewModel(ObservableCollection<ReportParameter> parameters, ICommandProvider commandProvider, IMessageHub messageHub, IDialogsService dialogsService)
        {
            // A new collection is built here, so adding or removing entries in the dialog leaves
            // the caller's collection unchanged.
            Parameters = new ObservableCollection<ReportParameter>(parameters);

            RunReport = commandProvider.CreateRelayCommand(o => IsViewValid, o =>
            {
                // Each parameter is projected into a service-level value holding only Id, Type and
                // Value, in the collection's current order.
                messageHub.Publish(new ReportParametersChanged { Parameters = Parameters.Select(p => new Services.Models.Reports.ReportParameterValue { Id = p.Id, Type = p.Type, Value = p.Value}).ToList() });
                dialogsService.CloseDialog(this);
            });
        }
    }
}
