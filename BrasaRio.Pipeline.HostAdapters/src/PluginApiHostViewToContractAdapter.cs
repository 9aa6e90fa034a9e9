/*
 * Lets add-ins call the host's IPluginApi through the System.AddIn contract interface. Each
 * contract method converts its arguments from contract types to host-view types, calls the wrapped
 * view, and converts the result back. The private Create* helpers do the conversions. Each helper
 * maps null to null and copies fields into a new object of the other side's type. Lists of tags,
 * descriptors and search rows cross the boundary as strings built by SerializerHelper, not as
 * object lists. Progress reporting is handed out as a separate ProgressHostViewToContractAdapter
 * wrapped around the host's own progress object.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Pipeline.AddInContracts;
using BrasaRio.Pipeline.AddInContracts.Messages;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.Models.Search;
using BrasaRio.Pipeline.AddInContracts.Operation;
using BrasaRio.Pipeline.AddInContracts.PluginResults;
using Newtonsoft.Json;
using ItemDescriptor = BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor;
using NamedDescriptor = BrasaRio.Pipeline.AddInContracts.Models.NamedDescriptor;
using PluginResult = BrasaRio.Pipeline.AddInContracts.PluginResults.PluginResult;
using UserDetails = BrasaRio.Pipeline.AddInContracts.Models.UserDetails;
using IPluginApi = BrasaRio.Pipeline.HostViews.IPluginApi;
using IProgressHostView = BrasaRio.Pipeline.HostViews.IProgressHostView;
using ItemDescriptorHv = BrasaRio.Pipeline.HostViews.Models.ItemDescriptor;
using NamedDescriptorHv = BrasaRio.Pipeline.HostViews.Models.NamedDescriptor;
using SearchCriteriaHv = BrasaRio.Pipeline.HostViews.Models.SearchCriteria;
using FilePluginResult = BrasaRio.Pipeline.AddInContracts.PluginResults.FilePluginResult;
using FilesPluginResult = BrasaRio.Pipeline.AddInContracts.PluginResults.FilesPluginResult;
using FilePluginResultHv = BrasaRio.Pipeline.HostViews.PluginResults.FilePluginResult;
using FilesPluginResultHv = BrasaRio.Pipeline.HostViews.PluginResults.FilesPluginResult;
using PluginResultHv = BrasaRio.Pipeline.HostViews.PluginResults.PluginResult;
using SearchResult = BrasaRio.Pipeline.AddInContracts.PluginResults.SearchResult;
using SearchResultHv = BrasaRio.Pipeline.HostViews.PluginResults.SearchResult;
using StringPluginResult = BrasaRio.Pipeline.AddInContracts.PluginResults.StringPluginResult;
using StringPluginResultHv = BrasaRio.Pipeline.HostViews.PluginResults.StringPluginResult;
using CheckOutParameters = BrasaRio.Pipeline.AddInContracts.Operation.CheckOutParameters;
using CheckOutParametersHv = BrasaRio.Pipeline.HostViews.Operation.CheckOutParameters;
using OperationParametersHv = BrasaRio.Pipeline.HostViews.Operation.OperationParameters;
using AddParameters = BrasaRio.Pipeline.AddInContracts.Operation.AddParameters;
using AddParametersHv = BrasaRio.Pipeline.HostViews.Operation.AddParameters;
using TagSelectionType = BrasaRio.Pipeline.AddInContracts.TagSelectionType;
using TagSelectionTypeHv = BrasaRio.Pipeline.HostViews.TagSelectionType;

namespace BrasaRio.Pipeline.HostAdapters
{
    /// <summary>
    /// The HostAdapter attribute lets the System.AddIn pipeline discover this class as a host-side
    /// adapter. Deriving from ContractBase provides the IContract lifetime handling that contract
    /// implementations need in that pipeline.
    /// </summary>
    [HostAdapter]
    public class PluginApiHostViewToContractAdapter : ContractBase, BrasaRio.Pipeline.AddInContracts.IPluginApi
    {
        /// <summary>
        /// Host implementation that every member delegates to. The constructor stores it without a
        /// null check, so a null view only fails on the first call that uses it.
        /// </summary>
        private readonly IPluginApi view;

        public PluginApiHostViewToContractAdapter(IPluginApi view)
        {
            this.view = view;
        }

        public IList<string> AllUsers()
        {
            return view.AllUsers();
        }

        public IList<string> AllGroups()
        {
            return view.AllGroups();
        }

        /// <summary>
        /// Copies the host user's Email, Id, Login and RealName into a new contract object. A null
        /// from the host stays null rather than becoming an empty record.
        /// </summary>
        public UserDetails UserDetails(string login)
        {
            var details = view.UserDetails(login);
            return details != null
                ? new UserDetails { Email = details.Email, Id = details.Id, Login = details.Login, RealName = details.RealName }
                : null;
        }

        public string UserName()
        {
            return view.UserName();
        }

        public IList<string> AllReports()
        {
            return view.AllReports();
        }

        /// <summary>
        /// The parameter dictionary goes to the host unchanged. On the way back only Columns and
        /// Rows are carried over, and a null report from the host yields null.
        /// </summary>
        public ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters)
        {
            var report = view.RunReport(reportName, reportParamerters);
            return report != null
                ? new ReportResult { Columns = report.Columns, Rows = report.Rows }
                : null;

        }

        /// <summary>
        /// The host's tag list is turned into one string by SerializerHelper, so the add-in
        /// receives text rather than host objects.
        /// </summary>
        public string AllTags()
        {
            return SerializerHelper<BrasaRio.Pipeline.HostViews.Models.Tag>.SerializeList(view.AllTags());
        }

        public string ListDocumentTagDefinitionsForFolders(ItemDescriptor item)
        {
            return SerializerHelper<BrasaRio.Pipeline.HostViews.Models.Tag>.SerializeList(view.ListDocumentTagDefinitionsForFolders(CreateHostItemDescriptor(item)));
        }

        public Dictionary<string, object> GetTags(ItemDescriptor item)
        {
            return view.GetTags(CreateHostItemDescriptor(item));
        }

        public void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues)
        {
            view.SetTags(CreateHostItemDescriptor(item), tagValues);
        }

        /// <summary>
        /// Each contract descriptor is converted to a host descriptor, and the host returns a map
        /// keyed by host descriptors. ToDictionary rebuilds that map with new contract descriptors
        /// as keys and passes each tag dictionary through. A null items list makes Select throw
        /// ArgumentNullException. Because the keys are new objects, finding entries with the
        /// caller's own instances depends on how ItemDescriptor defines equality.
        /// </summary>
        public Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items)
        {
            return view.GetItemsTags(items.Select(CreateHostItemDescriptor).ToList())
                .ToDictionary(x => CreateContractItemDescriptor(x.Key), y => y.Value);
        }

        public void RemoveTags(ItemDescriptor item, List<string> tagNames)
        {
            view.RemoveTags(CreateHostItemDescriptor(item), tagNames);
        }

        public Dictionary<string, object> GetDetails(ItemDescriptor item)
        {
            return view.GetDetails(CreateHostItemDescriptor(item));
        }

        /// <summary>
        /// Serialized into a string in the same way as AllTags, here from host named descriptors.
        /// </summary>
        public string SelectedItems()
        {
            return SerializerHelper<BrasaRio.Pipeline.HostViews.Models.NamedDescriptor>.SerializeList(view.SelectedItems());
        }

        /// <summary>
        /// Copies the host's root folder into a contract NamedDescriptor, keeping IsFolder, Name
        /// and Path. Null stays null.
        /// </summary>
        public NamedDescriptor ActiveTabRootFolder()
        {
            var item = view.ActiveTabRootFolder();
            return CreateContractItemDescriptor(item);
        }

        public PluginResult BrowseItem(ItemDescriptor item, bool openNewTab)
        {
            var result = view.BrowseItem(CreateHostItemDescriptor(item), openNewTab);
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// Takes the reverse path to SelectedItems: the add-in passes a serialized list, which is
        /// deserialized into host item descriptors before the host sees it.
        /// </summary>
        public void SelectItems(string items)
        {
            view.SelectItems(SerializerHelper<ItemDescriptorHv>.DeserializeList(items));
        }

        /// <summary>
        /// The host parent goes through the same null-preserving conversion, so an item with no
        /// parent gives the add-in null.
        /// </summary>
        public ItemDescriptor GetParent(ItemDescriptor item)
        {
            var parent = view.GetParent(CreateHostItemDescriptor(item));
            return CreateContractItemDescriptor(parent);
        }

        public string GetChildren(ItemDescriptor item)
        {
            return SerializerHelper<BrasaRio.Pipeline.HostViews.Models.NamedDescriptor>.SerializeList(view.GetChildren(CreateHostItemDescriptor(item)));
        }

        public string LocalPath(ItemDescriptor item)
        {
            return view.LocalPath(CreateHostItemDescriptor(item));
        }

        public string SnippetMasterFolderPath()
        {
            return view.SnippetMasterFolderPath();
        }

        public string SnippetUserFolderPath()
        {
            return view.SnippetUserFolderPath();
        }

        public FilePluginResult DownloadToTempFolder(ItemDescriptor item)
        {
            var result = view.DownloadToTempFolder(CreateHostItemDescriptor(item));
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// The input string is deserialized as in SelectItems. The host's multi-file result comes
        /// back with FilesPaths and LogFilePath copied across.
        /// </summary>
        public FilesPluginResult DownloadToTempFolder(string items, string tempFolder)
        {
            var result = view.DownloadToTempFolder(SerializerHelper<ItemDescriptorHv>.DeserializeList(items), tempFolder);
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// A non-null CheckOutParameters matches the first type test in
        /// CreateHostOperationParameters, which returns a CheckOutParametersHv, so the cast
        /// succeeds. A null argument passes through as null.
        /// </summary>
        public PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters)
        {
            var result = view.CheckOut(CreateHostItemDescriptor(item), (CheckOutParametersHv)CreateHostOperationParameters(parameters));
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// The shared converter still checks the runtime type. If the caller passes a
        /// CheckOutParameters or AddParameters here, the host receives the matching derived host
        /// type with its extra fields.
        /// </summary>
        public PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters)
        {
            var result = view.CheckIn(CreateHostItemDescriptor(item), CreateHostOperationParameters(parameters));
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// AddParameters takes the second branch of the converter, which produces an
        /// AddParametersHv carrying MergeExisting. The descriptor the host returns is copied back,
        /// or null if the host returns null.
        /// </summary>
        public ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters)
        {
            var result = view.Add(path, CreateHostItemDescriptor(destination), tagValues, (AddParametersHv)CreateHostOperationParameters(parameters));
            return CreateContractItemDescriptor(result);
        }

        public ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters)
        {
            var result = view.MoveToTrash(CreateHostItemDescriptor(item), CreateHostOperationParameters(parameters));
            return CreateContractItemDescriptor(result);
        }

        public FilePluginResult ConvertToPDF(string sourcePath, string destinationPath)
        {
            var result = view.ConvertToPDF(sourcePath, destinationPath);
            return CreateContractPluginResult(result);
        }

        public string GetSetting(string key)
        {
            return view.GetSetting(key);

        }

        public void SetSetting(string key, string value)
        {
            view.SetSetting(key, value);
        }

        public string GetTempFolderPath()
        {
            return view.GetTempFolderPath();
        }

        public void ShowMessage(string title, string message)
        {
            view.ShowMessage(title, message);
        }

        /// <summary>
        /// Each of the three known contract values is mapped by name to the host enum. Any other
        /// value, such as an integer cast to NotificationType, throws ArgumentOutOfRangeException
        /// before the host shows anything.
        /// </summary>
        public void ShowNotification(NotificationType type, string title, string message)
        {
            BrasaRio.Pipeline.HostViews.Messages.NotificationType notificationType;

            switch (type)
            {
                case NotificationType.General:
                    notificationType = BrasaRio.Pipeline.HostViews.Messages.NotificationType.General;
                    break;

                case NotificationType.Error:
                    notificationType = BrasaRio.Pipeline.HostViews.Messages.NotificationType.Error;
                    break;

                case NotificationType.Warning:
                    notificationType = BrasaRio.Pipeline.HostViews.Messages.NotificationType.Warning;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            view.ShowNotification(notificationType, title, message);
        }

        /// <summary>
        /// parameters must be non-null because its properties are read directly. The four texts are
        /// copied into the host's own parameter type.
        /// </summary>
        public bool ShowConfirmation(ConfirmationParameters parameters)
        {
            var p = new BrasaRio.Pipeline.HostViews.Messages.ConfirmationParameters
            {
                Title = parameters.Title,
                Message = parameters.Message,
                ConfirmButtonText = parameters.ConfirmButtonText,
                CancelButtonText = parameters.CancelButtonText
            };
            return view.ShowConfirmation(p);
        }

        /// <summary>
        /// OptionsList is handed to the host as the same list reference, not a copy.
        /// </summary>
        public string ShowChooseMessage(OptionsParameters parameters)
        {
            var p = new BrasaRio.Pipeline.HostViews.Messages.OptionsParameters
            {
                Title = parameters.Title,
                Message = parameters.Message,
                OptionsList = parameters.OptionsList
            };
            return view.ShowChooseMessage(p);
        }

        public void Print(string fileName)
        {
            view.Print(fileName);
        }

        /// <summary>
        /// The selection type is translated by the static Convert below, which throws for any
        /// unmapped value.
        /// </summary>
        public List<string> SelectTags(List<string> selected, TagSelectionType selectionType)
        {
            return view.SelectTags(selected, Convert(selectionType));
        }

        public List<string> SelectFiles(bool multiselect)
        {
            return view.SelectFiles(multiselect);
        }

        public List<string> SelectFolders(bool multiselect)
        {
            return view.SelectFolders(multiselect);
        }

        /// <summary>
        /// Each call wraps the host's new progress object in its own adapter so the add-in gets a
        /// contract IProgress. A null from the host is wrapped as is and fails only when the
        /// adapter is used.
        /// </summary>
        public IProgress StartProgress()
        {
            return new ProgressHostViewToContractAdapter(view.StartProgress());
        }

        public NamedDescriptor GetActiveView()
        {
            var item = view.GetActiveView();
            return CreateContractItemDescriptor(item);
        }

        public string AllViews()
        {
            return SerializerHelper<BrasaRio.Pipeline.HostViews.Models.NamedDescriptor>.SerializeList(view.AllViews());
        }

        /// <summary>
        /// viewItem goes through the NamedDescriptor overload, so its Name reaches the host. scope
        /// goes through the ItemDescriptor overload. Either may be null and then reaches the host
        /// as null.
        /// </summary>
        public SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit)
        {
            var result = view.RunView(CreateHostItemDescriptor(viewItem), CreateHostItemDescriptor(scope), limit);
            return CreateContractPluginResult(result);
        }

        /// <summary>
        /// search must be non-null. Columns arrives as a string and is deserialized into host tags.
        /// Conditions uses a null-conditional, so a null list stays null and a non-null list has
        /// each entry converted. Type and ObjectType are plain numeric casts, so the contract and
        /// host enums must share underlying values: a contract value of 2 becomes host value 2
        /// whatever its name.
        /// </summary>
        public SearchResult RunSearch(SearchCriteria search)
        {
            var s = new SearchCriteriaHv
            {
                CanLoadMore = search.CanLoadMore,
                Columns = SerializerHelper<BrasaRio.Pipeline.HostViews.Models.Tag>.DeserializeList(search.Columns),
                Conditions = search.Conditions?.Select(SearchConditionsHelper.Convert).ToList(),
                ResultLimit = search.ResultLimit,
                Scope = CreateHostItemDescriptor(search.Scope),
                Type = (BrasaRio.Pipeline.HostViews.Models.Search.SearchType)search.Type,
                ObjectType = (BrasaRio.Pipeline.HostViews.Models.Search.SearchedObjectType)search.ObjectType
            };

            var result = view.RunSearch(s);
            return CreateContractPluginResult(result);
        }

        public string AllTemplates()
        {
            return SerializerHelper<NamedDescriptorHv>.SerializeList(view.AllTemplates());
        }

        /// <summary>
        /// Converted through the NamedDescriptor overload, so the template's Name is included.
        /// </summary>
        public Dictionary<string, object> TemplateTags(NamedDescriptor item)
        {
            return view.TemplateTags(CreateHostItemDescriptor(item));
        }

        public FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template)
        {
            var result = view.CreateFolderFromTemplate(CreateHostItemDescriptor(parent), folderName, CreateHostItemDescriptor(template));
            return CreateContractPluginResult(result);
        }

        public void ClosePluginExpander()
        {
            view.ClosePluginExpander();
        }

        /// <summary>
        /// Contract-to-host conversion used by most methods. It copies IsFolder and Path into a new
        /// host object. Null in gives null out, so optional arguments reach the host as null
        /// instead of throwing here. The compiler picks between this and the NamedDescriptor
        /// overload by the argument's static type.
        /// </summary>
        private ItemDescriptorHv CreateHostItemDescriptor(ItemDescriptor item)
        {
            return item != null
                ? new ItemDescriptorHv
                {
                    IsFolder = item.IsFolder,
                    Path = item.Path
                }
                : null;
        }

        /// <summary>
        /// Same as the overload above, with Name also copied.
        /// </summary>
        private NamedDescriptorHv CreateHostItemDescriptor(NamedDescriptor item)
        {
            return item != null
                ? new NamedDescriptorHv
                {
                    IsFolder = item.IsFolder,
                    Name = item.Name,
                    Path = item.Path
                }
                : null;
        }

        /// <summary>
        /// Host-to-contract counterpart of CreateHostItemDescriptor, with the same null-to-null
        /// rule.
        /// </summary>
        private ItemDescriptor CreateContractItemDescriptor(ItemDescriptorHv item)
        {
            return item != null
                ? new ItemDescriptor
                {
                    IsFolder = item.IsFolder,
                    Path = item.Path
                }
                : null;
        }

        /// <summary>
        /// Used wherever the host returns a named descriptor, so the add-in keeps the Name.
        /// </summary>
        private NamedDescriptor CreateContractItemDescriptor(NamedDescriptorHv item)
        {
            return item != null
                ? new NamedDescriptor
                {
                    IsFolder = item.IsFolder,
                    Name = item.Name,
                    Path = item.Path
                }
                : null;
        }

        /// <summary>
        /// One of a set of overloads chosen at compile time by the static type of the host result.
        /// Each public method therefore returns the contract result type matching what the host
        /// produced. This base form carries only ErrorMessage and Success.
        /// </summary>
        private PluginResult CreateContractPluginResult(PluginResultHv result)
        {
            return result != null
                ? new PluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success
                }
                : null;
        }

        private StringPluginResult CreateContractPluginResult(StringPluginResultHv result)
        {
            return result != null
                ? new StringPluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    Value = result.Value
                }
                : null;
        }

        private FilePluginResult CreateContractPluginResult(FilePluginResultHv result)
        {
            return result != null
                ? new FilePluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    FilePath = result.FilePath
                }
                : null;
        }

        /// <summary>
        /// FilesPaths is assigned by reference alongside the log file path.
        /// </summary>
        private FilesPluginResult CreateContractPluginResult(FilesPluginResultHv result)
        {
            return result != null
                ? new FilesPluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    FilesPaths = result.FilesPaths,
                    LogFilePath = result.LogFilePath
                }
                : null;
        }

        /// <summary>
        /// Only Columns and Items are set here, each re-serialized into a string, so search rows
        /// reach the add-in as text.
        /// </summary>
        private SearchResult CreateContractPluginResult(SearchResultHv result)
        {
            return result != null
                ? new SearchResult
                {
                    Columns = SerializerHelper<BrasaRio.Pipeline.HostViews.Models.Tag>.SerializeList(result.Columns),
                    Items = SerializerHelper<BrasaRio.Pipeline.HostViews.PluginResults.SearchItem>.SerializeList(result.Items)
                }
                : null;
        }

        /// <summary>
        /// The two subtype tests must come before the plain null check. The last branch accepts any
        /// non-null instance and would drop subtype fields such as AskOnOverwrite or MergeExisting.
        /// For example, CheckOutParameters with AskOnOverwrite true and RefreshView false becomes a
        /// CheckOutParametersHv with those same values. A null argument returns null.
        /// </summary>
        private OperationParametersHv CreateHostOperationParameters(OperationParameters parameters)
        {
            if (parameters is CheckOutParameters checkOutParameters)
            {
                return new CheckOutParametersHv
                {
                    AskOnOverwrite = checkOutParameters.AskOnOverwrite,
                    DisplayDialogs = checkOutParameters.DisplayDialogs,
                    OpenCheckedOutFile = checkOutParameters.OpenCheckedOutFile,
                    RefreshView = checkOutParameters.RefreshView
                };
            }

            if (parameters is AddParameters addParameters)
            {
                return new AddParametersHv
                {
                    MergeExisting = addParameters.MergeExisting,
                    DisplayDialogs = addParameters.DisplayDialogs,
                    RefreshView = addParameters.RefreshView
                };
            }

            if (parameters != null)
            {
                return new OperationParametersHv
                {
                    DisplayDialogs = parameters.DisplayDialogs,
                    RefreshView = parameters.RefreshView
                };
            }

            return null;

        }

        public void Error(Exception exception, string messageTemplate)
        {
            view.Error(exception, messageTemplate);
        }

        /// <summary>
        /// Maps each of the three tag selection values by name rather than by number. Any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        public static TagSelectionTypeHv Convert(TagSelectionType selectionType)
        {
            switch (selectionType)
            {
                case TagSelectionType.MergeTags:
                    return TagSelectionTypeHv.MergeTags;

                case TagSelectionType.FolderTags:
                    return TagSelectionTypeHv.FolderTags;

                case TagSelectionType.DocumentTags:
                    return TagSelectionTypeHv.DocumentTags;

                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionType), selectionType, null);
            }
        }
    }
}
