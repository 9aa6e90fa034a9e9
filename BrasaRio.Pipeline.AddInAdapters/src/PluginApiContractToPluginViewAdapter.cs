/*
 * Adapts the contract-side plugin API into the view-side IPluginApi, so add-ins work only with
 * view types while each call is forwarded to the wrapped contract. Most methods convert view
 * arguments into contract models (descriptors, operation parameters, search criteria, enums), call
 * the contract, and convert the result back; the private helpers at the end do these conversions
 * and map null to null. Lists of tags, descriptors and search items cross via SerializerHelper's
 * SerializeList/DeserializeList instead of field-by-field copies. A ContractHandle is created at
 * construction and held for the adapter's lifetime.
 */
using System;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.Models.Search;
using BrasaRio.Pipeline.AddInContracts.Operation;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Messages;
using BrasaRio.Pipeline.AddInViews.Models.Search;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using Models = BrasaRio.Pipeline.AddInViews.Models;
using Operation = BrasaRio.Pipeline.AddInViews.Operation;
using PluginResult = BrasaRio.Pipeline.AddInViews.PluginResults.PluginResult;
using ReportResult = BrasaRio.Pipeline.AddInViews.PluginResults.ReportResult;
using SearchCriteria = BrasaRio.Pipeline.AddInContracts.Models.SearchCriteria;
using SearchResult = BrasaRio.Pipeline.AddInViews.PluginResults.SearchResult;
using Tag = BrasaRio.Pipeline.AddInViews.Models.Tag;
using TagSelectionType = BrasaRio.Pipeline.AddInViews.TagSelectionType;

namespace BrasaRio.Pipeline.AddInAdapters
{
    /// <summary>
    /// The AddInAdapter attribute lets the System.AddIn pipeline discover this type as the adapter
    /// that turns the contract into the view.
    /// </summary>
    [AddInAdapter]
    public class PluginApiContractToPluginViewAdapter : IPluginApi
    {
        /// <summary>
        /// Every public method forwards through this contract; nothing else here holds state
        /// between calls.
        /// </summary>
        private readonly BrasaRio.Pipeline.AddInContracts.IPluginApi contract;
        /// <summary>
        /// Holding the ContractHandle takes a lifetime token on the contract, keeping the remote
        /// side alive while this adapter is reachable; it is not read anywhere else.
        /// </summary>
        private ContractHandle handle;

        public PluginApiContractToPluginViewAdapter(BrasaRio.Pipeline.AddInContracts.IPluginApi contract)
        {
            this.contract = contract;
            // The handle is created right after the contract is stored, so the adapter never
            // exists with an unmanaged contract.
            handle = new ContractHandle(contract);
        }

        public IList<string> AllUsers()
        {
            return contract.AllUsers();
        }

        public IList<string> AllGroups()
        {
            return contract.AllGroups();
        }

        public Models.UserDetails UserDetails(string login)
        {
            // A null contract result stays null; otherwise the four user fields are copied into a
            // new view object.
            var result = contract.UserDetails(login);
            if (result != null) return new Models.UserDetails { Email = result.Email, Id = result.Id, Login = result.Login, RealName = result.RealName };
            return null;
        }

        public string UserName()
        {
            return contract.UserName();
        }

        public IList<string> AllReports()
        {
            return contract.AllReports();
        }
        
        public ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters)
        {
            // Columns and Rows are assigned straight from the contract result with no conversion,
            // and a null result is returned as null.
            var result = contract.RunReport(reportName, reportParamerters);
            if (result != null) return new ReportResult { Columns = result.Columns, Rows = result.Rows };
            return null;
        }
        
        public List<Tag> AllTags()
        {
            // The contract returns tags in serialized form, so they are deserialized into view Tag
            // objects rather than mapped field by field.
            return SerializerHelper<Tag>.DeserializeList(contract.AllTags());
        }

        public List<Tag> ListDocumentTagDefinitionsForFolders(Models.ItemDescriptor item)
        {
            // The view descriptor is converted before the call and the returned tag definitions
            // are deserialized, as in AllTags.
            return SerializerHelper<Tag>.DeserializeList(contract.ListDocumentTagDefinitionsForFolders(CreateContractItemDescriptor(item)));
        }

        public Dictionary<string, object> GetTags(Models.ItemDescriptor item)
        {
            // The tag dictionary is returned as the contract gave it; keys and values are not
            // converted.
            return contract.GetTags(CreateContractItemDescriptor(item));
        }

        public void SetTags(Models.ItemDescriptor item, Dictionary<string, object> tagValues)
        {
            contract.SetTags(CreateContractItemDescriptor(item), tagValues);
        }

        public Dictionary<Models.ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<Models.ItemDescriptor> items)
        {
            // Each view descriptor is converted before the call, and each returned key is rebuilt
            // as a new view descriptor. The caller's own instances therefore find entries only if
            // Models.ItemDescriptor compares by value. ToDictionary throws if two keys convert to
            // equal descriptors or if a key comes back null, and a null items list throws in
            // Select.
            return contract.GetItemsTags(items.Select(CreateContractItemDescriptor).ToList()).ToDictionary(x => CreateAddInItemDescriptor(x.Key), y => y.Value);
        }

        public void RemoveTags(Models.ItemDescriptor item, List<string> tagNames)
        {
            contract.RemoveTags(CreateContractItemDescriptor(item), tagNames);
        }

        public Dictionary<string, object> GetDetails(Models.ItemDescriptor item)
        {
            return contract.GetDetails(CreateContractItemDescriptor(item));
        }

        public IList<Models.NamedDescriptor> SelectedItems()
        {
            // Selected items arrive serialized and are deserialized into view NamedDescriptor
            // objects.
            return SerializerHelper<Models.NamedDescriptor>.DeserializeList(contract.SelectedItems());
        }

        public Models.NamedDescriptor ActiveTabRootFolder()
        {
            // The conversion overload is picked by the contract result's static type; a null root
            // comes back as null.
            var result = contract.ActiveTabRootFolder();
            return CreateAddInItemDescriptor(result);
        }

        public PluginResult BrowseItem(Models.ItemDescriptor item, bool openNewTab)
        {
            // The contract's PluginResult is rebuilt as a view PluginResult carrying only Success
            // and ErrorMessage.
            var result = contract.BrowseItem(CreateContractItemDescriptor(item), openNewTab);
            return CreateAddInPluginResult(result);
        }

        public void SelectItems(IList<Models.ItemDescriptor> items)
        {
            // The whole list is serialized for the call instead of converting each descriptor with
            // CreateContractItemDescriptor.
            contract.SelectItems(SerializerHelper<Models.ItemDescriptor>.SerializeList(items));
        }

        public Models.ItemDescriptor GetParent(Models.ItemDescriptor item)
        {
            // A null parent from the contract, or a null item passed in, flows through the
            // converters as null.
            var result = contract.GetParent(CreateContractItemDescriptor(item));
            return CreateAddInItemDescriptor(result);
        }

        public IList<Models.NamedDescriptor> GetChildren(Models.ItemDescriptor item)
        {
            return SerializerHelper<Models.NamedDescriptor>.DeserializeList(contract.GetChildren(CreateContractItemDescriptor(item)));
        }

        public string LocalPath(Models.ItemDescriptor item)
        {
            return contract.LocalPath(CreateContractItemDescriptor(item));
        }

        public string SnippetUserFolderPath()
        {
            return contract.SnippetUserFolderPath();
        }
        
        public string SnippetMasterFolderPath()
        {
            return contract.SnippetMasterFolderPath();
        }
        
        public FilePluginResult DownloadToTempFolder(Models.ItemDescriptor item)
        {
            // This single-item overload goes through the FilePluginResult converter, so FilePath
            // is kept in the result.
            var result = contract.DownloadToTempFolder(CreateContractItemDescriptor(item));
            return CreateAddInPluginResult(result);
        }

        public FilesPluginResult DownloadToTempFolder(List<Models.ItemDescriptor> items, string tempFolder)
        {
            // The list overload serializes the descriptors and uses the FilesPluginResult
            // converter, which keeps FilesPaths and LogFilePath.
            var result = contract.DownloadToTempFolder(SerializerHelper<Models.ItemDescriptor>.SerializeList(items), tempFolder);
            return CreateAddInPluginResult(result);
        }

        public PluginResult CheckOut(Models.ItemDescriptor item, Operation.CheckOutParameters parameters)
        {
            // The helper returns a contract CheckOutParameters for a view CheckOutParameters, so
            // the cast succeeds; a null argument yields null, and the cast passes it on as null.
            var result = contract.CheckOut(CreateContractItemDescriptor(item), (CheckOutParameters)CreateContractOperationParameters(parameters));
            return CreateAddInPluginResult(result);
        }

        public PluginResult CheckIn(Models.ItemDescriptor item, Operation.OperationParameters parameters)
        {
            // CheckIn accepts any OperationParameters subtype; the helper picks the contract type
            // from the argument's runtime type.
            var result = contract.CheckIn(CreateContractItemDescriptor(item), CreateContractOperationParameters(parameters));
            return CreateAddInPluginResult(result);
        }

        public Models.ItemDescriptor Add(string path, Models.ItemDescriptor destination, Dictionary<string, object> tagValues, Operation.AddParameters parameters)
        {
            // As in CheckOut, the cast depends on the helper testing AddParameters before falling
            // back to the base type; null parameters stay null.
            var result = contract.Add(path, CreateContractItemDescriptor(destination), tagValues, (AddParameters)CreateContractOperationParameters(parameters));
            return CreateAddInItemDescriptor(result);
        }
        
        public Models.ItemDescriptor MoveToTrash(Models.ItemDescriptor item, Operation.OperationParameters parameters)
        {
            // The contract returns a descriptor rather than a PluginResult, so it is converted
            // with the descriptor helper.
            var result = contract.MoveToTrash(CreateContractItemDescriptor(item), CreateContractOperationParameters(parameters));
            return CreateAddInItemDescriptor(result);
        }

        public FilePluginResult ConvertToPDF(string sourcePath, string destinationPath)
        {
            // The two paths are passed unchanged and the result keeps FilePath via the
            // FilePluginResult converter.
            var result = contract.ConvertToPDF(sourcePath, destinationPath);
            return CreateAddInPluginResult(result);
        }

        public string GetSetting(string key)
        {
            return contract.GetSetting(key);
        } 

        public void SetSetting(string key, string value)
        {
            contract.SetSetting(key, value);
        }

        public string GetTempFolderPath()
        {
            return contract.GetTempFolderPath();
        }

        public void ShowMessage(string title, string message)
        {
            contract.ShowMessage(title, message);
        }

        public void ShowNotification(NotificationType type, string title, string message)
        {
            // The view and contract enums are separate types, so each member is mapped by name
            // instead of by numeric cast.
            AddInContracts.Messages.NotificationType convertedType;
            switch (type)
            {
                case NotificationType.General:
                    convertedType = AddInContracts.Messages.NotificationType.General;
                    break;
                case NotificationType.Warning:
                    convertedType = AddInContracts.Messages.NotificationType.Warning;
                    break;
                case NotificationType.Error:
                    convertedType = AddInContracts.Messages.NotificationType.Error;
                    break;
                default:
                    // Any value outside the three mapped members, such as an integer cast to the
                    // enum, throws here before the contract is called.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            contract.ShowNotification(convertedType, title, message);
        }

        bool IPluginApi.ShowConfirmation(ConfirmationParameters parameters)
        {
            // Calls made through IPluginApi land here and forward to the public ShowConfirmation,
            // so both routes build the same contract parameters.
            return ShowConfirmation(parameters);
        }

        public string ShowChooseMessage(OptionsParameters parameters)
        {
            // A null list or one with fewer than three entries throws before the contract is
            // reached. For example, two options throw here, and three or more pass through.
            if (parameters.OptionsList == null || parameters.OptionsList.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(parameters.OptionsList), "OptionsList should contain at least 3 items. If you need to show notification (1 button) or confimation (2 buttons) use other API methods");
            }

            // OptionsList is assigned as-is, and Title and Message are copied into the contract
            // message type.
            var converterParams = new AddInContracts.Messages.OptionsParameters
            {
                Title = parameters.Title,
                Message = parameters.Message,
                OptionsList = parameters.OptionsList
            };
            return contract.ShowChooseMessage(converterParams);
        }

        public bool ShowConfirmation(ConfirmationParameters parameters)
        {
            // The four text fields are copied into the contract type; a null parameters object
            // throws a NullReferenceException when its first property is read.
            var converterParams = new AddInContracts.Messages.ConfirmationParameters
            {
                Title = parameters.Title,
                Message = parameters.Message,
                ConfirmButtonText = parameters.ConfirmButtonText,
                CancelButtonText = parameters.CancelButtonText
            };
            return contract.ShowConfirmation(converterParams);
        }

        public void Print(string fileName)
        {
            contract.Print(fileName);
        }

        public List<string> SelectTags(List<string> selected, TagSelectionType selectionType)
        {
            // The selection type is mapped by the private Convert method, which throws for
            // unmapped values.
            return contract.SelectTags(selected, Convert(selectionType));
        }

        public List<string> SelectFiles(bool multiselect)
        {
            return contract.SelectFiles(multiselect);
        }

        public List<string> SelectFolders(bool multiselect = false)
        {
            return contract.SelectFolders(multiselect);
        }

        public IProgress StartProgress()
        {
            // Each call wraps the contract's progress object in a new adapter, so callers get a
            // separate view object per StartProgress.
            return new ProgressContractTopluginViewAdapter(contract.StartProgress());
        }

        public Models.NamedDescriptor GetActiveView()
        {
            var result = contract.GetActiveView();
            return CreateAddInItemDescriptor(result);
        }
        
        public List<Models.NamedDescriptor> AllViews()
        {
            return SerializerHelper<Models.NamedDescriptor>.DeserializeList(contract.AllViews());
        }

        public SearchResult RunView(Models.NamedDescriptor viewItem, Models.ItemDescriptor scope, int limit)
        {
            // The view item uses the NamedDescriptor converter and the scope uses the
            // ItemDescriptor converter; a null scope is passed as null.
            var result = contract.RunView(CreateContractItemDescriptor(viewItem), CreateContractItemDescriptor(scope), limit);
            return CreateAddInSearchResult(result);
        }

        public SearchResult RunSearch(Models.SearchCriteria search)
        {
            // A null Conditions list is rejected up front, while a null search object itself
            // throws a NullReferenceException on this line.
            if (search.Conditions == null)
                throw new ArgumentNullException(nameof(search.Conditions), "Conditions list can't be null.");

            // Columns are serialized and each condition is mapped by
            // SearchConditionsHelper.Convert. Type and ObjectType cross as the enums' int values,
            // so view and contract must agree on the numbering.
            var criteria = new SearchCriteria
            {
                CanLoadMore = search.CanLoadMore,
                Columns = SerializerHelper<Tag>.SerializeList(search.Columns),
                Conditions = search.Conditions?.Select(SearchConditionsHelper.Convert).ToList(),
                ResultLimit = search.ResultLimit,
                Scope = CreateContractItemDescriptor(search.Scope),
                Type = (int)search.Type,
                ObjectType = (int)search.ObjectType
            };

            var result = contract.RunSearch(criteria);
            // The contract search result is converted back by deserializing its columns and items.
            return CreateAddInSearchResult(result);
        }

        public List<Models.NamedDescriptor> AllTemplates()
        {
            return SerializerHelper<Models.NamedDescriptor>.DeserializeList(contract.AllTemplates());
        }

        public Dictionary<string, object> TemplateTags(Models.NamedDescriptor item)
        {
            return contract.TemplateTags(CreateContractItemDescriptor(item));
        }

        public FilePluginResult CreateFolderFromTemplate(Models.ItemDescriptor parent, string folderName, Models.NamedDescriptor template)
        {
            // Parent and template go through different converter overloads, and the result keeps
            // FilePath.
            var result = contract.CreateFolderFromTemplate(CreateContractItemDescriptor(parent), folderName, CreateContractItemDescriptor(template));
            return CreateAddInPluginResult(result);
        }

        public void Error(Exception exception, string messageTemplate)
        {
            // The exception object itself is forwarded to the contract together with the message
            // template.
            contract.Error(exception, messageTemplate);
        }

        public void ClosePluginExpander()
        {
            contract.ClosePluginExpander();
        }

        #region Private Methods
        /// <summary>
        /// Each converter builds a new object per call and returns null for null input, so optional
        /// arguments such as a missing scope stay optional across the boundary.
        /// </summary>
        private ItemDescriptor CreateContractItemDescriptor(Models.ItemDescriptor item)
        {
            if (item != null)
                return new ItemDescriptor { IsFolder = item.IsFolder, Path = item.Path };
            return null;
        }

        /// <summary>
        /// The named overload also copies Name; overload resolution picks it whenever the argument
        /// is statically a NamedDescriptor.
        /// </summary>
        private NamedDescriptor CreateContractItemDescriptor(Models.NamedDescriptor item)
        {
            if (item != null)
                return new NamedDescriptor { IsFolder = item.IsFolder, Name = item.Name, Path = item.Path };
            return null;
        }

        private Models.ItemDescriptor CreateAddInItemDescriptor(ItemDescriptor item)
        {
            if (item != null)
                return new Models.ItemDescriptor { IsFolder = item.IsFolder, Path = item.Path };
            return null;
        }

        private Models.NamedDescriptor CreateAddInItemDescriptor(NamedDescriptor item)
        {
            if (item != null)
                return new Models.NamedDescriptor { IsFolder = item.IsFolder, Name = item.Name, Path = item.Path };
            return null;
        }

        /// <summary>
        /// Only Success and ErrorMessage are carried over; the more specific result types have
        /// their own overloads below.
        /// </summary>
        private PluginResult CreateAddInPluginResult(AddInContracts.PluginResults.PluginResult result)
        {
            if (result != null)
                return new PluginResult { ErrorMessage = result.ErrorMessage, Success = result.Success };
            return null;
        }

        private FilePluginResult CreateAddInPluginResult(AddInContracts.PluginResults.FilePluginResult result)
        {
            if (result != null)
                return new FilePluginResult { ErrorMessage = result.ErrorMessage, Success = result.Success, FilePath = result.FilePath };
            return null;
        }

        /// <summary>
        /// FilesPaths is assigned without conversion, alongside LogFilePath and the base result
        /// fields.
        /// </summary>
        private FilesPluginResult CreateAddInPluginResult(AddInContracts.PluginResults.FilesPluginResult result)
        {
            if (result != null)
            {
                return new FilesPluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    FilesPaths = result.FilesPaths,
                    LogFilePath = result.LogFilePath
                };
            }
            return null;
        }

        /// <summary>
        /// Columns and Items arrive serialized and are deserialized separately into view Tag and
        /// SearchItem lists.
        /// </summary>
        private SearchResult CreateAddInSearchResult(AddInContracts.PluginResults.SearchResult result)
        {
            if (result != null)
            {
                return new SearchResult
                {
                    Columns = SerializerHelper<Tag>.DeserializeList(result.Columns),
                    Items = SerializerHelper<SearchItem>.DeserializeList(result.Items)
                };
            }
            return null;
        }

        /// <summary>
        /// The specific subtypes are tested before the generic null check. If the generic branch
        /// ran first, an AddParameters or CheckOutParameters would become a base contract object,
        /// the casts in Add and CheckOut would throw InvalidCastException, and fields such as
        /// MergeExisting would be lost.
        /// </summary>
        private OperationParameters CreateContractOperationParameters(Operation.OperationParameters parameters)
        {
            var checkOutParams = parameters as Operation.CheckOutParameters;
            if (checkOutParams != null)
            {
                // For example, a view CheckOutParameters with AskOnOverwrite true becomes a
                // contract CheckOutParameters with AskOnOverwrite true and the other three flags
                // copied too.
                return new CheckOutParameters
                {
                    AskOnOverwrite = checkOutParams.AskOnOverwrite,
                    DisplayDialogs = checkOutParams.DisplayDialogs,
                    OpenCheckedOutFile = checkOutParams.OpenCheckedOutFile,
                    RefreshView = checkOutParams.RefreshView
                };
            }

            var addParams = parameters as Operation.AddParameters;
            if (addParams != null)
            {
                return new AddParameters
                {
                    MergeExisting = addParams.MergeExisting,
                    DisplayDialogs = addParams.DisplayDialogs,
                    RefreshView = addParams.RefreshView
                };

            }

            if (parameters != null)
            {
                // Any other non-null subtype ends here, keeping only DisplayDialogs and
                // RefreshView.
                return new AddInContracts.Operation.OperationParameters
                {
                    DisplayDialogs = parameters.DisplayDialogs,
                    RefreshView = parameters.RefreshView
                };
            }

            return null;
        }

        /// <summary>
        /// Maps the view TagSelectionType to the contract enum member by member, so the two enums
        /// may differ in numbering; an unmapped value throws ArgumentOutOfRangeException.
        /// </summary>
        private AddInContracts.TagSelectionType Convert(TagSelectionType selectionType)
        {
            switch (selectionType)
            {
                case TagSelectionType.DocumentTags:
                    return AddInContracts.TagSelectionType.DocumentTags;
                case TagSelectionType.FolderTags:
                    return AddInContracts.TagSelectionType.FolderTags;
                case TagSelectionType.MergeTags:
                    return AddInContracts.TagSelectionType.MergeTags;
                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionType), selectionType, null);
            }
        }

        #endregion
    }
}
