/*
 * Backs a tag editor dialog that either creates a new tag or edits the one assigned to
 * SelectedTag, and keeps every form field as a change-notifying property. Assigning SelectedTag
 * copies the tag into the fields through LoadTag. The Type setter derives TagType and the
 * IsNumber, IsPickList and IsText flags, and it clears the limits, input mask and pick lists that
 * those flags switch off. The Save command compares the fields with the loaded tag to enable
 * itself, checks pick lists for duplicates, writes the fields back onto SelectedTag and sends the
 * tag to the tag service on a background task. Delete first asks for confirmation, and both save
 * and delete publish a tag-group change request when the service reports success.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
  /// <summary>
  /// Edit state lives in two places: the bindable properties and SelectedTag. LoadTag fills the
  /// properties from the tag, and only SaveTag writes them back. CanSave compares the two to decide
  /// whether anything changed.
  /// </summary>
  public class EditTagViewModel : BaseDialogViewModel
  {
    private readonly ITagsAdminService tagService;
    private readonly IMessageHub messageHub;
    private readonly IDialogsService dialogsService;

    /// <summary>
    /// The dialog's type choice. Only the Type setter keeps TagType and the three mode flags
    /// consistent with it, so assign it through Type.
    /// </summary>
    private DescriptionTagType type;

    /// <summary>
    /// CanSave looks up existing display names here by value. It is read whenever a new tag has a
    /// non-empty name, so it must be assigned before the Save command is queried.
    /// </summary>
    public Dictionary<string, string> TagDescriptorNames;

    private bool isPickList;

    private TagType tagType;

    private bool isNumber;

    private bool isText;

    private bool deleteIsEnabled;

    private IconPickListValue selectedItem;

    /// <summary>
    /// Set at the end of LoadTag and never cleared. The edit-mode branch of CanSave requires it.
    /// </summary>
    private bool tagLoaded;

    private Tag selectedTag;

    private int selectedIndex;

    private bool foundByName;

    private object defaultValue;

    private string tagName;

    private object minimumValue;

    private object maximumValue;

    private string internalName;

    private string sequence;

    private string inputMask;

    private string searchText;

    private bool isSeenInDetailPane;

    private bool isUsedInAdvancedSearch;

    private bool isAddedAsAColumn;

    private bool isSetOnCheckInDocument;

    private bool isSetWhenCreatingFolder;

    private bool isAllowMultipleOccurrences;

    private string saveButtonTitle;

    /// <summary>
    /// Points at one of the three typed lists below. The Type setter or LoadTag chooses which one,
    /// and IsPickList clears it when pick-list mode turns off.
    /// </summary>
    private ObservableCollection<IconPickListValue> pickListValues;

    private ObservableCollection<IconPickListValue> pickListStringValues;

    private ObservableCollection<IconPickListValue> pickListIntegerValues;

    private ObservableCollection<IconPickListValue> pickListDecimalValues;

    /// <summary>
    /// The constructor fills this asynchronously. Each pick-list row stores the collection that is
    /// current when the row is built.
    /// </summary>
    private ObservableCollection<string> iconFiles;

    private ObservableCollection<string> groups;

    private string parentGroup;

    private string queryTooltip;

    private ObservableCollection<string> files;

    private bool isDeleteEnabled;

    private bool isSaveEnabled;

    private bool isCancelVisible;

    public ICommand TypeSelectionChanged { get; set; }

    public ICommand AddValue { get; set; }

    public ICommand RemoveValue { get; set; }

    public ICommand Save { get; set; }

    public ICommand Delete { get; set; }

    public ICommand Cancel { get; set; }

    public ICommand ChangeDefault { get; set; }

    /// <summary>
    /// The setter first sets IsNumber true and IsPickList and IsText false. Every assignment
    /// therefore clears min and max, the input mask, the default value and all three pick lists,
    /// even when the same type is chosen again. Example: TextList points PickListValues at the
    /// now-empty string list and sets TagType to String, IsPickList to true and IsNumber to false.
    /// The default branch leaves TagType at its previous value.
    /// </summary>
    public DescriptionTagType Type
    {
      get { return type; }

      set
      {
        type = value;
        IsNumber = true;
        IsPickList = false;
        IsText = false;

        switch (type)
        {
          case DescriptionTagType.Integer:
            TagType = TagType.Integer;
            break;
          case DescriptionTagType.Decimal:
            TagType = TagType.Decimal;
            break;
          case DescriptionTagType.IntegersList:
            PickListValues = PickListIntegerValues;
            IsNumber = false;
            IsPickList = true;
            TagType = TagType.Integer;
            break;
          case DescriptionTagType.DecimalsList:
            PickListValues = PickListDecimalValues;
            IsNumber = false;
            IsPickList = true;
            TagType = TagType.Decimal;
            break;
          case DescriptionTagType.TextList:
            PickListValues = PickListStringValues;
            IsNumber = false;
            IsPickList = true;
            TagType = TagType.String;
            break;
          case DescriptionTagType.FileSize:
            TagType = TagType.FileSize;
            IsNumber = false;
            IsPickList = false;
            break;
          case DescriptionTagType.Text:
          case DescriptionTagType.MultilineText:
            TagType = TagType.String;
            IsNumber = false;
            IsPickList = false;
            IsText = true;
            break;
          case DescriptionTagType.Date:
            TagType = TagType.Date;
            IsNumber = false;
            IsPickList = false;
            break;
          default:
            IsNumber = false;
            IsPickList = false;
            break;
        }

        OnNotifyPropertyChanged(nameof(Type));
      }
    }

    public bool IsPickList
    {
      get { return isPickList; }

      set
      {
        isPickList = value;

        // Turning pick-list mode off drops the default, detaches PickListValues and empties all
        // three typed lists. Turning it back on restores none of them.
        if (!isPickList)
        {
          DefaultValue = null;
          PickListValues = null;

          PickListStringValues?.Clear();
          PickListIntegerValues?.Clear();
          PickListDecimalValues?.Clear();
        }

        OnNotifyPropertyChanged(nameof(IsPickList));
      }
    }

    public TagType TagType
    {
      get { return tagType; }

      set
      {
        tagType = value;
        OnNotifyPropertyChanged(nameof(TagType));
      }
    }

    public bool IsNumber
    {
      get { return isNumber; }

      set
      {
        isNumber = value;

        // Min and max apply only to numeric types, so leaving numeric mode discards them.
        if (!isNumber)
        {
          MinimumValue = null;
          MaximumValue = null;
        }

        OnNotifyPropertyChanged(nameof(IsNumber));
      }
    }

    public bool IsText
    {
      get { return isText; }

      set
      {
        isText = value;

        // The input mask applies only to Text and MultilineText, so any other type clears it.
        if (!isText)
        {
          InputMask = null;
        }

        OnNotifyPropertyChanged(nameof(IsText));
      }
    }

    public bool DeleteIsEnabled
    {
      get
      {
        return deleteIsEnabled;
      }
      set
      {
        deleteIsEnabled = value;
        OnNotifyPropertyChanged(nameof(DeleteIsEnabled));
      }
    }

    /// <summary>
    /// The row that RemovePickListValue removes and ChangeDefaultValue reads.
    /// </summary>
    public IconPickListValue SelectedItem
    {
      get { return selectedItem; }

      set
      {
        selectedItem = value;
        OnNotifyPropertyChanged(nameof(SelectedItem));
      }
    }

    public Tag SelectedTag
    {
      get { return selectedTag; }
      set
      {
        selectedTag = value;
        // The field is stored before LoadTag runs because LoadTag reads Sequence, Tooltip and
        // ParentGroupName through SelectedTag rather than through its argument.
        LoadTag(value);
        OnNotifyPropertyChanged(nameof(SelectedTag));
      }
    }

    public int SelectedIndex
    {
      get { return selectedIndex; }

      set
      {
        selectedIndex = value;
        OnNotifyPropertyChanged(nameof(SelectedIndex));
      }
    }

    /// <summary>
    /// The parsed type must be assigned before the pick lists and constraints are filled, because
    /// any later Type assignment would clear them again. Example: an Integer pick list with values
    /// 1 and 2 and default 2 parses to IntegersList, and PickListIntegerValues is then rebuilt with
    /// the row for 2 flagged IsDefault.
    /// </summary>
    private void LoadTag(Tag currentTag)
    {
      // While NewTagSelected is true, this also regenerates InternalName. The assignment near the
      // end of this method overwrites that with the descriptor's stored internal name.
      TagName = currentTag.Descriptor.DisplayName;
      // Resets every type-dependent field before the tag's real type is applied.
      Type = DescriptionTagType.Text;

      DeleteIsEnabled = true;
      SelectedIndex = 0;
      IsSeenInDetailPane = currentTag.IsViewable;
      IsUsedInAdvancedSearch = currentTag.IsQueryable;
      IsAddedAsAColumn = currentTag.CanUseAsColumn;
      IsSetOnCheckInDocument = currentTag.IsEditable;
      IsSetWhenCreatingFolder = currentTag.CanUseForFolder;
      IsAllowMultipleOccurrences = currentTag.MultipleOccurrenceAllowed;
      Type = ParseTagType(currentTag.TypeDefinitionModel);

      // Only the list that matches the stored value type is rebuilt. The other lists stay as the
      // Type setter left them, which is empty.
      if (currentTag.TypeDefinition.IsPicklist)
      {
        if (currentTag.TypeDefinition.Type == TagType.String)
        {
          PickListStringValues = LoadPickListValue(currentTag.TypeDefinition.Values, currentTag.TypeDefinition.Type, currentTag.TypeDefinition.DefaultValue);
          PickListValues = PickListStringValues;
        }

        if (currentTag.TypeDefinition.Type == TagType.Integer)
        {
          PickListIntegerValues = LoadPickListValue(currentTag.TypeDefinition.Values, currentTag.TypeDefinition.Type, currentTag.TypeDefinition.DefaultValue);
          PickListValues = PickListIntegerValues;
        }

        if (currentTag.TypeDefinition.Type == TagType.Decimal)
        {
          PickListDecimalValues = LoadPickListValue(currentTag.TypeDefinition.Values, currentTag.TypeDefinition.Type, currentTag.TypeDefinition.DefaultValue);
          PickListValues = PickListDecimalValues;
        }

        DefaultValue = currentTag.TypeDefinition.DefaultValue;
      }

      if (currentTag.TypeDefinition.Type == TagType.Decimal)
      {
        // A direct cast, so a null constraint passes through and leaves both limits null.
        var constraints = (DecimalConstraints)currentTag.TypeDefinition.Constraints;

        MinimumValue = constraints?.MinValue;
        MaximumValue = constraints?.MaxValue;
      }

      if (currentTag.TypeDefinition.Type == TagType.Integer)
      {
        var constraints = (IntegerConstraints)currentTag.TypeDefinition.Constraints;

        MinimumValue = constraints?.MinValue;
        MaximumValue = constraints?.MaxValue;
      }

      if (currentTag.TypeDefinition.Type == TagType.String)
      {
        // Text types carry their input mask in the string constraint's Regex.
        var constraints = (StringConstraints)currentTag.TypeDefinition.Constraints;

        InputMask = constraints?.Regex;
      }

      InternalName = currentTag.Descriptor.InternalName;
      Sequence = SelectedTag.Sequence;
      QueryTooltip = SelectedTag.Tooltip;
      ParentGroup = SelectedTag.ParentGroupName;

      // Gives the edit-mode comparisons in CanSave a loaded tag to compare against.
      tagLoaded = true;
      OnNotifyPropertyChanged(nameof(LoadTag));
    }

    /// <summary>
    /// Builds one bindable row per stored value and uses the value as the row's title. A row is
    /// flagged as default when its value Equals the stored default, and a null value is never the
    /// default. Example: values A and B with default B give row A with IsDefault false and row B
    /// with IsDefault true.
    /// </summary>
    private ObservableCollection<IconPickListValue> LoadPickListValue(List<PickListValue> plValues, TagType plType, object plDefaultValue)
    {
      var iconPickListValues = new ObservableCollection<IconPickListValue>();

      plValues.ForEach(v =>
      {
        iconPickListValues.Add(new IconPickListValue
        {
          Value = v.Value,
          Title = v.Value,
          Icon = v.Icon,
          IsDefault = v.Value?.Equals(plDefaultValue) ?? false,
          IsSelectable = v.Allow,
          IconFiles = IconFiles,
          TagType = plType
        });
      });

      return iconPickListValues;
    }

    /// <summary>
    /// The reverse of LoadPickListValue: it keeps value, icon and selectability in row order. Title
    /// and IsDefault are not written, because SaveTag stores the default separately from
    /// DefaultValue.
    /// </summary>
    private List<PickListValue> SavePickListValue(ObservableCollection<IconPickListValue> iconPickListValues)
    {
      var newPickListValues = new List<PickListValue>();

      iconPickListValues.ToList().ForEach(v =>
      {
        newPickListValues.Add(new PickListValue
        {
          Value = v.Value,
          Icon = v.Icon,
          Allow = v.IsSelectable
        });
      });

      return newPickListValues;
    }

    public bool FoundByName
    {
      get { return foundByName; }

      set
      {
        foundByName = value;
        OnNotifyPropertyChanged(nameof(FoundByName));
      }
    }

    /// <summary>
    /// Starts true, so a newly built dialog is in new-tag mode and edits to TagName derive
    /// InternalName.
    /// </summary>
    private bool newTagSelected = true;

    public bool NewTagSelected
    {
      get { return newTagSelected; }

      set
      {
        newTagSelected = value;

        // Resets the form for a new tag, which inherits the currently chosen ParentGroup.
        // Assigning SelectedTag runs LoadTag on the blank tag, and LoadTag reassigns the name,
        // type and option flags from that tag's values and sets DeleteIsEnabled to true.
        // DeleteIsEnabled is therefore set false after that assignment.
        if (value)
        {
          SelectedIndex = 0;
          TagName = null;
          Type = DescriptionTagType.Text;
          IsCancelVisible = true;
          IsSeenInDetailPane = true;
          IsUsedInAdvancedSearch = true;
          IsAddedAsAColumn = true;
          IsSetOnCheckInDocument = true;
          IsSetWhenCreatingFolder = true;
          IsAllowMultipleOccurrences = false;

          PickListStringValues?.Clear();
          PickListIntegerValues?.Clear();
          PickListDecimalValues?.Clear();

          DefaultValue = null;
          InputMask = null;
          InternalName = null;
          Sequence = null;
          SelectedTag = new Tag { ParentGroupName = ParentGroup };
          DeleteIsEnabled = false;
        }
        else
        {
          // Leaving new-tag mode hides Cancel.
          IsCancelVisible = false;
        }

        OnNotifyPropertyChanged(nameof(NewTagSelected));
      }
    }

    public object DefaultValue
    {
      get { return defaultValue; }

      set
      {
        defaultValue = value;
        OnNotifyPropertyChanged(nameof(DefaultValue));
      }
    }

    public string TagName
    {
      get { return tagName; }

      set
      {
        tagName = value;
        if (NewTagSelected)
        {
          // Only a new tag's internal name follows its display name. Characters that are not
          // letters or digits are removed and a prefix is added. Example: "Project Code" becomes
          // DMUSER:/ProjectCode, and a name wrapped in braces such as "{Client}" becomes
          // MERGE:/Client.
          if (tagName != null)
          {
            var distributor = "DMUSER:/";
            var sufix = "";
            if (tagName.StartsWith("{") && tagName.EndsWith("}"))
            {
              distributor = "MERGE:/";
              sufix = "";
            } 

            var regex = new Regex("[^a-zA-Z0-9]");
            var generetedId = regex.Replace(tagName, "");
            InternalName = distributor + generetedId + sufix;
          }
        }

        OnNotifyPropertyChanged(nameof(TagName));
      }
    }

    public object MinimumValue
    {
      get { return minimumValue; }

      set
      {
        minimumValue = value;
        OnNotifyPropertyChanged(nameof(MinimumValue));
      }
    }

    public object MaximumValue
    {
      get { return maximumValue; }

      set
      {
        maximumValue = value;
        OnNotifyPropertyChanged(nameof(MaximumValue));
      }
    }

    /// <summary>
    /// Returns true when exactly one side is null, or when Equals reports that the values differ.
    /// Two nulls count as unchanged. Equals on boxed values also compares their types, so an int 10
    /// and a decimal 10 count as changed.
    /// </summary>
    private bool ConstraintIsChanged(object tagConstraint, object newValue)
    {
      if ((tagConstraint == null && newValue != null)
          || (tagConstraint != null && newValue == null)
          || (tagConstraint != null && !tagConstraint.Equals(newValue)))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public string InternalName
    {
      get { return internalName; }

      set
      {
        internalName = value;
        OnNotifyPropertyChanged(nameof(InternalName));
      }
    }

    public string Sequence
    {
      get { return sequence; }

      set
      {
        sequence = value;
        OnNotifyPropertyChanged(nameof(Sequence));
      }
    }

    public string InputMask
    {
      get { return inputMask; }

      set
      {
        inputMask = value;
        OnNotifyPropertyChanged(nameof(InputMask));
      }
    }

    public string SearchText
    {
      get { return searchText; }

      set
      {
        searchText = value;
        OnNotifyPropertyChanged(nameof(SearchText));
      }
    }

    public bool IsSeenInDetailPane
    {
      get { return isSeenInDetailPane; }

      set
      {
        isSeenInDetailPane = value;
        OnNotifyPropertyChanged(nameof(IsSeenInDetailPane));
      }
    }

    public bool IsUsedInAdvancedSearch
    {
      get { return isUsedInAdvancedSearch; }

      set
      {
        isUsedInAdvancedSearch = value;
        OnNotifyPropertyChanged(nameof(IsUsedInAdvancedSearch));
      }
    }

    public bool IsAddedAsAColumn
    {
      get { return isAddedAsAColumn; }

      set
      {
        isAddedAsAColumn = value;
        OnNotifyPropertyChanged(nameof(IsAddedAsAColumn));
      }
    }

    public bool IsSetOnCheckInDocument
    {
      get { return isSetOnCheckInDocument; }

      set
      {
        isSetOnCheckInDocument = value;
        OnNotifyPropertyChanged(nameof(IsSetOnCheckInDocument));
      }
    }

    public bool IsSetWhenCreatingFolder
    {
      get { return isSetWhenCreatingFolder; }

      set
      {
        isSetWhenCreatingFolder = value;
        OnNotifyPropertyChanged(nameof(IsSetWhenCreatingFolder));
      }
    }

    public bool IsAllowMultipleOccurrences
    {
      get { return isAllowMultipleOccurrences; }

      set
      {
        isAllowMultipleOccurrences = value;
        OnNotifyPropertyChanged(nameof(IsAllowMultipleOccurrences));
      }
    }

    public string SaveButtonTitle
    {
      get { return saveButtonTitle; }

      set
      {
        saveButtonTitle = value;
        OnNotifyPropertyChanged(nameof(SaveButtonTitle));
      }
    }

    public ObservableCollection<IconPickListValue> PickListValues
    {
      get { return pickListValues; }

      set
      {
        pickListValues = value;
        OnNotifyPropertyChanged(nameof(PickListValues));
      }
    }

    public ObservableCollection<IconPickListValue> PickListStringValues
    {
      get { return pickListStringValues; }

      set
      {
        pickListStringValues = value;
        OnNotifyPropertyChanged(nameof(PickListStringValues));
      }
    }

    public ObservableCollection<IconPickListValue> PickListIntegerValues
    {
      get { return pickListIntegerValues; }

      set
      {
        pickListIntegerValues = value;
        OnNotifyPropertyChanged(nameof(PickListIntegerValues));
      }
    }

    public ObservableCollection<IconPickListValue> PickListDecimalValues
    {
      get { return pickListDecimalValues; }

      set
      {
        pickListDecimalValues = value;
        OnNotifyPropertyChanged(nameof(PickListDecimalValues));
      }
    }

    public ObservableCollection<string> IconFiles
    {
      get { return iconFiles; }

      set
      {
        iconFiles = value;
        OnNotifyPropertyChanged(nameof(IconFiles));
      }
    }

    public ObservableCollection<string> Groups
    {
      get { return groups; }

      set
      {
        groups = value;
        OnNotifyPropertyChanged(nameof(Groups));
      }
    }

    public string ParentGroup
    {
      get { return parentGroup; }

      set
      {
        // Null becomes an empty string, which matches the blank first entry that LoadGroups
        // inserts into Groups.
        parentGroup = value ?? string.Empty;
        OnNotifyPropertyChanged(nameof(ParentGroup));
      }
    }

    public string QueryTooltip
    {
      get { return queryTooltip; }

      set
      {
        queryTooltip = value;
        OnNotifyPropertyChanged(nameof(QueryTooltip));
      }
    }

    public ObservableCollection<string> Files
    {
      get { return files; }

      set
      {
        files = value;
        OnNotifyPropertyChanged(nameof(Files));
      }
    }

    public SpinnerViewModel SpinnerModel { get; set; }

    public SpinnerViewModel SpinnerDefaultModel { get; set; }

    public EditTagViewModel(
        SpinnerViewModel spinnerModel,
        SpinnerViewModel spinnerDefaultModel,
        ICommandProvider commandProvider,
        ITagsAdminService tagService,
        IMessageHub messageHub,
        IDialogsService dialogsService)
    {
      SpinnerModel = spinnerModel;
      SpinnerDefaultModel = spinnerDefaultModel;
      this.tagService = tagService;
      this.messageHub = messageHub;
      this.dialogsService = dialogsService;
      // Starts as a fixed English label. After a save it becomes the localized label.
      SaveButtonTitle = "Save Tag";

      IsNumber = false;
      IsPickList = false;
      // SelectedTag is assigned before the three typed lists exist, so the LoadTag and Type setter
      // calls it triggers see null lists. Their null-conditional Clear calls tolerate this.
      SelectedTag = new Tag();

      SpinnerDefaultModel = spinnerDefaultModel;
      SpinnerDefaultModel.IsBusy = false;

      PickListStringValues = new ObservableCollection<IconPickListValue>();
      PickListIntegerValues = new ObservableCollection<IconPickListValue>();
      PickListDecimalValues = new ObservableCollection<IconPickListValue>();

      // Icon names load on a thread-pool task, so the constructor returns before IconFiles is set.
      // The spinner is cleared even when the service call fails.
      Task.Run(async () =>
      {
        SpinnerModel.IsBusy = true;
        try
        {
          var files = await tagService.Icons();
          IconFiles = new ObservableCollection<string>(files);
        }
        finally
        {
          SpinnerModel.IsBusy = false;
        }
      });

      LoadGroups();

      // The first lambda evaluates CanSave and stores the result in IsSaveEnabled as it returns
      // it. Delete does the same with CanDelete and IsDeleteEnabled.
      Save = commandProvider.CreateRelayCommand(
           a => IsSaveEnabled = CanSave(),
           a => SaveTag());

      Delete = commandProvider.CreateRelayCommand(
           a => IsDeleteEnabled = CanDelete(),
           a => DeleteTag());

      AddValue = commandProvider.CreateRelayCommand(
           a => AddPickListValue());

      RemoveValue = commandProvider.CreateRelayCommand(
          a => RemovePickListValue());

      ChangeDefault = commandProvider.CreateRelayCommand(
          a => ChangeDefaultValue());

      // Cancel's first lambda always returns true.
      Cancel = commandProvider.CreateRelayCommand(
        a => true,
        a => CancelTag());

      // Group lists that arrive by message replace Groups as given, without the blank entry that
      // LoadGroups inserts.
      messageHub.Messages<TagGroupListUpdated>().Subscribe(e => { Groups = new ObservableCollection<string>(e.Groups); });
    }

    /// <summary>
    /// Maps a stored definition to the dialog's type choice, the inverse of the Type setter.
    /// Combinations with no match, such as a Date pick list, stay Text. The multiline flag is
    /// checked only for non-pick-list definitions and overrides the switch, so an Integer
    /// definition marked multiline gives MultilineText.
    /// </summary>
    private DescriptionTagType ParseTagType(TypeDefinition typeDefinition)
    {
      DescriptionTagType newType = DescriptionTagType.Text;

      if (typeDefinition.IsPicklist)
      {
        switch (typeDefinition.Type)
        {
          case TagType.String:
            newType = DescriptionTagType.TextList;
            break;
          case TagType.Decimal:
            newType = DescriptionTagType.DecimalsList;
            break;
          case TagType.Integer:
            newType = DescriptionTagType.IntegersList;
            break;
        }
      }
      else
      {
        switch (typeDefinition.Type)
        {
          case TagType.String:
            newType = DescriptionTagType.Text;
            break;
          case TagType.Decimal:
            newType = DescriptionTagType.Decimal;
            break;
          case TagType.Integer:
            newType = DescriptionTagType.Integer;
            break;
          case TagType.Date:
            newType = DescriptionTagType.Date;
            break;
          case TagType.FileSize:
            newType = DescriptionTagType.FileSize;
            break;
        }

        if (typeDefinition.IsMultiline)
        {
          newType = DescriptionTagType.MultilineText;
        }
      }

      return newType;
    }

    /// <summary>
    /// Appends a blank, selectable row to the typed list that matches Type, using the current
    /// TagType and IconFiles. For a non-list type nothing is added.
    /// </summary>
    private void AddPickListValue()
    {
      if (Type == DescriptionTagType.DecimalsList)
      {
        AddNewPickListValue(PickListDecimalValues, TagType);
      }

      if (Type == DescriptionTagType.IntegersList)
      {
        AddNewPickListValue(PickListIntegerValues, TagType);
      }

      if (Type == DescriptionTagType.TextList)
      {
        AddNewPickListValue(PickListStringValues, TagType);
      }
    }

    private void AddNewPickListValue(ObservableCollection<IconPickListValue> plValues, TagType plTagType)
    {
      plValues.Add(new IconPickListValue
      {
        Value = null,
        IsDefault = false,
        IsSelectable = true,
        Icon = null,
        IconFiles = IconFiles,
        TagType = plTagType,
        IsNotEmpty = true,
      });
    }

    private void RemovePickListValue()
    {
      if (Type == DescriptionTagType.DecimalsList)
      {
        RemovePickListValue(PickListDecimalValues);
      }

      if (Type == DescriptionTagType.IntegersList)
      {
        RemovePickListValue(PickListIntegerValues);
      }

      if (Type == DescriptionTagType.TextList)
      {
        RemovePickListValue(PickListStringValues);
      }
    }

    private void RemovePickListValue(ObservableCollection<IconPickListValue> plValues)
    {
      // A null SelectedItem, or one that is not in this list, is not found, and the list stays
      // unchanged.
      plValues.Remove(SelectedItem);
    }

    /// <summary>
    /// Only DefaultValue changes here. The rows' IsDefault flags stay as they were.
    /// </summary>
    private void ChangeDefaultValue()
    {
      if (SelectedItem != null)
      {
        DefaultValue = SelectedItem.Value;
      }
    }

    /// <summary>
    /// In new mode the name must be non-empty and must not equal any value in TagDescriptorNames.
    /// In edit mode a tag must have been loaded, and at least one field must differ from
    /// SelectedTag, including the type, constraints, default or rows checked by TagTypeIsChanged.
    /// Example: renaming a loaded tag from Color to Colour enables Save, and typing Color back
    /// disables it again.
    /// </summary>
    private bool CanSave()
    {
      return ((NewTagSelected
               && !string.IsNullOrEmpty(TagName)
               && !TagDescriptorNames.ContainsValue(TagName))
              || (!NewTagSelected && tagLoaded
                  && (selectedTag.Descriptor.DisplayName != TagName
                      || selectedTag.Descriptor.InternalName != InternalName
                      || SelectedTag.ParentGroupName != ParentGroup
                      || SelectedTag.IsViewable != IsSeenInDetailPane
                      || SelectedTag.IsQueryable != IsUsedInAdvancedSearch
                      || SelectedTag.CanUseAsColumn != IsAddedAsAColumn
                      || SelectedTag.IsEditable != IsSetOnCheckInDocument
                      || SelectedTag.CanUseForFolder != IsSetWhenCreatingFolder
                      || SelectedTag.MultipleOccurrenceAllowed != IsAllowMultipleOccurrences
                      || SelectedTag.Sequence != Sequence
                      || SelectedTag.Tooltip != QueryTooltip || TagTypeIsChanged())));
    }

    /// <summary>
    /// Leaves new-tag mode and publishes the same request that a successful save or delete
    /// publishes.
    /// </summary>
    private void CancelTag()
    {
      NewTagSelected = false;
      IsCancelVisible = false;
      messageHub.Publish(new CommonChangeRequest() { Action = CommonAction.TagGroupChangeRequested });
    }

    /// <summary>
    /// Delete is offered only outside new-tag mode.
    /// </summary>
    private bool CanDelete()
    {
      return !NewTagSelected;
    }

    public bool IsDeleteEnabled
    {
      get { return isDeleteEnabled; }

      set
      {
        isDeleteEnabled = value;
        OnNotifyPropertyChanged(nameof(IsDeleteEnabled));
      }
    }

    public bool IsSaveEnabled
    {
      get { return isSaveEnabled; }

      set
      {
        isSaveEnabled = value;
        OnNotifyPropertyChanged(nameof(IsSaveEnabled));
      }
    }

    public bool IsCancelVisible
    {
      get { return isCancelVisible; }

      set
      {
        isCancelVisible = value;
        OnNotifyPropertyChanged(nameof(IsCancelVisible));
      }
    }

    /// <summary>
    /// Compares the form's type choice with the stored definition piece by piece: multiline flag,
    /// value type, pick-list flag and default, then constraints and rows. Example: switching a
    /// stored Text tag to TextList changes only the pick-list flag, and that alone returns true.
    /// </summary>
    private bool TagTypeIsChanged()
    {
      return SelectedTag.TypeDefinition.IsMultiline != (Type == DescriptionTagType.MultilineText)
             || SelectedTag.TypeDefinition.Type != TagType
             || SelectedTag.TypeDefinition.IsPicklist != (Type == DescriptionTagType.DecimalsList || Type == DescriptionTagType.IntegersList || Type == DescriptionTagType.TextList)
             || SelectedTag.TypeDefinition.DefaultValue != DefaultValue
             || ConstraintsAreChanged()
             || ValuesChanged();
    }

    /// <summary>
    /// Parses the form limits the same way SaveTag does, so a limit that SaveTag would leave unset
    /// also counts as no limit here. Example: clearing a stored max compares the stored value with
    /// null and reports a change.
    /// </summary>
    private bool ConstraintsAreChanged()
    {
      if (SelectedTag.TypeDefinition.Type == TagType.Decimal)
      {
        var constraints = SelectedTag?.TypeDefinition.Constraints as DecimalConstraints;
        // An empty or non-numeric limit field counts as no limit.
        var max = decimal.TryParse(MaximumValue?.ToString(), out var parsedMax) ? parsedMax : (decimal?) null;
        var min = decimal.TryParse(MinimumValue?.ToString(), out var parsedMin) ? parsedMin : (decimal?) null;

        return ConstraintIsChanged(constraints?.MaxValue, max) || ConstraintIsChanged(constraints?.MinValue, min);
      }
      else if (SelectedTag.TypeDefinition.Type == TagType.Integer)
      {
        var constraints = SelectedTag?.TypeDefinition.Constraints as IntegerConstraints;
        var max = int.TryParse(MaximumValue?.ToString(), out var parsedMax) ? parsedMax : (int?) null;
        var min = int.TryParse(MinimumValue?.ToString(), out var parsedMin) ? parsedMin : (int?) null;

        return ConstraintIsChanged(constraints?.MaxValue, max) || ConstraintIsChanged(constraints?.MinValue, min);
      }
      else if (SelectedTag.TypeDefinition.Type == TagType.String)
      {
        var constraints = SelectedTag?.TypeDefinition.Constraints as StringConstraints;

        // For text types only the input mask is compared.
        return ConstraintIsChanged(constraints?.Regex, InputMask);
      }

      // Any other stored value type reports no constraint change.
      return false;
    }

    /// <summary>
    /// Rows are compared by position. Reordering the rows, or changing a value, selectability or
    /// icon, counts as a change. A different row count returns early, before indexing.
    /// </summary>
    private bool ValuesChanged()
    {
      if (Type == DescriptionTagType.DecimalsList || Type == DescriptionTagType.IntegersList || Type == DescriptionTagType.TextList)
      {
        var values = SelectedTag.TypeDefinition.Values;
        // A null stored list counts as a count mismatch, so any form list differs from it.
        if (values?.Count != PickListValues.Count)
        {
          return true;
        }

        for (int i = 0; i < PickListValues.Count; i++)
        {
          var plValue = PickListValues[i];
          var updatePlValue = values[i];

          if (plValue.Value != updatePlValue.Value || plValue.IsSelectable != updatePlValue.Allow || plValue.Icon != updatePlValue.Icon)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Copies the form onto SelectedTag in place and then saves the tag asynchronously. When
    /// validation fails nothing is copied, so the tag object stays as it was loaded.
    /// </summary>
    private void SaveTag()
    {
      if (!Validate())
      {
        return;
      }

      // A null InternalName falls back to the display name as the descriptor id.
      SelectedTag.TagDescriptor.Id = InternalName ?? TagName;
      SelectedTag.TagDescriptor.DisplayName = TagName;
      SelectedTag.IsViewable = IsSeenInDetailPane;
      SelectedTag.IsQueryable = IsUsedInAdvancedSearch;
      SelectedTag.CanUseAsColumn = IsAddedAsAColumn;
      SelectedTag.IsEditable = IsSetOnCheckInDocument;
      SelectedTag.CanUseForFolder = IsSetWhenCreatingFolder;
      SelectedTag.MultipleOccurrenceAllowed = IsAllowMultipleOccurrences;
      SelectedTag.TypeDefinitionModel.Type = TagType;
      SelectedTag.TypeDefinitionModel.IsPicklist = Type == DescriptionTagType.DecimalsList || Type == DescriptionTagType.IntegersList || Type == DescriptionTagType.TextList;
      SelectedTag.TypeDefinitionModel.IsMultiline = DescriptionTagType.MultilineText ==Type;

      // Rows come from the typed list that matches the chosen Type. A non-list type clears the
      // stored rows and default.
      if (SelectedTag.TypeDefinition.IsPicklist)
      {
        if (Type == DescriptionTagType.DecimalsList)
        {
          SelectedTag.TypeDefinitionModel.Values = SavePickListValue(PickListDecimalValues);
        }

        if (Type == DescriptionTagType.IntegersList)
        {
          SelectedTag.TypeDefinitionModel.Values = SavePickListValue(PickListIntegerValues);
        }

        if (Type == DescriptionTagType.TextList)
        {
          SelectedTag.TypeDefinitionModel.Values = SavePickListValue(PickListStringValues);
        }

        SelectedTag.TypeDefinitionModel.DefaultValue = DefaultValue;
      }
      else
      {
        SelectedTag.TypeDefinitionModel.Values = null;
        SelectedTag.TypeDefinitionModel.DefaultValue = null;
      }

      // Limits are rebuilt only when at least one limit field has text, and when both are empty
      // any stored constraints are dropped. Example: an Integer tag with Min "5" and an empty Max
      // gets IntegerConstraints with only MinValue 5.
      if (!string.IsNullOrEmpty(MinimumValue?.ToString()) || !string.IsNullOrEmpty(MaximumValue?.ToString()))
      {
        if (SelectedTag.TypeDefinition.Type == TagType.Decimal)
        {
          // The editor has no resolution field, so a stored resolution is carried over. A limit
          // that is not a number is left unset.
          var constraints = new DecimalConstraints
          {
            Resolution = (SelectedTag.TypeDefinition.Constraints as DecimalConstraints)?.Resolution
          };

          if (decimal.TryParse(MinimumValue?.ToString(), out var minimum))
          {
            constraints.MinValue = minimum;
          }

          if (decimal.TryParse(MaximumValue?.ToString(), out var maximum))
          {
            constraints.MaxValue = maximum;
          }

          SelectedTag.TypeDefinitionModel.Constraints = constraints;
        }

        if (SelectedTag.TypeDefinition.Type == TagType.Integer)
        {
          var constraints = new IntegerConstraints();

          if (int.TryParse(MinimumValue?.ToString(), out var minimum))
          {
            constraints.MinValue = minimum;
          }

          if (int.TryParse(MaximumValue?.ToString(), out var maximum))
          {
            constraints.MaxValue = maximum;
          }

          SelectedTag.TypeDefinitionModel.Constraints = constraints;
        }
      }
      else
      {
        SelectedTag.TypeDefinitionModel.Constraints = null;
      }

      // Runs after the numeric branch, so a non-null mask replaces any constraints set above. For
      // types other than Text and MultilineText, the Type setter clears the mask when the type is
      // chosen.
      if (InputMask != null)
      {
        SelectedTag.TypeDefinitionModel.Constraints = new StringConstraints { Regex = InputMask };
      }

      SelectedTag.Sequence = Sequence;
      SelectedTag.ParentGroupName = ParentGroup;
      SelectedTag.Tooltip = QueryTooltip;

      // Saving runs off the caller's thread. A service call that throws is reported and leaves the
      // form as it was. The group refresh is published only on success.
      Task.Run(async () =>
      {
        SpinnerModel.IsBusy = true;
        // Shown while the service call runs and restored in finally.
        SaveButtonTitle = "Saving Tag";
        TagResult saveResult = null;
        try
        {
          saveResult = await tagService.SaveTag(SelectedTag);
        }
        catch (Exception ex)
        {
          dialogsService.Open(Dialog.LogoInformation, new InformationParameters
          {
            Title = CoreTerms.Common_Title_Warning,
            ButtonText = CoreTerms.Common_Button_OK,
            Text = ex.Message
          });
          return;
        }
        finally
        {
          SpinnerModel.IsBusy = false;
          SaveButtonTitle = CoreTerms.Common_Button_SaveTag;
          if (saveResult != null)
          {
            // Any non-null result, successful or not, leaves new-tag mode, enables delete and
            // disables save.
            NewTagSelected = false;
            IsDeleteEnabled = true;
            IsSaveEnabled = false;
            IsCancelVisible = true;
            NewTagSelected = false;
          }
          if (saveResult?.Success ?? false)
          {
            messageHub.Publish(new CommonChangeRequest() { Action = CommonAction.TagGroupChangeRequested });
          }
        }
        // Reached only if SaveTag did not throw, as the catch returns. A failure that reports the file as not accessible
        // shows the checked-out warning with the tag's file path.
        InformIfFileIsNotAccessible(saveResult, SelectedTag.Descriptor.FilePath);
      });
    }

    /// <summary>
    /// Deletion runs only from the confirmation's confirm callback, and cancelling does nothing.
    /// The callback has no catch, so a failing service call still clears the spinner in finally but
    /// skips the checked-out warning.
    /// </summary>
    private void DeleteTag()
    {
      dialogsService.Confirmation(new ConfirmationParameters
      {
        Title = CoreTerms.Common_Title_Warning,
        Text = CoreTerms.Common_Text_WantToDeleteThisTag,
        ConfirmCallback = async () =>
        {
          SpinnerDefaultModel.IsBusy = true;
          TagResult deleteResult = null;
          try
          {
            // The selectedTag field holds the same object as SelectedTag.
            deleteResult = await tagService.DeleteTag(selectedTag.TagDescriptor);
          }
          finally
          {
            if (deleteResult?.Success ?? false)
            {
              messageHub.Publish(new CommonChangeRequest() { Action = CommonAction.TagGroupChangeRequested });
            }

            // Uses SpinnerDefaultModel, not SpinnerModel, which the loads and save use.
            SpinnerDefaultModel.IsBusy = false;
          }
          InformIfFileIsNotAccessible(deleteResult, selectedTag.Descriptor.FilePath);
        },
        CancelCallback = () => { }
      });
    }

    /// <summary>
    /// Shows the checked-out warning only for a result that is present, unsuccessful and flagged as
    /// file not accessible. A null result shows nothing. The file name fills the placeholder in the
    /// localized message.
    /// </summary>
    private void InformIfFileIsNotAccessible(TagResult saveDeleteResult, string fileName)
    {
      if (saveDeleteResult != null && !saveDeleteResult.Success && saveDeleteResult.FileNotAccessible)
      {
        dialogsService.Open<InformationParameters>(Dialog.LogoInformation, new InformationParameters
        {
          Title = CoreTerms.Common_Title_Warning,
          ButtonText = CoreTerms.Common_Button_OK,
          Text = string.Format(CoreTerms.EditTagGroup_Text_ChecoutByAnotherAdmin, fileName)
        });
      }
    }

    /// <summary>
    /// Inserts an empty name at index 0 so the group list offers a blank choice, matching
    /// ParentGroup turning null into an empty string. It shares SpinnerModel with the icon load, so
    /// whichever of the two finishes first clears the busy flag.
    /// </summary>
    private void LoadGroups()
    {
      Task.Run(async () =>
      {
        SpinnerModel.IsBusy = true;
        try
        {
          var groups = await tagService.Groups();
          groups.Insert(0, "");
          Groups = new ObservableCollection<string>(groups);
        }
        finally
        {
          SpinnerModel.IsBusy = false;
        }
      });
    }

    /// <summary>
    /// Only pick-list duplicates are checked, against the tag's stored picklist flag and type,
    /// which SaveTag writes from the form only after this returns. duplicaedCount starts at 1, so a
    /// count above 1 means at least one repeat. Example: rows A, B, A give "A " followed by the
    /// localized text, and rows A, A, A give "A A ".
    /// </summary>
    private bool Validate()
    {
      if (SelectedTag == null)
      {
        return false;
      }

      var duplicatedValues = "";
      var duplicaedCount = 1;
      if (SelectedTag.TypeDefinition.IsPicklist)
      {
        if (SelectedTag.TypeDefinition.Type == TagType.String)
        {
          var sourceStr = new HashSet<string>();
          foreach (var value in PickListStringValues)
          {
            if (!sourceStr.Contains(value.Value))
            {
              sourceStr.Add(value.Value?.ToString());
            }
            else
            {
              duplicatedValues += value.Value + " ";
              duplicaedCount += 1;
            }
          }
        }

        if (SelectedTag.TypeDefinition.Type == TagType.Integer)
        {
          var sourceInteger = new HashSet<string>();
          foreach (var value in PickListIntegerValues)
          {
            if (!sourceInteger.Contains(value.Value))
            {
              sourceInteger.Add(value.Value?.ToString());
            }
            else
            {
              duplicatedValues += value.Value + " ";
              duplicaedCount += 1;
            }
          }
        }

        if (SelectedTag.TypeDefinition.Type == TagType.Decimal)
        {
          var sourceDecimal = new HashSet<string>();
          foreach (var value in PickListDecimalValues)
          {
            if (!sourceDecimal.Contains(value.Value))
            {
              sourceDecimal.Add(value.Value?.ToString());
            }
            else
            {
              duplicatedValues += value.Value + " ";
              duplicaedCount += 1;
            }
          }
        }
      }

      // The PickListValues error entry is set or removed, and the change is raised either way, so
      // an earlier duplicate message clears once the rows are unique.
      if (duplicaedCount > 1)
      {
        _validationErrors[nameof(PickListValues)] = new List<string> { duplicatedValues + CoreTerms.EditTag_Text_OccursMoreThanOnce };
        RaiseErrorsChanged(nameof(PickListValues));
      }
      else
      {
        _validationErrors.Remove(nameof(PickListValues));
        RaiseErrorsChanged(nameof(PickListValues));
      }

      // SaveTag goes on only when HasErrors is false after this update.
      return !HasErrors;
    }
  }
}
