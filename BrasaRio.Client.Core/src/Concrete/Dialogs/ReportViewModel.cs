/*
 * Loads a report definition from a path, lets the user fill its editable parameters, runs the
 * report through the reports service and turns the result into grid columns and rows for the view.
 * The constructor derives the report name and title, wires the commands, subscribes to
 * parameter-change messages and starts loading on a background task that moves the work onto the
 * UI context. LoadReportAsync either runs the report at once or shows the enter-parameters prompt.
 * RunReport then rebuilds the grid and the description. The fields result, descriptionTemplate,
 * nestedReport and Parameters are shared by these steps, and a nested report opens another dialog
 * of the same kind.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Reports;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Reports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ReportParameter = BrasaRio.Client.Core.Models.Reports.ReportParameter;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class ReportViewModel : BaseDialogViewModel
    {
        private string description;
        private bool infoVisibility;
        private ObservableCollection<ReportParameter> parameters;
        private ObservableCollection<ReportGridColumn> columns;
        private ObservableCollection<ReportRow> items;
        private bool viewErrorMessage;
        private bool openErrorDetails;
        private bool isRefreshEnabled;
        private string sqlErrorDetailedMessage;

        private readonly IReportsService reportsService;
        private readonly ITabsService tabsService;
        private readonly IContext context;
        private readonly IDialogsService dialogsService;
        private readonly IExcelHelper excelHelper;
        private readonly IApplicationService applicationService;

        /// <summary>
        /// Report path without its fixed folder prefix and extension. It is used for the title and
        /// is the name handed to IReportsService.Run.
        /// </summary>
        private readonly string reportName;
        private readonly string path;
        /// <summary>
        /// Passed unchanged to any nested report opened from this one.
        /// </summary>
        private readonly string dynamicParameter;
        private readonly string reportTitle;

        /// <summary>
        /// Result of the last run. It is null until a run completes, which keeps ExportToExcel
        /// disabled until then.
        /// </summary>
        private ReportResult result;
        private readonly NamedObjectDescriptor selectedObject;
        /// <summary>
        /// Child report definition set during loading. When it is non-null it adds a link column to
        /// the grid and enables OpenChildReport.
        /// </summary>
        private NestedReport nestedReport;
        /// <summary>
        /// Report description with leading spaces trimmed; its $ tokens are filled in by
        /// FormDescription.
        /// </summary>
        private string descriptionTemplate;
        private string dialogMessage;

        /// <summary>
        /// Matches "$" followed by every non-whitespace character up to the next space, so in
        /// "Sales since $From, by $Region" the matches are "$From," and "$Region". The whole match,
        /// punctuation included, is later compared with parameter Ids.
        /// </summary>
        private readonly Regex reportParameterRegex = new Regex("\\$\\S+");

        public string Title { get; set; }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnNotifyPropertyChanged("Description");
            }
        }

        public ObservableCollection<ReportParameter> Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                OnNotifyPropertyChanged("Parameters");
            }
        }

        public bool InfoVisibility
        {
            get { return infoVisibility; }
            set
            {
                infoVisibility = value;
                OnNotifyPropertyChanged("InfoVisibility");
            }
        }

        public ObservableCollection<ReportGridColumn> Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                OnNotifyPropertyChanged("Columns");
            }
        }

        public ObservableCollection<ReportRow> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnNotifyPropertyChanged("Items");
            }
        }

        public bool ViewErrorMessage
        {
            get { return viewErrorMessage; }
            set
            {
                viewErrorMessage = value;
                OnNotifyPropertyChanged("ViewErrorMessage");
            }
        }

        public bool OpenErrorDetails
        {
            get { return openErrorDetails; }
            set
            {
                openErrorDetails = value;
                OnNotifyPropertyChanged("OpenErrorDetails");
            }
        }

        public bool IsRefreshEnabled
        {
            get { return isRefreshEnabled; }
            set
            {
                isRefreshEnabled = value;
                OnNotifyPropertyChanged("IsRefreshEnabled");
            }
        }

        /// <summary>
        /// Fixed localized headline for a failed run; the SQL text itself goes to
        /// SqlErrorDetailedMessage.
        /// </summary>
        public string ErrorMessage { get; } = CoreTerms.Report_Error_ReportError;

        public string SqlErrorDetailedMessage
        {
            get { return sqlErrorDetailedMessage; }
            set
            {
                sqlErrorDetailedMessage = value;
                OnNotifyPropertyChanged("SqlErrorDetailedMessage");
            }
        }

        public SpinnerViewModel SpinnerModel { get; }

        public SpinnerViewModel ExportSpinnerModel { get; }

        public BlockScreenViewModel BlockScreenModel { get; }

        public System.Windows.Input.ICommand Refresh { get; }

        public System.Windows.Input.ICommand OpenParameters { get; }

        public System.Windows.Input.ICommand ExportToExcel { get; }

        public System.Windows.Input.ICommand OpenChildReport { get; }

        public System.Windows.Input.ICommand ShowHideErrorDetails { get; }

        public string DialogMessage
        {
            get { return dialogMessage; }
            set
            {
                dialogMessage = value;
                OnNotifyPropertyChanged("DialogMessage");
            }
        }

        public string EnterParametersText { get { return CoreTerms.Report_Text_EnterParametrs; } }

        public ReportViewModel(ReportDialogParameters parameters, IReportsService reportsService, ITabsService tabsService, IContext context, ICommandProvider commandProvider, SpinnerViewModel spinnerModel, SpinnerViewModel exportSpinnerModel, BlockScreenViewModel blockScreenModel, IDialogsService dialogsService, IExcelHelper excelHelper, IApplicationService applicationService, IMessageHub messageHub)
        {
            Trace.WriteLine(" ");
            Trace.WriteLine(string.Format("ReportViewModel ENTER  ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));

            this.reportsService = reportsService;
            this.tabsService = tabsService;
            this.context = context;
            this.dialogsService = dialogsService;
            this.excelHelper = excelHelper;
            this.applicationService = applicationService;
            SpinnerModel = spinnerModel;
            ExportSpinnerModel = exportSpinnerModel;
            BlockScreenModel = blockScreenModel;

            // For a path of "/BrasaRioConfig/Reports/Sales.dmReport.xml" this gives "Sales". Each
            // Replace removes every occurrence of the text, not only the ends.
            reportName = parameters.Report.Path.ToString().Replace("/BrasaRioConfig/Reports/", string.Empty).Replace(".dmReport.xml", string.Empty);
            path = parameters.Report.Path.ToString();
            reportTitle = parameters.Report.Name;
            dynamicParameter = parameters.Report.DynamicParameter;
            selectedObject = parameters.SelectedObject;

            // When a dynamic parameter is set, its text inside reportName is replaced by the
            // selected object's name, so SelectedObject must be non-null in that case.
            Title = !string.IsNullOrEmpty(parameters.Report.DynamicParameter)
                ? reportName.Replace(parameters.Report.DynamicParameter, parameters.SelectedObject.Name)
                : reportName;

            // Enabled through CanRefresh, which needs both a free block screen and
            // IsRefreshEnabled.
            Refresh = commandProvider.CreateRelayCommand(o => CanRefresh(BlockScreenModel),
                async o => await RunReport());

            // The same Parameters collection is handed to the parameters dialog. Edited values
            // come back through the ReportParametersChanged subscription below.
            OpenParameters = commandProvider.CreateRelayCommand(o => CanOpenParameters(Parameters),
                o =>
                {
                    dialogsService.Open(Models.Dialog.ReportParameters, Parameters);
                });

            OpenChildReport = commandProvider.CreateRelayCommand(o => nestedReport != null, OpenNestedReport);

            // A result that carries an SQL error is still non-null, so it also enables export.
            ExportToExcel = commandProvider.CreateRelayCommand(o => !BlockScreenModel.IsBusy && result != null,
                o => ExportResultToExcel());

            ShowHideErrorDetails = commandProvider.CreateRelayCommand(o => !string.IsNullOrEmpty(SqlErrorDetailedMessage),
                o =>
                {
                    OpenErrorDetails = !OpenErrorDetails;
                });

            // Copies values by Id from the message into the existing parameter objects and then
            // reruns the report. A parameter absent from the message gets null.
            var subscription = messageHub.Messages<ReportParametersChanged>().Subscribe(async e =>
            {
                foreach (var parameter in Parameters)
                {
                    parameter.Value = e.Parameters.FirstOrDefault(p => p.Id == parameter.Id)?.Value;
                }
                await RunReport();
            });
            // Ties the subscription to this view model's disposal so messages stop reaching a
            // closed dialog.
            RegisterForDispose(subscription);

            // The constructor returns before loading ends. The load is started from a pool thread
            // but the body of LoadReportAsync runs on the UI context.
            Task.Run(async () =>
            {
                try
                {
                    Trace.WriteLine(string.Format("Before LoadReport: ManagedThreadId : {0}",
                        Thread.CurrentThread.ManagedThreadId));

                    await dialogsService.ExecuteInUIContextAsync(async () => await LoadReportAsync(parameters.ParameterValues));

                    Trace.WriteLine(string.Format("After LoadReport: ManagedThreadId : {0}",
                        Thread.CurrentThread.ManagedThreadId));
                }
                finally
                {
                    // Runs even if loading throws. It evaluates both command predicates again and
                    // raises a change for DialogMessage on the UI context.
                    await dialogsService.ExecuteInUIContextAsync(() =>
                    {
                        Trace.WriteLine(string.Format("Task.Run finally: ManagedThreadId : {0}",
                            Thread.CurrentThread.ManagedThreadId));

                        OpenParameters.CanExecute(this);
                        Refresh.CanExecute(this);
                        OnNotifyPropertyChanged("DialogMessage");
                    });
                }
            });

            Trace.WriteLine(string.Format("ReportViewModel LEAVE  ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));
        }

        private bool CanRefresh(BlockScreenViewModel model)
        {
            var isBusy = model.IsBusy;
            Trace.WriteLine(string.Format("CanRefresh: BlockScreenViewModel.IsBusy  = {0}", isBusy));
            Trace.WriteLine(string.Format("ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));

            // Refresh stays off until a run has finished, because IsRefreshEnabled becomes true
            // in RunReport's finally, or, for a report with no parameters to enter, once it has
            // loaded.
            return !isBusy && IsRefreshEnabled;
        }

        /// <summary>
        /// True only for a non-null, non-empty collection. LoadReportAsync also uses it to decide
        /// whether Refresh may be used without entering parameters.
        /// </summary>
        private bool CanOpenParameters(ObservableCollection<ReportParameter> parameters)
        {
            var result = parameters != null && parameters.Count > 0;
            Trace.WriteLine(string.Format("CanOpenParameters = {0}", result));
            Trace.WriteLine(string.Format("ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));
            return result;
        }

        /// <summary>
        /// A non-null parameterValues list, such as the one a parent report passes when opening a
        /// nested report, forces an immediate run even when the list is empty.
        /// </summary>
        private async Task LoadReportAsync(List<ReportParameterValue> parameterValues)
        {
            Trace.WriteLine("LoadReport ENTER");

            BlockScreenModel.IsBusy = true;

            Trace.WriteLine("reportsService.Load call is started");
            Trace.WriteLine(string.Format("Before reportsService.Load: ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));
            // The load runs on a pool thread, but Wait blocks the calling UI context until it
            // finishes. A failure in Load surfaces here as an AggregateException.
            var reportTask = Task.Run<Report>(async () => await reportsService.Load(path));
            reportTask.Wait();
            var report = reportTask.Result;
            Trace.WriteLine("reportsService.Load call is finished");
            Trace.WriteLine(string.Format("After reportsService.Load: ManagedThreadId : {0}",
                Thread.CurrentThread.ManagedThreadId));

            BlockScreenModel.IsBusy = false;

            // A missing parameter list is treated as empty, so Parameters is never null once
            // loading passes this point.
            Parameters = MapParameters(report.Parameters ?? new List<BrasaRio.Services.Models.Reports.ReportParameter>(), parameterValues);

            // report.Description is dereferenced directly, so a report is expected to carry a
            // non-null description.
            descriptionTemplate = report.Description.TrimStart(' ');
            
            nestedReport = report.ChildReport;

            // Autorun reports and reports opened with supplied values run straight away. Otherwise
            // the user is asked to enter parameters first.
            if (report.Autorun || parameterValues != null)
            {
                Trace.WriteLine("RunReport call is started");
                await RunReport();
                Trace.WriteLine("RunReport call is finished");
            }
            else
            {
                await dialogsService.ExecuteInUIContextAsync(() =>
                {
                    Trace.WriteLine("ELSE BEFORE UPDATE PROPS");
                    InfoVisibility = true;
                    DialogMessage = CoreTerms.Report_Text_EnterParametrs;
                    // Refresh is allowed right away only when the report has no editable
                    // parameters; otherwise it waits until a run has finished.
                    IsRefreshEnabled = !CanOpenParameters(Parameters);
                    // Description is cleared because FormDescription only fills an empty
                    // Description. The tokens are then filled from the mapped parameter values.
                    Description = "";
                    var matches = reportParameterRegex.Matches(descriptionTemplate);
                    FormDescription(matches);
                    Trace.WriteLine(string.Format("ManagedThreadId : {0}",
                        Thread.CurrentThread.ManagedThreadId));
                    Trace.WriteLine("ELSE AFTER UPDATE PROPS");
                });
            }
            Trace.WriteLine("LoadReport LEAVE");
        }

        /// <summary>
        /// Keeps editable parameters only. If any values were supplied, each parameter takes the
        /// supplied value with its Id, or null when none matches, and defaults are ignored. A null
        /// or empty list falls back to each DefaultValue.
        /// </summary>
        private ObservableCollection<ReportParameter> MapParameters(List<BrasaRio.Services.Models.Reports.ReportParameter> reportParameters, List<ReportParameterValue> parameterValues)
        {
            var parameterValuesSet = parameterValues?.Any() == true;
            return new ObservableCollection<ReportParameter>(reportParameters
                .Where(p => p.IsEditable)
                .Select(p =>
                {
                    var value = parameterValuesSet
                        ? parameterValues?.FirstOrDefault(v => v.Id == p.Id)?.Value
                        : p.DefaultValue;
                    // Only non-null String values can hold the @{...} placeholders resolved by
                    // GetDynamicValue.
                    if (value != null && p.Type == BrasaRio.Services.Models.Tags.TagType.String)
                    {
                        value = GetDynamicValue(value.ToString());
                    }
                    return new ReportParameter()
                    {
                        Id = p.Id,
                        Name = p.Name,
                        IsEditable = p.IsEditable,
                        Placeholder = p.Placeholder,
                        Type = p.Type,
                        PossibleValues = p.PossibleValues,
                        Value = value
                    };
                }));
        }

        /// <summary>
        /// Only an exact whole-string placeholder is replaced; any other text comes back unchanged.
        /// With a document selected, "@{selectedfolder}" gives the root folder path and
        /// "@{selecteddocument}" gives the document path. With nothing selected they give the root
        /// folder path and an empty string.
        /// </summary>
        private string GetDynamicValue(string value)
        {
            var val = value;
            if (value == "@{selectedfolder}")
            {
                // A selected folder or other non-document object supplies its own path. Without a
                // selection, or with a document selected, the root folder of the tabs service is
                // used.
                val = selectedObject != null && selectedObject.Type != BrasaRio.Services.Models.ObjectType.Document
                    ? selectedObject?.Path.ToString()
                    : tabsService.RootFolder.Path.ToString();
            }
            // The combined placeholder resolves to the document path alone, or to empty when no
            // document is selected.
            if (value == "@{selecteddocument}" || value == "@{selectedfolder}@{selecteddocument}")
            {
                val = selectedObject?.Type == BrasaRio.Services.Models.ObjectType.Document
                    ? selectedObject?.Path.ToString()
                    : string.Empty;
            }
            if (value == "@{currentuser}" || value == "@{user}")
            {
                val = context.UserName;
            }
            if (value == "@{anyuser}")
            {
                val = "<Any User>";
            }

            return val;
        }

        /// <summary>
        /// Sets the busy flags, shows the loading message and disables Refresh before calling the
        /// service. The finally block restores all four even when the run throws.
        /// </summary>
        private async Task RunReport()
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            DialogMessage = CoreTerms.Common_Message_Loading;
            InfoVisibility = true;
            IsRefreshEnabled = false;

            try
            {
                // When the template has tokens, Description is cleared so FormDescription rebuilds
                // it from the current values. A template without tokens keeps the description it
                // already has.
                var parametersText = reportParameterRegex.Matches(descriptionTemplate);
                if (parametersText.Count > 0)
                {
                    Description = string.Empty;
                }

                // Snapshot of Id, Type and Value for the service call; a null Parameters
                // collection is sent as an empty list.
                var parameterValues = Parameters?.Select(p => new ReportParameterValue { Id = p.Id, Type = p.Type, Value = p.Value }).ToList();
                if (parameterValues == null)
                {
                    parameterValues = new List<ReportParameterValue>();
                }

                result = await reportsService.Run(reportName, parameterValues);

                // On an SQL error the grid is not rebuilt, so the previous Columns and Items stay
                // in place, and the details panel starts collapsed.
                SqlErrorDetailedMessage = result.SqlErrorMessage;
                if (string.IsNullOrEmpty(result.SqlErrorMessage))
                {
                    ViewErrorMessage = false;
                    FormColumnsAndRows();
                }
                else
                {
                    OpenErrorDetails = false;
                    ViewErrorMessage = true;
                }
                // The description is rebuilt on both branches, so it reflects the values just
                // used.
                FormDescription(parametersText);
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
                InfoVisibility = false;
                IsRefreshEnabled = true;
            }
        }

        /// <summary>
        /// Columns whose names start with "_hidden" are dropped. "_color" or "_fgcolor" sets the
        /// row foreground and "_bgcolor" the row background; if several match, the last one wins.
        /// Given columns [Name, _bgcolor, _hiddenId, Amount] and a row ["A", "#FFEEEE", 7, 10], the
        /// grid gets columns [Name, Amount] and a row whose BackgroundColor is "#FFEEEE" and whose
        /// Values are ["A", 10].
        /// </summary>
        private void FormColumnsAndRows()
        {
            if (result != null)
            {
                var rows = new List<ReportRow>();
                var resultColumns = new List<ReportGridColumn>();

                var hiddenColumnIds = new List<int>();

                int bgColorIndex = -1, fgColorIndex = -1;
                foreach (var resultColumn in result.Columns)
                {
                    // The hidden check comes first, so a column such as "_hidden_color" is dropped
                    // and never used for colour.
                    if (resultColumn.Name.StartsWith("_hidden"))
                    {
                        hiddenColumnIds.Add(result.Columns.IndexOf(resultColumn));
                    }
                    else
                    {
                        if (resultColumn.Name.StartsWith("_color") || resultColumn.Name.StartsWith("_fgcolor"))
                        {
                            fgColorIndex = result.Columns.IndexOf(resultColumn);
                        }
                        else if (resultColumn.Name.StartsWith("_bgcolor"))
                        {
                            bgColorIndex = result.Columns.IndexOf(resultColumn);
                        }
                        else
                        {
                            // The "_image" prefix is removed from the header and the column is
                            // shown as an image.
                            if (resultColumn.Name.StartsWith("_image"))
                            {
                                resultColumns.Add(new ReportGridColumn
                                {
                                    Name = resultColumn.Name.Replace("_image", string.Empty),
                                    Type = ReportGridColumnType.Image
                                });
                            }
                            else
                            {
                                // The cast maps the service column type onto the grid type by
                                // numeric value.
                                resultColumns.Add(new ReportGridColumn
                                {
                                    Name = resultColumn.Name,
                                    Type = (ReportGridColumnType)resultColumn.Type
                                });
                            }
                        }
                    }
                }

                // The link column is added after every data column, and each row gets LinkText as
                // its last value, so headers and values stay in the same order.
                if (nestedReport != null)
                {
                    resultColumns.Add(new ReportGridColumn
                    {
                        Name = nestedReport.Header,
                        Type = ReportGridColumnType.Link
                    });
                }

                foreach (var item in result.Items)
                {
                    var row = new ReportRow();

                    // A null colour cell gives a null colour, leaving the row's default.
                    if (fgColorIndex > -1)
                    {
                        row.ForegroundColor = item[fgColorIndex]?.ToString();
                    }

                    if (bgColorIndex > -1)
                    {
                        row.BackgroundColor = item[bgColorIndex]?.ToString();
                    }

                    // A cell is kept only if its index is not a hidden, foreground-colour or
                    // background-colour column, so Values lines up with Columns. Each cell is
                    // judged by its own position in the row.
                    row.Values = item.Where((i, index) => (!hiddenColumnIds.Any() || !hiddenColumnIds.Contains(index))
                                              && index != fgColorIndex
                                              && index != bgColorIndex).ToList();

                    if (nestedReport != null)
                    {
                        row.Values.Add(nestedReport.LinkText);
                    }

                    rows.Add(row);
                }

                // New collections replace the old ones, so the view gets one change notification
                // for each instead of one per row.
                Columns = new ObservableCollection<ReportGridColumn>(resultColumns);
                Items = new ObservableCollection<ReportRow>(rows);

            }
        }

        /// <summary>
        /// Acts only when Description is empty and a template exists. Each token is replaced by the
        /// value of the parameter whose Id equals the whole token text. DateTime values of Date
        /// parameters are written as yyyy-MM-dd, and an unknown token or a null value becomes an
        /// empty string.
        /// </summary>
        private void FormDescription(MatchCollection parametersText)
        {
            if (string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(descriptionTemplate))
            {
                var descriptionResult = descriptionTemplate;
                foreach (Match parameterText in parametersText)
                {
                    var parameter = Parameters?.FirstOrDefault(p => p.Id == parameterText.Value);
                    var value = string.Empty;
                    if (parameter?.Value != null)
                    {
                        if (parameter.Type == BrasaRio.Services.Models.Tags.TagType.Date && parameter.Value is DateTime)
                        {
                            var time = (DateTime)parameter.Value;
                            value = time.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            value = parameter.Value.ToString();
                        }
                    }

                    // Replace swaps every occurrence, so a token repeated in the template is
                    // filled everywhere on its first match.
                    descriptionResult = descriptionResult.Replace(parameterText.Value, value);
                }

                Description = descriptionResult;
            }
        }

        /// <summary>
        /// row is the command argument from the clicked link. A Column-sourced parameter takes the
        /// cell of the grid column whose name equals SourceId. A Parameter-sourced one takes the
        /// current value of this report's parameter, and anything unmatched stays null.
        /// </summary>
        private void OpenNestedReport(object row)
        {
            var reportParameterValues = nestedReport.Parameters.Select(p =>
            {
                object value = null;
                if (p.SourceType == ParameterType.Column)
                {
                    var column = columns.FirstOrDefault(c => c.Name == p.SourceId);
                    if (column != null)
                    {
                        if (row is ReportRow reportRow)
                        {
                            // Works because row Values are built in the same order as Columns.
                            value = reportRow.Values[columns.IndexOf(column)];
                        }
                    }
                }

                if (p.SourceType == ParameterType.Parameter)
                {
                    value = Parameters.FirstOrDefault(a => a.Id == p.SourceId)?.Value;
                }

                return new ReportParameterValue { Id = p.Id, Value = value };
            }).ToList();

            // The child report is taken from the same folder as this one. With a path of
            // "/BrasaRioConfig/Reports/Sales.dmReport.xml" and the name "Detail", the result is
            // "/BrasaRioConfig/Reports/Detail.dmReport.xml".
            var reportPath = path.Substring(0, path.LastIndexOf('/') + 1) + nestedReport.ReportName + ".dmReport.xml";
            // ParameterValues is non-null here, so the child dialog runs its report right after
            // loading instead of asking for parameters.
            dialogsService.Open(Models.Dialog.Report, new ReportDialogParameters
            {
                Report = new BrasaRio.Services.Models.Reports.ReportListItem
                {
                    Name = nestedReport.ReportName,
                    Path = new WebDavClient.Models.DavPath(reportPath),
                    DynamicParameter = dynamicParameter
                },
                SelectedObject = selectedObject,
                ParameterValues = reportParameterValues
            });
        }

        /// <summary>
        /// Runs synchronously on the calling thread and opens the written file. The finally block
        /// clears both busy flags even if the export or the open fails.
        /// </summary>
        private void ExportResultToExcel()
        {
            ExportSpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            try
            {
                var exportedFilePath = excelHelper.ExportToExcel(reportTitle, result);
                applicationService.OpenFile(exportedFilePath);
            }
            finally
            {
                ExportSpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
            }
        }
    }
}
