/*
 * A dialog view model that takes the user through creating a document from a master template in
 * three steps: pick a template, set tags, then create. The constructor finds the target folder
 * from the active tab's selection, wires the commands, subscribes to tab messages, and loads
 * templates and then preferences on a background task. Picking a template goes through
 * ChangedDocument, which stores selectedMasterDocument and updates the name and extension. Save,
 * gated by CanGoNext, runs OpenUpdateTags. That method checks for a name clash, copies the master
 * to a temp folder, asks the merge plugin for tags, and then shows a tag error, a missing-tags
 * view or the update-tags control. The control's OnUpdate callback validates the merged tags and
 * calls Create, which uploads the document, publishes a refresh, closes the dialog and can check
 * out or preview the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.MasterDocuments;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.Utils;
using ItemDescriptor = BrasaRio.Pipeline.HostViews.Models.ItemDescriptor;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
  public class CreateDocumentViewModel : BaseDialogViewModel
  {
    /// <summary>
    /// Filled with a step number and a step label. For example, Format(currentStepFormat, 2,
    /// SetTags label) yields the step term, then " 2: ", then the label.
    /// </summary>
    private readonly string currentStepFormat = CoreTerms.CreateDocument_Step_Text + " {0}: {1}";
    private readonly IDialogsService dialogsService;
    private readonly IMessageHub messageHub;
    /// <summary>
    /// Resolved on its first .Value access, which happens in ChangeActiveSelection while the
    /// constructor runs.
    /// </summary>
    private readonly Lazy<ITabsService> tabsService;
    private readonly IMasterDocumentsService masterDocumentsService;
    private readonly IDocumentsService documentsService;
    private readonly IPreferencesService preferencesService;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly IFoldersService foldersService;
    private readonly IRegexFilterHelper regexFilterHelper;
    private readonly CommandHelper commandHelper;
    private readonly IPluginManager pluginManager;
    /// <summary>
    /// Maps an extension key, written without a dot, to regexes that are matched against master
    /// document names. ParseDocumentTemplates fills it and GetDocumentExtension reads it; it stays
    /// empty when the preferences hold no templates.
    /// </summary>
    private readonly Dictionary<string, List<Regex>> documentTemplates = new Dictionary<string, List<Regex>>();
    /// <summary>
    /// These offsets are added to the icon size to get tile sizes. With a 64 px icon a tile is 84
    /// wide and 104 high.
    /// </summary>
    private readonly int indentWidth = 20;
    private readonly int indentHeight = 40;
    /// <summary>
    /// Read from preferences. When true, selecting a template replaces DocumentName with the
    /// template's base name.
    /// </summary>
    private bool setDefaultName;
    private int numberSize;
    private ObservableCollection<CategoryItem> categories;
    private ItemsChangeObservableCollection<MasterDocumentItem> masterDocuments;
    /// <summary>
    /// Holds every master document the service returned. It is null until LoadDocumentTemplates
    /// finishes, and GetCategoryDocuments filters it per category.
    /// </summary>
    private List<MasterDocument> allMasterDocuments;
    /// <summary>
    /// Set by ChangedDocument and cleared on a category change. CanGoNext, QuickLook,
    /// GetDocumentExtension and the creation steps all need it non-null.
    /// </summary>
    private MasterDocumentItem selectedMasterDocument;
    /// <summary>
    /// The folder the new document goes into: the first non-document item in the active selection,
    /// otherwise the tab's root folder. While it is null, Save stays disabled.
    /// </summary>
    private ObjectDescriptor currentFolder;
    private bool isUpdateTagsOpened;
    private bool isMergeTagsOpened;
    private bool isErrorsMergeTagsOpened;
    private bool isDocumentNameEditable;
    private bool createIsEnabled;
    private string currentStepText;
    private MissingMergeTagsViewModel missingMergeTagsViewModel;
    private bool isMissingTagsVisible;

    /// <summary>
    /// Key passed to HelpHelper to build HelpLink.
    /// </summary>
    public const string HelpNamespace = "CreateDocumentFromMaster";

    private string saveButtonTitle;

    private ErrorsMergeTagsViewModel errorsMergeTagsModel;

    /// <summary>
    /// Set to false only when a required merge tag has no placeholder in the template.
    /// </summary>
    public bool CreateIsEnabled
    {
      get
      {
        return this.createIsEnabled;
      }
      set
      {
        this.createIsEnabled = value;
        this.OnNotifyPropertyChanged(nameof (CreateIsEnabled));
      }
    }

    public ObservableCollection<ListViewItemElement> ActiveSelection { get; set; }

    public ObservableCollection<CategoryItem> Categories
    {
      get
      {
        return this.categories;
      }
      set
      {
        this.categories = value;
        this.OnNotifyPropertyChanged(nameof (Categories));
      }
    }

    public ItemsChangeObservableCollection<MasterDocumentItem> MasterDocuments
    {
      get
      {
        return this.masterDocuments;
      }
      set
      {
        this.masterDocuments = value;
        this.OnNotifyPropertyChanged(nameof (MasterDocuments));
      }
    }

    /// <summary>
    /// The setter reapplies icon and tile sizes to every loaded item. Values 1 to 4 choose the
    /// sizes described at GetIconSize.
    /// </summary>
    public int NumberSize
    {
      get
      {
        return this.numberSize;
      }
      set
      {
        this.numberSize = value;
        this.OnNotifyPropertyChanged("numberSize");
        this.SetIconSize();
      }
    }

    public string SaveButtonTitle
    {
      get
      {
        return this.saveButtonTitle;
      }
      set
      {
        this.saveButtonTitle = value;
        this.OnNotifyPropertyChanged(nameof (SaveButtonTitle));
      }
    }

    public BlockScreenViewModel BlockScreenModel { get; }

    public SpinnerViewModel SpinnerModel { get; set; }

    public SecondaryBreadCrumbsViewModel SecondaryBreadCrumbsViewModel { get; set; }

    public MergeTagsControlViewModel MergeTagsControlModel { get; }

    public UpdateTagsControlViewModel UpdateTagsControlModel { get; }

    /// <summary>
    /// Has no change notification of its own; ChangedDocument raises "DocumentName" when it fills
    /// in a default name.
    /// </summary>
    public string DocumentName { get; set; }

    /// <summary>
    /// Recomputed each time a template is selected, so that it follows the template rules in
    /// documentTemplates.
    /// </summary>
    public string FileExtension { get; private set; }

    public string CreateFileTitle { get; set; }

    public bool GridViewSelected { get; set; }

    public bool ListViewSelected { get; set; }

    public ErrorsMergeTagsViewModel ErrorsMergeTagsModel
    {
      get
      {
        return this.errorsMergeTagsModel;
      }
      set
      {
        this.errorsMergeTagsModel = value;
        this.OnNotifyPropertyChanged(nameof (ErrorsMergeTagsModel));
      }
    }

    public bool IsMergeTagsOpened
    {
      get
      {
        return this.isMergeTagsOpened;
      }
      set
      {
        this.isMergeTagsOpened = value;
        this.OnNotifyPropertyChanged(nameof (IsMergeTagsOpened));
      }
    }

    public MissingMergeTagsViewModel MissingMergeTagsModel
    {
      get
      {
        return this.missingMergeTagsViewModel;
      }
      set
      {
        this.missingMergeTagsViewModel = value;
        this.OnNotifyPropertyChanged(nameof (MissingMergeTagsModel));
      }
    }

    public bool IsMissingTagsVisible
    {
      get
      {
        return this.isMissingTagsVisible;
      }
      set
      {
        this.isMissingTagsVisible = value;
        this.OnNotifyPropertyChanged(nameof (IsMissingTagsVisible));
      }
    }

    public bool IsErrorsMergeTagsOpened
    {
      get
      {
        return this.isErrorsMergeTagsOpened;
      }
      set
      {
        this.isErrorsMergeTagsOpened = value;
        this.OnNotifyPropertyChanged(nameof (IsErrorsMergeTagsOpened));
      }
    }

    public bool IsUpdateTagsOpened
    {
      get
      {
        return this.isUpdateTagsOpened;
      }
      set
      {
        this.isUpdateTagsOpened = value;
        this.OnNotifyPropertyChanged(nameof (IsUpdateTagsOpened));
      }
    }

    public bool IsDocumentNameEditable
    {
      get
      {
        return this.isDocumentNameEditable;
      }
      set
      {
        this.isDocumentNameEditable = value;
        this.OnNotifyPropertyChanged(nameof (IsDocumentNameEditable));
      }
    }

    public string CurrentStepText
    {
      get
      {
        return this.currentStepText;
      }
      // Title is derived from this text, so the setter raises a change for Title as well.
      set
      {
        this.currentStepText = value;
        this.OnNotifyPropertyChanged(nameof (CurrentStepText));
        this.OnNotifyPropertyChanged(nameof (Title));
      }
    }

    /// <summary>
    /// The create title, then "... ", then the current step text.
    /// </summary>
    public string Title => ClientTerms.CreateDocument_Title + "... " + this.CurrentStepText;

    public ICommand Cancel { get; }

    public ICommand Save { get; }

    public ICommand ChangeCategory { get; }

    public ICommand ListView { get; }

    public ICommand GridView { get; }

    public ICommand QuickLookCommand { get; }

    public CreateDocumentViewModel(
      IMasterDocumentsService masterDocumentsService, 
      SpinnerViewModel spinnerModel, 
      ICommandProvider commandProvider,
      IDialogsService dialogsService,
      IDocumentsService documentsService,
      IMessageHub messageHub,
      Lazy<ITabsService> tabsService,
      IPreferencesService preferencesService, 
      IFileSystemHelper fileSystemHelper,
      IRegexFilterHelper regexFilterHelper,
      IFoldersService foldersService,
      SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel,
      CommandHelper commandHelper,
      IPluginManager pluginManager,
      HelpHelper helpHelper,
      BlockScreenViewModel blockScreenModel,
      MergeTagsControlViewModel mergeTagsControlModel,
      UpdateTagsControlViewModel updateTagsControlModel)
    {
      this.masterDocumentsService = masterDocumentsService;
      this.documentsService = documentsService;
      this.dialogsService = dialogsService;
      this.messageHub = messageHub;
      this.tabsService = tabsService;
      this.preferencesService = preferencesService;
      this.fileSystemHelper = fileSystemHelper;
      this.regexFilterHelper = regexFilterHelper;
      this.commandHelper = commandHelper;
      this.pluginManager = pluginManager;
      this.foldersService = foldersService;
      this.BlockScreenModel = blockScreenModel;
      // Both busy indicators start idle; the background load below switches them on.
      this.BlockScreenModel.IsBusy = false;
      this.MergeTagsControlModel = mergeTagsControlModel;
      // The child controls' Close events clear the open flags. CanGoNext rejects Save while either
      // flag is set, so clearing them lets Save enable again.
      this.MergeTagsControlModel.Close += (sender, args) => this.IsMergeTagsOpened = false;
      this.IsMergeTagsOpened = false;
      this.UpdateTagsControlModel = updateTagsControlModel;
      this.UpdateTagsControlModel.Close += (sender, args) => this.IsUpdateTagsOpened = false;
      this.IsUpdateTagsOpened = false;
      this.SpinnerModel = spinnerModel;
      this.SpinnerModel.IsBusy = false;
      this.ActiveSelection = new ObservableCollection<ListViewItemElement>();
      // Selects 64 px icons. MasterDocuments is still null here, so SetIconSize returns at once
      // and the items get their sizes when they are created.
      this.NumberSize = 3;
      this.IsDocumentNameEditable = true;
      this.CurrentStepText = string.Format(this.currentStepFormat, 1, CoreTerms.CreateDocument_Step_SelectTemplate);
      // Must run before CreateFileTitle and the breadcrumbs below, because both read
      // currentFolder. Without it they would see null and show an empty path.
      this.ChangeActiveSelection();
      this.SaveButtonTitle = CoreTerms.Common_Button_Next;
      // The folder path is shortened by ShortDisplayPath with the limits 70 and 20. A null folder
      // gives an empty string.
      this.CreateFileTitle = string.Format(CoreTerms.CreateDocument_Title_CreateFileInFolder, fileSystemHelper.ShortDisplayPath(this.currentFolder?.Path.ToString() ?? string.Empty, 70, 20));
      this.SecondaryBreadCrumbsViewModel = secondaryBreadCrumbsViewModel;
      this.SecondaryBreadCrumbsViewModel.MaxLengthPath = 70;
      this.SecondaryBreadCrumbsViewModel.MaxLengthName = 12;
      this.SecondaryBreadCrumbsViewModel.Title = CoreTerms.Create_Title_CreateFileInFolder;
      this.SecondaryBreadCrumbsViewModel.ListItem = this.currentFolder;
      this.Cancel = commandProvider.CreateRelayCommand(p => this.dialogsService.CloseDialog(this));
      // Save is enabled only by CanGoNext. Executing it opens the tag step through OpenUpdateTags;
      // it does not create the document directly.
      this.Save = commandProvider.CreateRelayCommand(_ => this.CanGoNext(), async p => await this.OpenUpdateTags());
      this.ChangeCategory = commandProvider.CreateRelayCommand(p => this.ChangedCategory(p as CategoryItem));
      this.GridView = commandProvider.CreateRelayCommand(p => this.SetGridView());
      this.ListView = commandProvider.CreateRelayCommand(p => this.SetListView());
      // Enabled only while a template is selected, and previews that template's descriptor under
      // its name.
      this.QuickLookCommand = commandProvider.CreateRelayCommand(o => this.selectedMasterDocument != null, p => dialogsService.Open<QuickLookParameters>(Models.Dialog.QuickLook, new QuickLookParameters()
      {
        Item = this.selectedMasterDocument.DocumentDescriptor,
        ItemName = this.selectedMasterDocument.Name,
        Show = true
      }));
      this.SetListView();
      // A tab selection change or a tab switch recomputes the target folder. Both subscriptions
      // live for as long as the message hub streams do.
      this.messageHub.Messages<TabChangeRequest>().Where(m => m.Action == TabAction.SelectionChanged).Subscribe(e => this.ChangeActiveSelection());
      this.messageHub.Messages<CommonChangeRequest>().Where(m => m.Action == CommonAction.TabChanged).Subscribe(e => this.ChangeActiveSelection());
      // Runs off the calling thread. Templates load before preferences, and the finally block
      // clears the spinner and block screen even if a load throws.
      Task.Run(async () =>
      {
        this.SpinnerModel.IsBusy = true;
        this.SetBlockScreen(CoreTerms.CreateDocument_Progress_ReadingTemplates);
        try
        {
          await this.LoadDocumentTemplates();
          await this.LoadPreferences();
        }
        finally
        {
          this.SpinnerModel.IsBusy = false;
          this.ResetBlockScreen();
        }
      });
      this.HelpLink = helpHelper.GetHelpLink(CreateDocumentViewModel.HelpNamespace);
      // Starts enabled. OpenUpdateTags disables it when a required merge tag has no placeholder in
      // the template.
      this.CreateIsEnabled = true;
    }

    private void SetGridView()
    {
      this.ListViewSelected = false;
      this.GridViewSelected = true;
      this.OnNotifyPropertyChanged(nameof (ListViewSelected));
      this.OnNotifyPropertyChanged(nameof (GridViewSelected));
    }

    private void SetListView()
    {
      this.ListViewSelected = true;
      this.GridViewSelected = false;
      this.OnNotifyPropertyChanged(nameof (GridViewSelected));
      this.OnNotifyPropertyChanged(nameof (ListViewSelected));
    }

    /// <summary>
    /// Applies the current NumberSize to every listed item, then raises MasterDocuments so that
    /// bound tiles redraw.
    /// </summary>
    private void SetIconSize()
    {
      if (this.MasterDocuments == null)
        return;
      foreach (MasterDocumentItem masterDocument in this.MasterDocuments)
      {
        masterDocument.IconSize = this.GetIconSize();
        masterDocument.TileWidth = this.GetIconSize() + this.indentWidth;
        masterDocument.TileHeight = this.GetIconSize() + this.indentHeight;
      }
      this.OnNotifyPropertyChanged(nameof (MasterDocuments));
    }

    /// <summary>
    /// Maps NumberSize to a pixel size: 1 gives 16, 2 gives 32, 3 gives 64, 4 gives 256, and any
    /// other value gives 64.
    /// </summary>
    private int GetIconSize() => this.NumberSize == 1 ? 16 : (this.NumberSize == 2 ? 32 : (this.NumberSize == 3 ? 64 : (this.NumberSize == 4 ? 256 : 64)));

    /// <summary>
    /// Save needs all of these: a target folder, neither tag control open, a selected template, and
    /// a non-empty name for which CheckNameIllegalCharacters returns true.
    /// </summary>
    private bool CanGoNext() => this.currentFolder != null && !this.IsMergeTagsOpened && !this.IsUpdateTagsOpened && this.selectedMasterDocument != null && !string.IsNullOrEmpty(this.DocumentName) && EncodingHelper.CheckNameIllegalCharacters(this.DocumentName);

    /// <summary>
    /// Categories are mapped before documents because MappedMasterDocuments reads Categories to
    /// find the first selected category.
    /// </summary>
    private async Task LoadDocumentTemplates()
    {
      this.Categories?.Clear();
      this.MasterDocuments?.Clear();
      MasterDocuments list = await this.masterDocumentsService.List();
      this.allMasterDocuments = list.Documents;
      this.Categories = this.MappedCategories(list.Categories);
      this.MasterDocuments = this.MappedMasterDocuments();
    }

    /// <summary>
    /// Templates from the preferences are added to documentTemplates. An empty or null
    /// DocumentTemplates string leaves the dictionary as it is.
    /// </summary>
    private async Task LoadPreferences()
    {
      Preferences preferences = await this.preferencesService.Load();
      if (!string.IsNullOrEmpty(preferences.DocumentTemplates))
        this.ParseDocumentTemplates(preferences.DocumentTemplates);
      this.setDefaultName = preferences.IsDefaultDocumentNameToMasterName;
    }

    /// <summary>
    /// Replaces ActiveSelection with the tab service's collection, or an empty one when there is
    /// none. For a selection of [document, folderA, folderB], folderA becomes the target. With no
    /// folder selected, RootFolder is used.
    /// </summary>
    private void ChangeActiveSelection()
    {
      this.ActiveSelection = this.tabsService.Value?.ActiveSelection ?? new ObservableCollection<ListViewItemElement>();
      List<NamedObjectDescriptor> folders = this.ActiveSelection?.Where(s => s.Type != ObjectType.Document).Select<ListViewItemElement, NamedObjectDescriptor>(s => s).ToList();
      if (folders.Count > 0)
      {
        this.currentFolder = folders[0];
        return;
      }
      this.currentFolder = this.tabsService.Value?.RootFolder;
    }

    /// <summary>
    /// Reads one rule per line in the form key:pattern1,pattern2. Anything after a second colon is
    /// dropped, empty patterns are skipped, and a line with no colon or no patterns adds nothing.
    /// For example, "docx:a,b" adds two regexes under "docx", and a repeated key appends to the
    /// existing list.
    /// </summary>
    private void ParseDocumentTemplates(string templates)
    {
      using (StringReader stringReader = new StringReader(templates))
      {
        string str;
        while ((str = stringReader.ReadLine()) != null)
        {
          string[] strArray = str.Split(':');
          string key = strArray[0];
          if (strArray.Length > 1)
          {
            List<Regex> list = strArray[1].Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => this.regexFilterHelper.FilterStringToRegex(s)).ToList();
            if (list.Any())
            {
              if (this.documentTemplates.ContainsKey(key))
                this.documentTemplates[key].AddRange(list);
              else
                this.documentTemplates.Add(key, list);
            }
          }
        }
      }
    }

    /// <summary>
    /// Every top-level category is marked selected, so FirstOrDefault(IsSelected) in
    /// MappedMasterDocuments picks the first top-level one. Subcategories are built recursively and
    /// are never marked selected here.
    /// </summary>
    private ObservableCollection<CategoryItem> MappedCategories(List<BrasaRio.Services.Models.MasterDocuments.Category> templateCategories)
    {
      ObservableCollection<CategoryItem> mappedCategories = new ObservableCollection<CategoryItem>();
      templateCategories.ForEach(c =>
      {
        CategoryItem categoryItem = new CategoryItem()
        {
          Name = c.Name,
          Path = c.Path,
          IsExpanded = false,
          IsSelected = true
        };
        mappedCategories.Add(categoryItem);
        this.LoadCategoryChildren(c, categoryItem);
      });
      return mappedCategories;
    }

    /// <summary>
    /// Depth-first: each child's whole subtree is built before the child is added to its parent.
    /// </summary>
    private void LoadCategoryChildren(BrasaRio.Services.Models.MasterDocuments.Category category, CategoryItem categoryItem)
    {
      if (categoryItem.Children == null)
        categoryItem.Children = new List<CategoryItem>();
      category.Children.ForEach(ch =>
      {
        CategoryItem childItem = new CategoryItem()
        {
          Name = ch.Name,
          Path = ch.Path,
          IsExpanded = false
        };
        this.LoadCategoryChildren(ch, childItem);
        categoryItem.Children.Add(childItem);
      });
    }

    /// <summary>
    /// The collection's PropertyChangedHandler is ChangedDocument, so a property change on an item,
    /// such as selection in the view, becomes the template selection. Only the first selected
    /// category's documents are loaded at first.
    /// </summary>
    private ItemsChangeObservableCollection<MasterDocumentItem> MappedMasterDocuments()
    {
      ItemsChangeObservableCollection<MasterDocumentItem> changeObservableCollection = new ItemsChangeObservableCollection<MasterDocumentItem>()
      {
        PropertyChangedHandler = new ItemsChangeObservableCollection<MasterDocumentItem>.ItemPropertyChanged(this.ChangedDocument)
      };
      this.GetCategoryDocuments(this.Categories.FirstOrDefault(c => c.IsSelected)).ForEach(changeObservableCollection.Add);
      foreach (MasterDocumentItem masterDocumentItem in changeObservableCollection)
      {
        masterDocumentItem.IconSize = this.GetIconSize();
        masterDocumentItem.TileHeight = this.GetIconSize() + this.indentHeight;
        masterDocumentItem.TileWidth = this.GetIconSize() + this.indentWidth;
      }
      return changeObservableCollection;
    }

    /// <summary>
    /// Bound to the ChangeCategory command; the command parameter is cast to CategoryItem.
    /// </summary>
    private void ChangedCategory(CategoryItem category) => this.LoadCategoryDocuments(category);

    /// <summary>
    /// Does nothing before the templates have loaded. It clears the selection so that a template
    /// from another category cannot still feed Save or QuickLook.
    /// </summary>
    private void LoadCategoryDocuments(CategoryItem category)
    {
      if (this.MasterDocuments == null)
        return;
      this.MasterDocuments.Clear();
      this.selectedMasterDocument = null;
      this.GetCategoryDocuments(category).ForEach(this.MasterDocuments.Add);
    }

    /// <summary>
    /// Matches only documents whose Category equals the category's Path exactly, so documents in
    /// subcategories are not listed. Sizes come from the current NumberSize.
    /// </summary>
    private List<MasterDocumentItem> GetCategoryDocuments(CategoryItem category) => this.allMasterDocuments.Where(d => d.Category == category.Path).Select(d => new MasterDocumentItem()
    {
      Category = d.Category,
      DocumentDescriptor = d.DocumentDescriptor,
      IsSelected = false,
      Name = d.Name,
      IconSize = this.GetIconSize(),
      TileWidth = this.GetIconSize() + this.indentWidth,
      TileHeight = this.GetIconSize() + this.indentHeight
    }).ToList();

    /// <summary>
    /// Besides storing the selection, it derives a default name through DocumentBaseName when the
    /// preference asks for it. It then recomputes the extension, since templates can map names to
    /// another extension.
    /// </summary>
    private void ChangedDocument(MasterDocumentItem selected)
    {
      this.selectedMasterDocument = selected;
      if (this.setDefaultName)
      {
        this.DocumentName = this.fileSystemHelper.DocumentBaseName(selected.Name);
        this.OnNotifyPropertyChanged("DocumentName");
      }
      this.FileExtension = this.GetDocumentExtension();
      this.OnNotifyPropertyChanged("FileExtension");
    }

    /// <summary>
    /// Sends the tags of the first UpdateObjectTags entry, as an id-to-value map, to the merge
    /// plugin on the thread pool. Duplicate tag ids make ToDictionary throw. A non-empty error
    /// message is shown and the method returns false. In both cases the spinner and block screen
    /// are left on, and the caller resets them on false.
    /// </summary>
    private async Task<bool> ValidateMergeTags(ActionUpdateTags actionUpdateTags, ItemDescriptor masterFileItemDescriptor)
    {
      this.SpinnerModel.IsBusy = true;
      this.SaveButtonTitle = CoreTerms.Common_Button_Creating;
      this.SetBlockScreen(CoreTerms.CreateDocument_Progress_AssemblingDocument);
      List<TagValue> documentSetTags = actionUpdateTags.UpdateObjectTags.FirstOrDefault()?.SetTags;
      string errorMessage = (await Task.Run(() => this.pluginManager.FindPluginExtension<IMergeExtension>().ValidateWithMergedTags(masterFileItemDescriptor, documentSetTags?.ToDictionary(x => x.Id, x => (object) x.Value))))?.ErrorMessage;
      if (!string.IsNullOrEmpty(errorMessage))
      {
        this.dialogsService.Information(new InformationParameters()
        {
          Text = errorMessage
        });
        return false;
      }
      return true;
    }

    /// <summary>
    /// Merges content only when hasMergeTags is set. If the plugin reports an error, the message is
    /// shown and creation still goes on with null content. The finally block restores the spinner
    /// and the button title whether or not a step throws.
    /// </summary>
    private async Task Create(ActionUpdateTags actionUpdateTags, ItemDescriptor masterFileItemDescriptor, bool hasMergeTags)
    {
      this.SpinnerModel.IsBusy = true;
      this.SaveButtonTitle = CoreTerms.Common_Button_Creating;
      try
      {
        List<TagValue> setTags = actionUpdateTags.UpdateObjectTags.FirstOrDefault()?.SetTags;
        Stream mergedFileContent = null;
        if (hasMergeTags)
        {
          this.SetBlockScreen(CoreTerms.CreateDocument_Progress_ProcessingValues);
          FilePluginResult filePluginResult = await Task.Run(() => this.pluginManager.FindPluginExtension<IMergeExtension>().ContentWithMergedTags(masterFileItemDescriptor, setTags?.ToDictionary(x => x.Id, x => (object) x.Value)));
          if (filePluginResult != null && !string.IsNullOrEmpty(filePluginResult.ErrorMessage))
          {
            this.dialogsService.Information(new InformationParameters()
            {
              Text = filePluginResult.ErrorMessage
            });
          }
          else
          {
            // The merged file is loaded only when the plugin reports Success; otherwise the
            // content stays null.
            mergedFileContent = (filePluginResult?.Success ?? false) ? this.fileSystemHelper.LoadFile(filePluginResult.FilePath) : null;
          }
        }
        this.SetBlockScreen(CoreTerms.CreateDocument_Progress_UploadingDocument);
        // Builds fresh TagValue copies holding only Id and Value for the upload.
        List<TagValue> tagValues = setTags?.Select(t => new TagValue()
        {
          Id = t.Id,
          Value = t.Value
        }).ToList();
        // CreateDocument returns null when its name or selection checks fail; the refresh and
        // close below still run.
        ObjectDescriptor document = await this.CreateDocument(tagValues, mergedFileContent);
        this.ResetBlockScreen();
        // The refresh targets the active tab, or Guid.Empty when there is none, and asks the list
        // view to select the new item.
        this.messageHub.Publish(new RefreshRequested()
        {
          TabId = this.tabsService.Value.ActiveTabId ?? Guid.Empty,
          SelectedItems = new List<ObjectDescriptor>()
          {
            document
          },
          RefreshTarget = RefreshPanels.ListView
        });
        // The dialog closes before the follow-up action; the method also calls CloseDialog once
        // more after the finally block.
        this.dialogsService.CloseDialog(this);
        if (document != null)
        {
          // CheckOutAndOpen checks the new document out, and View opens it in quick look under its
          // local name. Any other action does nothing more.
          if (actionUpdateTags.ActionAfterCreate == ActionAfterCreateDocumentType.CheckOutAndOpen)
            await this.commandHelper.CheckOutAsync(new List<ObjectDescriptor>()
            {
              document
            });
          if (actionUpdateTags.ActionAfterCreate == ActionAfterCreateDocumentType.View)
            this.commandHelper.QuickLook(document, this.fileSystemHelper.LocalName(document));
        }
      }
      finally
      {
        this.SpinnerModel.IsBusy = false;
        this.SaveButtonTitle = CoreTerms.Common_Button_Create;
      }
      this.dialogsService.CloseDialog(this);
    }

    /// <summary>
    /// Repeats the name and selection checks of CanGoNext and returns null without calling the
    /// service if any of them fails.
    /// </summary>
    private async Task<ObjectDescriptor> CreateDocument(
      List<TagValue> tagValues,
      Stream fileContent)
    {
      if (this.selectedMasterDocument == null || string.IsNullOrEmpty(this.DocumentName) || !EncodingHelper.CheckNameIllegalCharacters(this.DocumentName))
        return null;
      // Name plus the extension from GetDocumentExtension, for example "Report" plus ".docx".
      string s = this.GetDocumentFullName();
      return await this.documentsService.CreateFromMaster(this.selectedMasterDocument.DocumentDescriptor, s, this.currentFolder, tagValues, fileContent);
    }

    /// <summary>
    /// Step 2 entry point. It builds the target path, stops with a message if a document there
    /// already exists, and otherwise parses the template's merge tags and opens the matching
    /// control. Nothing is uploaded here.
    /// </summary>
    private async Task OpenUpdateTags()
    {
      this.SpinnerModel.IsBusy = true;
      string documentPath = this.GetDocumentPath();
      ObjectDescriptor document = new ObjectDescriptor()
      {
        Path = new BrasaRio.WebDavClient.Models.DavPath(documentPath)
      };
      // Checks only the single target path, with no progress reporter.
      bool documentExists = await this.documentsService.AnyExistingDocuments(new List<ObjectDescriptor>()
      {
        document
      }, (IProgress) null);
      string documentFullName = this.GetDocumentFullName();
      if (documentExists)
      {
        // On a clash the spinner stops and the dialog stays on step 1, so the user can change the
        // name and try again.
        this.SpinnerModel.IsBusy = false;
        this.dialogsService.Open<InformationParameters>(Models.Dialog.LogoInformation, new InformationParameters()
        {
          ButtonText = CoreTerms.Common_Button_OK,
          Title = CoreTerms.Common_Title_BrasaRio,
          Text = string.Format(CoreTerms.CreateDocument_Message_ADocumentNamedAlreadyExists, documentFullName)
        });
      }
      else
      {
        // The name is locked from here on, because the path checked above must still match at
        // creation.
        this.IsDocumentNameEditable = false;
        this.SetBlockScreen(CoreTerms.CreateDocument_Progress_ParsingDocument);
        // The plugin reads a temp copy of the master. The same copy is later passed to Create.
        ItemDescriptor localTempMasterDescriptor = this.CopyMasterFile(this.selectedMasterDocument.DocumentDescriptor);
        // If the merge extension is absent or reports no success, result is null or unsuccessful
        // and an empty MasterMergeTags is used.
        TagsPluginResult result = await Task.Run(() => this.pluginManager.FindPluginExtension<IMergeExtension>()?.MergeTagsToSet(localTempMasterDescriptor, new ItemDescriptor(documentPath, false)));
        MasterMergeTags masterMergetTags;
        if (!(result?.Success ?? false))
        {
          masterMergetTags = new MasterMergeTags();
        }
        else
        {
          masterMergetTags = new MasterMergeTags();
          masterMergetTags.TagIds = result.TagIds ?? new List<string>();
          masterMergetTags.MissingTagIds = result.MissingTagIds ?? new List<string>();
          masterMergetTags.NotExistingTagNames = result.NotExistingTagIds ?? new List<string>();
          masterMergetTags.NestedTagIds = result.NestedTagIds ?? new List<string>();
        }
        this.ResetBlockScreen();
        this.SpinnerModel.IsBusy = false;
        // Reads the document tags of the target document's parent folder.
        List<ObjectTag> folderDocumentTags = await this.foldersService.DocumentTags(document.Parent);
        // Only folder document tags that are marked required and belong to the "MERGE:" namespace
        // count here.
        List<ObjectTag> requiredMergeTags = folderDocumentTags.Where(t => t.IsRequired && t.Namespace == "MERGE:").ToList();
        // Finds the first required merge tag that the template does not contain. For example,
        // required {A, B} against template TagIds {A} flags B, shows the error view and disables
        // Create.
        ObjectTag objectTag = requiredMergeTags.FirstOrDefault(tag => !masterMergetTags.TagIds.Contains(tag.Id));
        if (objectTag != null)
        {
          this.CurrentStepText = string.Format(this.currentStepFormat, 2, CoreTerms.CreateDocument_Step_SetMergeTags);
          this.ErrorsMergeTagsModel = new ErrorsMergeTagsViewModel(new List<string>()
          {
            "The tag " + objectTag.DisplayName + " is required to assemble this document but no placeholder for this tag can be found in the document template."
          });
          this.IsErrorsMergeTagsOpened = true;
          this.CreateIsEnabled = false;
        }
        else if (masterMergetTags.NotExistingTagNames.Any())
        {
          this.MissingMergeTagsModel = new MissingMergeTagsViewModel(masterMergetTags.NotExistingTagNames);
          this.IsMissingTagsVisible = true;
        }
        else
        {
          this.CurrentStepText = string.Format(this.currentStepFormat, 2, CoreTerms.CreateDocument_Step_SetTags);
          MasterMergeTags mergeTagsToSet;
          if (!(result?.Success ?? false))
          {
            mergeTagsToSet = new MasterMergeTags();
          }
          else
          {
            mergeTagsToSet = new MasterMergeTags();
            // Removes required merge tags from the tags offered for setting. For example, TagIds
            // {A, B, C} with required {B} gives {A, C}. NestedTagIds is not carried over.
            mergeTagsToSet.TagIds = result.TagIds.Where(t => !requiredMergeTags.Select(rt => rt.Id).Contains(t)).ToList() ?? new List<string>();
            mergeTagsToSet.MissingTagIds = result.MissingTagIds ?? new List<string>();
            mergeTagsToSet.NotExistingTagNames = result.NotExistingTagIds ?? new List<string>();
          }
          this.UpdateTagsControlModel.Initialize(new UpdateTagsParameters()
          {
            Documents = new List<ObjectDescriptor>()
            {
              document
            },
            UpdateTagsAction = UpdateTagsActionType.CreateFromMaster,
            MergeTagsToSet = mergeTagsToSet,
            OnUpdate = (async (list, _) =>
            {
              this.CurrentStepText = string.Format(this.currentStepFormat, 3, CoreTerms.CreateDocument_Step_CreateDocument);
              // With merge tags present, a second fresh temp copy is validated first, while Create
              // still merges from the copy made earlier. If validation fails, both tag controls
              // reopen and the busy state is cleared.
              if (masterMergetTags.HasTags)
              {
                ItemDescriptor masterFileItemDescriptor = this.CopyMasterFile(this.selectedMasterDocument.DocumentDescriptor);
                if (await this.ValidateMergeTags(list, masterFileItemDescriptor))
                  await this.Create(list, localTempMasterDescriptor, true);
                else
                {
                  this.IsMergeTagsOpened = true;
                  this.ResetBlockScreen();
                  this.IsUpdateTagsOpened = true;
                  this.SpinnerModel.IsBusy = false;
                }
              }
              else
                await this.Create(list, localTempMasterDescriptor, masterMergetTags.HasTags);
            }),
            HideCancelButton = true
          });
          this.IsUpdateTagsOpened = true;
        }
      }
    }

    /// <summary>
    /// Each call creates a new GUID-named subfolder, so copies never overwrite each other. The file
    /// keeps the master's file name and is copied from its local name. Only the read-only flag is
    /// cleared; for example, ReadOnly|Archive becomes Archive.
    /// </summary>
    private ItemDescriptor CopyMasterFile(ObjectDescriptor masterFile)
    {
      string applicationDataFolder = this.fileSystemHelper.TempApplicationDataFolder;
      if (!Directory.Exists(applicationDataFolder))
        Directory.CreateDirectory(applicationDataFolder);
      string tempFolder = Path.Combine(applicationDataFolder, Guid.NewGuid().ToString());
      Directory.CreateDirectory(tempFolder);
      string tempFilePath = Path.Combine(tempFolder, Path.GetFileName(masterFile.Path.ToString()));
      string from = this.fileSystemHelper.LocalName(masterFile);
      this.fileSystemHelper.CopyFile(from, tempFilePath, false);
      FileAttributes attributes = File.GetAttributes(tempFilePath);
      if ((attributes & FileAttributes.ReadOnly) != 0)
      {
        FileAttributes fileAttributes = attributes & ~FileAttributes.ReadOnly;
        File.SetAttributes(tempFilePath, fileAttributes);
      }
      return new ItemDescriptor(tempFilePath, false);
    }

    /// <summary>
    /// Shows the blocking overlay with a progress label. ResetBlockScreen hides it again.
    /// </summary>
    private void SetBlockScreen(string label)
    {
      this.BlockScreenModel.IsBusy = true;
      this.BlockScreenModel.LabelText = label;
    }

    private void ResetBlockScreen()
    {
      this.BlockScreenModel.IsBusy = false;
      this.BlockScreenModel.LabelText = string.Empty;
    }

    private string GetDocumentFullName() => this.DocumentName + this.GetDocumentExtension();

    /// <summary>
    /// Concatenates the folder path and the full name with no separator added, so the result
    /// depends on how the folder path ends.
    /// </summary>
    private string GetDocumentPath() => string.Format("{0}{1}", this.currentFolder.Path, this.GetDocumentFullName());

    /// <summary>
    /// Starts from the master name's own extension. Each template key whose regexes match the name
    /// replaces it with "." plus the key; if several keys match, the one enumerated last wins. For
    /// example, "Letter.dotx" gives ".dotx" unless some rule matches, say under "docx", which gives
    /// ".docx". It needs selectedMasterDocument to be set.
    /// </summary>
    private string GetDocumentExtension()
    {
      string extension = this.fileSystemHelper.FileExtension(this.selectedMasterDocument.Name);
      if (this.documentTemplates.Any())
      {
        foreach (KeyValuePair<string, List<Regex>> documentTemplate in this.documentTemplates)
        {
          if (documentTemplate.Value.Any(rgx => rgx.IsMatch(this.selectedMasterDocument.Name)))
            extension = "." + documentTemplate.Key;
        }
      }
      return extension;
    }
  }
}
