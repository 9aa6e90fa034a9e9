/*
 * Serves the report screens: it lists report definitions found under the reports root on the
 * WebDAV server as a menu tree, reads one locally stored definition into a Report model, and runs
 * a report on the server. List gets names through a PROPFIND, builds the tree with
 * FormReportsMenuTree and AddReportsChildItems, then drops hidden entries and sorts. Load and Run
 * both read the local definition through ReportElement; Load turns its parameters and drill-in
 * elements into models, and Run turns the returned rows into typed values and may pivot them into
 * a crosstab. The public methods rethrow ServiceException unchanged and pass any other exception
 * to HandleException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Users;
using Serilog;

namespace BrasaRio.Services.Concrete
{
    public class ReportsService : BaseService, IReportsService
    {
        /// <summary>
        /// Format for trace and error scopes; for example, List produces "ReportsService.List".
        /// </summary>
        private const string ScopePrefix = "ReportsService.{0}";
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly DateConverter dateConverter;
        /// <summary>
        /// Kept here as well as in the base class because ParseParameters reads IsAdmin from it to
        /// decide whether "admin"-only parameters can be edited.
        /// </summary>
        private readonly IContext context;
        private readonly TagHelper tagHelper;
        private readonly TagValueConverter tagValueConverter;

        public ReportsService(IContext context, ILogger logger, WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, XmlDocumentHelper xmlDocumentHelper, DateConverter dateConverter, TagHelper tagHelper, TagValueConverter tagValueConverter)
            : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.dateConverter = dateConverter;
            this.tagHelper = tagHelper;
            this.tagValueConverter = tagValueConverter;
            this.context = context;
        }

        /// <summary>
        /// Returns the top-level menu entries, each folder carrying its sorted children, or null if
        /// HandleException returns after a non-service failure.
        /// </summary>
        public async Task<List<ReportListItem>> List()
        {
            string scope = string.Format(ScopePrefix, nameof(List));
            try
            {
                // The stopwatch exists only when tracing is on, and the end of the call is traced
                // only when it succeeds.
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // Infinite depth returns every nested folder and document in a single request;
                // only the display name property is asked for.
                PropertyFindResult findResult = await webDavHelper.Client.PropertyFind(
                    ObjectDescriptors.Reports.Path,
                    Depth.Infinity,
                    new List<PropertyToFind> { PropertiesToFind.DisplayName });

                if (!findResult.Success)
                {
                    ThrowPropertiesFindException(findResult.ErrorCode, "/BrasaRioConfig/Reports/");
                }

                List<ReportListItem> reportsList = new List<ReportListItem>();
                // Finds the first placeholder of the form @{word} in a name, for example
                // "Sales@{region}" gives "@{region}"; names without one give an empty string.
                Regex parametersRegex = new Regex("@{\\w+}");

                foreach (var found in findResult.FoundObjects)
                {
                    // The PROPFIND result includes the reports root itself, which is not a menu
                    // item.
                    if (found.Path != ObjectDescriptors.Reports.Path)
                    {
                        // The DAV display name is used when present; otherwise the document name
                        // taken from the path is used.
                        string reportName = found.FoundProperties?.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString()
                                            ?? fileSystemHelper.DocumentName(found.Path.ToString());
                        // For example "Sales.dmReport.xml" becomes "Sales." after Replace and
                        // "Sales" after TrimEnd; folder names without the suffix are left as they
                        // are.
                        string cleanName = reportName.Replace("dmReport.xml", string.Empty).TrimEnd('.');
                        string parameter = parametersRegex.Match(cleanName).Value;

                        reportsList.Add(new ReportListItem
                        {
                            Path = found.Path,
                            Name = cleanName,
                            DynamicParameter = parameter
                        });
                    }
                }

                List<ReportListItem> menuReports = FormReportsMenuTree(reportsList);
                // Only top-level entries whose names start with an underscore are removed here;
                // children with such names stay in their folders.
                menuReports.RemoveAll(r => r.Name.StartsWith("_"));
                // Ordinal comparison sorts by character code, so uppercase names come before
                // lowercase ones.
                menuReports.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return menuReports;
            }
            catch (ServiceException)
            {
                // Service errors already carry their message and kind, so they are passed on
                // untouched.
                throw;
            }
            catch (Exception ex)
            {
                // Every other exception goes to the shared handler; null is returned only if that
                // handler does not throw.
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the editable form of a report from the local definition: description, autorun
        /// flag, parameters with defaults and pick lists, and the optional drill-in report.
        /// </summary>
        public async Task<Report> Load(string path)
        {
            string scope = string.Format(ScopePrefix, nameof(Load));
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Load report {path}");
                }

                Report report = new Report();
                XElement reportElement = await ReportElement(path);
                report.Description = reportElement.Elements().FirstOrDefault(e => e.Name.LocalName == "description")?.Value ?? string.Empty;
                // Autorun is true only when the sql element has an autorun attribute whose value
                // is in the yes-value set; a missing or empty attribute gives false.
                string autorun = reportElement.Elements().First(e => e.Name.LocalName == "sql")?.Attribute("autorun")?.Value;
                report.Autorun = !string.IsNullOrEmpty(autorun) && Attributes.YesValues.Contains(autorun);

                // Parameters stay null when the definition has no parameters element, and the full
                // tag list is fetched only when one exists.
                IEnumerable<XElement> parametersElements = reportElement.Elements().FirstOrDefault(e => e.Name.LocalName == "parameters")?.Elements();
                if (parametersElements != null)
                {
                    List<Tag> allTags = await tagHelper.AllTags();
                    report.Parameters = await ParseParameters(parametersElements, allTags);
                }

                XElement childReportElement = reportElement.Elements().FirstOrDefault(e => e.Name.LocalName == "drillin");
                if (childReportElement != null)
                {
                    report.ChildReport = ParseChildReport(childReportElement);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return report;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the local definition first, so a missing or malformed local file fails before the
        /// server is asked to run the report.
        /// </summary>
        public async Task<ReportResult> Run(string reportName, List<ReportParameterValue> parameters)
        {
            string scope = string.Format(ScopePrefix, nameof(Run));
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Run report {reportName}");
                }

                var reportElement = await ReportElement($"/BrasaRioConfig/Reports/{reportName}.dmReport.xml");
                // Parameter values are sent as strings keyed by Id; two values with the same Id
                // make ToDictionary throw, which ends in the generic exception handler.
                var parametersList = parameters.ToDictionary(p => p.Id, p => FormatParameterValue(p));
                RunReportResult result = await webDavHelper.Client.RunReport(new DavPath(reportName), parametersList);
                ReportResult reportResult;
                if (!result.Success)
                {
                    // An SQL error becomes a normal result that carries the server message for
                    // display; any other failure code is raised as a ServiceException.
                    if (result.ErrorCode == WebDavClient.Models.ErrorCodes.RunReportErrorCode.SqlError)
                    {
                        reportResult = new ReportResult { SqlErrorMessage = result.Message };
                    }
                    else
                    {
                        throw new ServiceException($"Error while run report {reportName}", ServiceExceptionKind.Error);
                    }
                }
                else
                {
                    // The crosstab pivot is applied only to successful results and only when the
                    // definition contains a crosstab element.
                    XElement crosstabElement = reportElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "crosstab");
                    ReportResult rr = MapReportResult(result);
                    reportResult = crosstabElement != null ? FormCrosstabResult(rr, crosstabElement) : rr;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return reportResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Starts the tree from the items directly under the reports root. Documents are kept as
        /// leaves, and a folder is kept only if the recursive fill gave it at least one child, so
        /// folders that contain nothing runnable at any depth disappear. Top-level order is left to
        /// the caller.
        /// </summary>
        private List<ReportListItem> FormReportsMenuTree(List<ReportListItem> reportsList)
        {
            List<ReportListItem> result = new List<ReportListItem>();

            var rootReports = reportsList.Where(r => r.Parent.Path == ObjectDescriptors.Reports.Path).ToList();
            foreach (var report in rootReports)
            {
                if (report.Type == ObjectType.Document)
                {
                    result.Add(report);
                }
                else
                {
                    // Fills the folder's Children from the flat list before deciding whether to
                    // keep it.
                    AddReportsChildItems(reportsList, report, report.Path.ToString());

                    if (report.Children != null && report.Children.Any())
                    {
                        result.Add(report);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Puts the sorted, non-empty children of treeItem into its Children, recursing into
        /// subfolders. When treeItem has a dynamic parameter, each child's own value is overwritten
        /// with it before that child is processed, so a folder's placeholder is passed down to all
        /// its descendants. Children is left unset when nothing is kept.
        /// </summary>
        private void AddReportsChildItems(List<ReportListItem> reportsList, ReportListItem treeItem, string parentPath)
        {
            // Matches on the string form of the parent path, so the flat list is scanned once for
            // each folder visited.
            List<ReportListItem> items = reportsList.Where(r => r.Parent.Path.ToString() == parentPath).ToList();
            List<ReportListItem> resultItems = new List<ReportListItem>();

            foreach (ReportListItem item in items)
            {
                if (!string.IsNullOrEmpty(treeItem.DynamicParameter))
                    item.DynamicParameter = treeItem.DynamicParameter;

                if (item.Type == ObjectType.Document)
                {
                    resultItems.Add(item);
                }
                else
                {
                    AddReportsChildItems(reportsList, item, item.Path.ToString());

                    if (item.Children != null && item.Children.Any())
                    {
                        resultItems.Add(item);
                    }
                }
            }

            if (resultItems.Any())
            {
                resultItems.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));
                treeItem.Children = new List<ReportListItem>(resultItems);
            }
        }

        /// <summary>
        /// Maps the DAV path to its local copy and returns the root element, which must be named
        /// dmReport; the namespace is not checked. A missing file or a wrong or absent root raises
        /// a ServiceException.
        /// </summary>
        private async Task<XElement> ReportElement(string path)
        {
            string fullFilePath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(path) });
            if (!fileSystemHelper.CheckFile(fullFilePath).Exists)
            {
                throw new ServiceException($"File {path} is not locally found", ServiceExceptionKind.Error);
            }

            XDocument reportDocument = await xmlDocumentHelper.GetLocalXmlContent(fullFilePath);
            XElement reportElement = reportDocument?.Root;
            if (reportElement == null || reportElement.Name.LocalName != "dmReport")
            {
                throw new ServiceException($"Report definition is not correct in document {path}", ServiceExceptionKind.Error);
            }

            return reportElement;
        }

        /// <summary>
        /// Turns each parameter element into a ReportParameter. The "type" attribute is looked up
        /// as a tag internal name: a matching tag supplies the type, pick-list values and a typed
        /// default, while no match gives a String parameter with the raw default. The two special
        /// user-related types fill pick lists that are built on first use and reused for later
        /// parameters in the same call, so the server is asked for users at most once.
        /// </summary>
        private async Task<List<ReportParameter>> ParseParameters(IEnumerable<XElement> parametersElements, List<Tag> allTags)
        {
            var reportParameters = new List<ReportParameter>();
            List<PickListValue> possibleTags = null;
            List<string> users = null;

            foreach (var element in parametersElements)
            {
                string editable = element.Attribute("editable")?.Value;
                string typeValue = element.Attribute("type")?.Value;
                Tag tag = allTags.FirstOrDefault(t => t.Descriptor.InternalName == typeValue);
                string defaultValue = element.Attribute("default")?.Value;
                // IsEditable is true when the attribute is missing, empty or "yes", and for
                // "admin" only when the current context is an administrator; any other value makes
                // the parameter read-only.
                var parameter = new ReportParameter
                {
                    Id = element.Attribute("id")?.Value,
                    Name = element.Attribute("prompt")?.Value,
                    Placeholder = element.Attribute("placeholder")?.Value,
                    IsEditable = string.IsNullOrEmpty(editable) || editable == "yes" || (editable == "admin" && context.IsAdmin),
                    Type = tag?.TypeDefinition.Type ?? TagType.String,
                    PossibleValues = tag?.TypeDefinition.Values,
                    DefaultValue = tag != null
                        ? (tag.TypeDefinition.Type == TagType.Date ? (object)ParseDefaultDate(defaultValue) : tagValueConverter.GetValue(tag.TypeDefinition.Type, defaultValue, null))
                        : defaultValue
                };

                // The special types are only looked at when no tag has that internal name, so a
                // real tag with the same name takes priority.
                if (tag == null)
                {
                    if (typeValue == "DAV:/anyusertag")
                    {
                        if (possibleTags == null)
                        {
                            possibleTags = LoadPossibleTags(allTags);
                        }

                        SetAnyUserTagValues(parameter, possibleTags);
                    }
                    else if (typeValue == "DAV:/anyusername" || typeValue == "DAV:/username")
                    {
                        if (users == null)
                        {
                            users = await LoadPossibleUsers();
                        }

                        parameter.PossibleValues = users.Select(userName => new PickListValue
                        {
                            Title = userName,
                            Value = userName
                        }).ToList();
                    }
                }

                reportParameters.Add(parameter);
            }

            return reportParameters;
        }

        /// <summary>
        /// Returns an "&lt;Any&gt;" entry followed by the tags in the DMUSER: namespace, sorted by
        /// display name, with the internal name as each entry's value.
        /// </summary>
        private List<PickListValue> LoadPossibleTags(List<Tag> allTags)
        {
            var possibleTags = new List<PickListValue> { new PickListValue { Title = "<Any>", Value = "<Any>" } };
            possibleTags.AddRange(allTags.Where(t => t.Descriptor.Namespace == "DMUSER:")
                .Select(t => new PickListValue { Title = t.Descriptor.DisplayName, Value = t.Descriptor.InternalName })
                .OrderBy(t => t.Title));
            return possibleTags;
        }

        /// <summary>
        /// The default in the definition is written as a tag's display title; when a pick-list
        /// title matches it exactly, the default is replaced by that entry's value. For example, a
        /// default equal to a tag's title becomes that tag's internal name, while an unmatched
        /// default is left as it is.
        /// </summary>
        private void SetAnyUserTagValues(ReportParameter parameter, List<PickListValue> anyTags)
        {
            parameter.PossibleValues = anyTags;
            var defaultTag = anyTags.FirstOrDefault(t => t.Title != null && parameter.DefaultValue != null && string.Equals((string)t.Title, (string)parameter.DefaultValue));
            if (defaultTag != null)
            {
                parameter.DefaultValue = defaultTag.Value;
            }
        }

        /// <summary>
        /// Returns "&lt;Any User&gt;" followed by every login returned by the server, in the order
        /// the server gives them.
        /// </summary>
        private async Task<List<string>> LoadPossibleUsers()
        {
            var users = new List<string> { "<Any User>" };
            UsersAndGroupsResult findResult = await webDavHelper.Client.UsersAndGroups();
            users.AddRange(findResult.Users.Select(u => u.Login));

            return users;
        }

        /// <summary>
        /// Works out a date default, falling back to today when the value is empty, is neither a
        /// static date nor a date expression, or has no recognised starting point. A static date is
        /// tried first. Otherwise the expression's starting point is resolved, and each calculation
        /// part found in it adds its number as days or months in the order the parts appear.
        /// </summary>
        private DateTime ParseDefaultDate(string defaultValue)
        {
            DateTime result = DateTime.Now.Date;
            if (!string.IsNullOrEmpty(defaultValue))
            {
                DateTime? staticDate = dateConverter.ToDatTimeReportParameter(defaultValue);
                if (staticDate != null)
                {
                    result = staticDate.Value;
                }
                else if (DefaultDates.DateExpressionRegex.IsMatch(defaultValue))
                {
                    Match initialDateMatch = DefaultDates.InitialDateRegex.Match(defaultValue);
                    if (initialDateMatch.Success)
                    {
                        DateTime dateResult = ParseInitialDate(initialDateMatch.Value);
                        MatchCollection matches = DefaultDates.CalculationDateRegex.Matches(defaultValue);
                        foreach (Match match in matches)
                        {
                            int num = int.Parse(DefaultDates.NumberRegex.Match(match.Value).Value);
                            // A part containing "day" is treated as days before "month" is
                            // checked, and a part containing neither is skipped.
                            if (match.Value.Contains("day"))
                            {
                                dateResult = dateResult.AddDays(num);
                            }
                            else if (match.Value.Contains("month"))
                            {
                                dateResult = dateResult.AddMonths(num);
                            }
                        }

                        result = dateResult;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a starting-point keyword to a date with no time part; any other keyword raises
        /// a ServiceException.
        /// </summary>
        private DateTime ParseInitialDate(string dateString)
        {
            switch (dateString)
            {
                case "today":
                    return DateTime.Now.Date;
                case "beginingOfWeek":
                    // Weeks start on Monday: (DayOfWeek + 6) % 7 gives 0 for Monday and 6 for
                    // Sunday, so on a Wednesday (3) it steps back (3 + 6) % 7 = 2 days.
                    return DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                case "beginingOfMonth":
                    return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                case "beginingOfYear":
                    return new DateTime(DateTime.Now.Year, 1, 1);
                default:
                    throw new ServiceException("Cannot parse default date", ServiceExceptionKind.Error);
            }
        }

        /// <summary>
        /// Reads the drill-in target, heading and button text from attributes. Parameters stays
        /// null when there is no parameters element or it is empty.
        /// </summary>
        private NestedReport ParseChildReport(XElement childReportElement)
        {
            NestedReport nestedReport = new NestedReport
            {
                ReportName = childReportElement.Attribute("report")?.Value,
                Header = childReportElement.Attribute("heading")?.Value,
                LinkText = childReportElement.Attribute("button")?.Value
            };

            List<XElement> childReportParameters = childReportElement.Elements().FirstOrDefault(e => e.Name.LocalName == "parameters")?.Elements().ToList();
            if (childReportParameters != null && childReportParameters.Any())
            {
                nestedReport.Parameters = new List<NestedReportParameter>();
                foreach (var parameter in childReportParameters)
                {
                    var nestedReportParameter = new NestedReportParameter
                    {
                        Id = parameter.Attribute("id")?.Value,
                    };

                    string sourceType = parameter.Attribute("source")?.Value;
                    // A source other than "parameter" or "column" leaves SourceType at its default
                    // and SourceId null.
                    if (sourceType == "parameter")
                    {
                        nestedReportParameter.SourceType = Models.Reports.ParameterType.Parameter;
                        nestedReportParameter.SourceId = parameter.Attribute("source_parameter_id")?.Value;
                    }

                    if (sourceType == "column")
                    {
                        nestedReportParameter.SourceType = Models.Reports.ParameterType.Column;
                        nestedReportParameter.SourceId = parameter.Attribute("source_column")?.Value;
                    }

                    nestedReport.Parameters.Add(nestedReportParameter);
                }
            }

            return nestedReport;
        }

        /// <summary>
        /// Converts the raw string rows into typed values, taking each cell by its column's
        /// position in the row.
        /// </summary>
        private ReportResult MapReportResult(RunReportResult runReportResult)
        {
            ReportResult reportResult = new ReportResult
            {
                Columns = runReportResult.Columns.Select(c => new Models.Reports.ReportColumn { Name = c.Name, Type = (ReportColumnType)c.Type })
                    .ToList(),
                Items = new List<List<object>>()
            };

            foreach (var itemString in runReportResult.FoundItems)
            {
                List<object> reportItems = new List<object>();
                foreach (var column in reportResult.Columns)
                {
                    int index = reportResult.Columns.IndexOf(column);
                    string value = itemString[index];
                    object itemValue = GetColumnValue(column.Type, value);
                    reportItems.Add(itemValue);
                }

                reportResult.Items.Add(reportItems);
            }

            return reportResult;
        }

        /// <summary>
        /// Empty or null text gives null for every column type. Dates go through the date
        /// converter, booleans accept only "t" and "f" (any other text gives null), and unknown
        /// types keep the string.
        /// </summary>
        private object GetColumnValue(ReportColumnType columnType, string stringValue)
        {
            object result = null;
            if (!string.IsNullOrEmpty(stringValue))
            {
                switch (columnType)
                {
                    case ReportColumnType.Date:
                        result = dateConverter.ToDateTime(stringValue, null);
                        break;
                    case ReportColumnType.Boolean:
                        result = stringValue == "t" ? true : stringValue == "f" ? false : (bool?)null;
                        break;
                    case ReportColumnType.Integer:
                        // Integer or float text that fails to parse gives null rather than an
                        // error. Float parsing uses the invariant culture.
                        if (int.TryParse(stringValue, out var intValue)) result = intValue;
                        break;
                    case ReportColumnType.Float:
                        if (float.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var floatValue)) result = floatValue;
                        break;
                    default:
                        result = stringValue;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Pivots the rows around the "key" and "value" columns named in the crosstab element. Each
        /// distinct key becomes a new column, and rows that agree on all other columns are merged
        /// into one output row. For example, columns Region, Month, Sales with key Month and value
        /// Sales, and rows (North, Jan, 10), (North, Feb, 12), (South, Jan, 7), give columns
        /// Region, Jan, Feb and rows (North, 10, 12) and (South, 7, "").
        /// </summary>
        private ReportResult FormCrosstabResult(ReportResult reportResult, XElement crosstabElement)
        {
            ReportResult newResult = new ReportResult();

            string crosstabKey = crosstabElement.Attribute("key")?.Value;
            string crosstabValue = crosstabElement.Attribute("value")?.Value;

            List<Models.Reports.ReportColumn> columns = reportResult.Columns.Where(c => c.Name != crosstabKey && c.Name != crosstabValue).ToList();
            var crosstabKeyColumn = reportResult.Columns.FirstOrDefault(c => c.Name == crosstabKey);
            var crosstabValueColumn = reportResult.Columns.FirstOrDefault(c => c.Name == crosstabValue);

            int keyIndex = crosstabKeyColumn != null ? reportResult.Columns.IndexOf(crosstabKeyColumn) : -1;
            int valueIndex = crosstabValueColumn != null ? reportResult.Columns.IndexOf(crosstabValueColumn) : -1;

            // Both named columns must exist in the result, or no pivot is possible.
            if (keyIndex == -1 || valueIndex == -1)
            {
                throw new ServiceException("Cannot form crosstab result", ServiceExceptionKind.Error);
            }

            // New columns follow the order in which keys first appear and take the value column's
            // type.
            var newColumns = reportResult.Items.Select(i => i.ElementAt(keyIndex)).Distinct().Select(k => new Models.Reports.ReportColumn
            {
                Name = k.ToString(),
                Type = crosstabValueColumn.Type
            }).ToList();

            columns.AddRange(newColumns);

            List<List<object>> items = new List<List<object>>();

            foreach (var foundItem in reportResult.Items)
            {
                // Gives the row's remaining cells in their original order, which matches the order
                // of the kept columns.
                List<object> row = foundItem.Where((i, k) => k != keyIndex && k != valueIndex).ToList();
                // Looks for an output row whose leading cells equal this row's non-pivot cells;
                // boxed values are compared with Equals, so equal numbers match.
                var resultRow = items.FirstOrDefault(i => i.GetRange(0, row.Count).SequenceEqual(row));
                if (resultRow == null)
                {
                    resultRow = new List<object>(row);
                    items.Add(resultRow);
                    // Key columns that get no value keep an empty string.
                    resultRow.AddRange(newColumns.Select(c => string.Empty));
                }

                string column = foundItem.ElementAt(keyIndex).ToString();
                // Because the kept columns come first and the key columns follow in the same order
                // as the padding, this index also points at the right cell in resultRow; a later
                // row with the same key overwrites an earlier value.
                int columnIndex = columns.IndexOf(columns.FirstOrDefault(c => c.Name == column));
                var value = foundItem.ElementAt(valueIndex);
                resultRow[columnIndex] = value;
            }

            newResult.Columns = columns;
            newResult.Items = items;

            return newResult;
        }

        /// <summary>
        /// Dates are formatted by the converter only when the parameter is typed Date and its value
        /// really is a DateTime; everything else uses ToString, and null becomes an empty string.
        /// </summary>
        private string FormatParameterValue(ReportParameterValue p)
        {
            string displayValue;
            if (p.Type == TagType.Date && p.Value is DateTime dateValue)
            {
                displayValue = dateConverter.ConvertToStringAsReportParameter(dateValue);
            }
            else
            {
                displayValue = p.Value?.ToString() ?? string.Empty;
            }

            return displayValue;
        }
    }
}
