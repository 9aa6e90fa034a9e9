using System;
using System.Collections.Generic;
using BrasaRio.Client.Core;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    /// <summary>
    /// Modifies tag values - DO NOT CONFUSE WITH AddTagsViewModel, which actually adds the tags
    /// to the folder or object. This just displays the current values of tags on the folder
    /// or object.
    /// </summary>
    public class UpdateTagValuesViewModel : BaseDialogViewModel
    {
        public UpdateTagValuesViewModel(SpinnerViewModel spinnerModel, 
            IPreferencesService preferencesService, 
            ICommandProvider commandProvider,
            IDialogsService dialogsService,
            TagValueHelper tagValueHelper, 
            IMessageHub messageHub, 
            ITagsService tagsService,
            IFoldersService foldersService)
        {
            this.tagValueHelper = tagValueHelper;
            this.tagsService = tagsService;
            this.foldersService = foldersService;
            this.preferencesService = preferencesService;
            SpinnerModel = spinnerModel;
            Tags = new ObservableCollection<ObjectTagValue>();

            // The dialog gets the current tag ids as existing and the required ones separately,
            // and hands its chosen list back through AddAndRemoveTags.
            AddTags = commandProvider.CreateRelayCommand(p => true, p =>
            {
                dialogsService.Open<AddTagsParameters>(Models.Dialog.AddTags,
                    new AddTagsParameters
                    {
                        ActionType = this.AddActionType,
                        ExistingTagIds = Tags.Select(t => t.Id).ToList(),
                        RequiredTagIds = Tags.Where(t => t.IsRequired).Select(t => t.Id).ToList(),
                        AddCallback = async list => { await this.AddAndRemoveTags(list); }
                    });
            });
            // A tag group change reloads AllTags right away, so the next add or remove works
            // against the new set instead of the cached list.
            var cr = messageHub.Messages<CommonChangeRequest>().Where(m =>
                m.Action == CommonAction.TagGroupChangeRequested).Subscribe(async e => { await LoadAllTags(); });
            RegisterForDispose(cr);

            // Preferences load off the constructor so construction does not wait on the service;
            // until the load finishes MultilineHeight stays 0.
            Task.Run(async () => { await this.LoadPreferences(); this.SetMaxHeight(); });
            var pcr = messageHub.Messages<CommonChangeRequest>().Where(m =>
                m.Action == CommonAction.PreferencesChangeRequested).Subscribe(async e =>
            {
                await this.LoadPreferences();
                this.SetMaxHeight();
            });
            RegisterForDispose(pcr);

            RemoveTag = commandProvider.CreateRelayCommand(a =>
            {
                RemoveSelectedTag();
            });

        }

        private int multiLineHeight;
        private bool isViewValid;
        private ObservableCollection<ObjectTagValue> tags;
        public bool IsNotEmpty = false;
        private readonly TagValueHelper tagValueHelper;
        private readonly ITagsService tagsService;
        private readonly IPreferencesService preferencesService;
        private readonly IFoldersService foldersService;

        /// <summary>
        /// Current list of tags and their values.
        /// </summary>
        public ObservableCollection<ObjectTagValue> Tags
        {
            get => tags;
            set
            {
                tags = value;
                OnNotifyPropertyChanged(nameof(Tags));
                SetMaxHeight();
            }
        }

        /// <summary>
        /// The preferences set height for multi-line textboxes
        /// </summary>
        public int MultilineHeight
        {
            get => multiLineHeight;
            set
            {
                multiLineHeight = value;
                OnNotifyPropertyChanged(nameof(MultilineHeight));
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

        public SpinnerViewModel SpinnerModel { get; set; }

        /// <summary>
        /// List of all tags for this connection (not just "available" tags)
        /// </summary>
        public List<ITag> AllTags { get; set; }

        /// <summary>
        /// Used only to load available template VALUES. We don't need all the data on all the templates,
        /// just their labels and values.
        /// </summary>
        public List<PickListValue> TemplatePicklistValues { get; set; }
        public ICommand AddTags { get; set; }
        public ICommand RemoveTag { get; set; }

        public AddTagsActionType AddActionType { get; set; }

        /// <summary>
        /// Sets the max height of all multi-line fields.
        /// 
        /// There seems to be no way in WPF to make a multi-line text box autosize to the 
        /// height of the content inside itself, or else autosize to a certain number of lines
        /// and then scroll. Other UI frameworks don't seem to have this problem.
        /// 
        /// The simplest solution seemed to be to hard-code this per the instructions
        /// that only no more than the set number of lines can be entered.
        /// </summary>
        public void SetMaxHeight()
        {
            // Only multi-line entries take the shared height; single-line ones keep their own.
            foreach (var tv in this.Tags)
            {
                if (tv.IsMultiline) tv.MultilineHeight = MultilineHeight;
            }
        }

        /// <summary>
        /// Loads the preferences - mostly the maximum number of lines - so that
        /// we can set the height on all multi-line fields in the view.
        /// </summary>
        /// <returns></returns>
        private async Task LoadPreferences()
        {
            var preferences = await preferencesService.Load();
            // Example: MaximumLines 4 gives 4 * 17 = 68; zero or a negative value falls back to
            // 25.
            MultilineHeight = preferences.MaximumLines > 0 ? preferences.MaximumLines * 17 : 25; // 17 is standard WPF line height, 25 is breakpoint for single liners
        }

        private async Task LoadAllTags()
        {
            AllTags = await tagsService.AllTags();
        }


        /// <summary>
        /// Load available values for template picklist tags.
        /// </summary>
        /// <returns></returns>
        private async Task LoadTemplateValues()
        {
            var templates = await foldersService.AllTemplates();
            // A null template list from the server becomes an empty list, so
            // LoadTemplateValuesIfNeeded does not fetch again on the next call.
            TemplatePicklistValues = templates?.Select(t => new PickListValue
            {
                Title = t.DisplayName,
                Value = t.DisplayName
            }).ToList() ?? new List<PickListValue>();
        }

        /// <summary>
        /// Adds and/or removes tags and values based upon a list of Ids
        /// passed by AddTagsViewModel - this is the "callback" routine
        /// for AddTagsViewModel.
        /// </summary>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        private async Task AddAndRemoveTags(List<string> tagIds)
        {
            // Both lookups must be loaded before the helper runs, since it reads AllTags and
            // TemplatePicklistValues.
            await LoadAllTagsIfNeeded();
            await LoadTemplateValuesIfNeeded();
            this.tagValueHelper.AddRemoveTags(tagIds, this.AllTags, TemplatePicklistValues, Tags, false, IsNotEmpty);
            // Tags the helper has just added need the multi-line height applied here.
            this.SetMaxHeight();
        }

        /// <summary>
        /// Loads all available tag templates from the server
        /// </summary>
        /// <returns></returns>
        private async Task LoadAllTagsIfNeeded()
        {
            // A null list means not loaded yet; an empty list from the service counts as loaded
            // and is not fetched again.
            if (AllTags == null)
            {
                this.SpinnerModel.IsBusy = true;
                try
                {
                    await LoadAllTags();
                }
                finally
                {
                    // The spinner is cleared in finally so a failed load does not leave it busy.
                    this.SpinnerModel.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Used only for template tag types, this loads available values for that tag from the server.
        /// </summary>
        /// <returns></returns>
        private async Task LoadTemplateValuesIfNeeded()
        {
            if (TemplatePicklistValues == null)
            {
                this.SpinnerModel.IsBusy = true;
                try
                {
                    await LoadTemplateValues();
                }
                finally
                {
                    this.SpinnerModel.IsBusy = false;
                }
            }
        }

        private ObjectTagValue selectedItem;
        public ObjectTagValue SelectedItem
        {
            get => selectedItem;
            set { selectedItem = value; 
                OnNotifyPropertyChanged(nameof(SelectedItem)); }
        }


        /// <summary>
        /// Removes the highlighted tag and value from the UI
        /// </summary>
        private void RemoveSelectedTag()
        {
            // With nothing selected, SelectedItem is null and Remove just returns false, leaving
            // the list as it is.
            Tags.Remove(SelectedItem);
        }

    }
}
