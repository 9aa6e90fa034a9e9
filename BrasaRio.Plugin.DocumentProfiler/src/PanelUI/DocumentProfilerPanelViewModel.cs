/*
 * Backs a panel that edits the tags of one document at a time and steps through the non-folder
 * items of its parent folder in name order. Host calls go through IPluginApi, mostly inside
 * background tasks. The loaded tags become an ObservableCollection of TagValue, and edits to it,
 * reported through ChangesWatcher, recompute whether saving is allowed. initialTagValues holds the
 * values as last loaded or saved and is the baseline for HasChanges, SaveProfile and ResetChanges.
 * ProfileNext moves on only when there are no unsaved changes, and it can carry the current tag
 * set and values onto the next document.
 */
namespace BrasaRio.Plugin.DocumentProfiler.PanelUI
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Linq;
   using System.Threading.Tasks;
   using System.Windows.Input;

   using Annotations;

   using Pipeline.AddInViews;
   using Pipeline.AddInViews.Models;

   using PluginControls.TagValuesEditor;

   public class DocumentProfilerPanelViewModel : INotifyPropertyChanged
   {
      private readonly IPluginApi api;
      /// <summary>
      /// Raises TagsChanged for the collection it is subscribed to; the TagValues setter keeps it
      /// pointed at the current collection.
      /// </summary>
      private readonly ChangesWatcher changesWatcher;
      private string documentName;
      private string parentFolderName;
      private ObservableCollection<TagValue> tagValues;
      private bool doApplyTagSet = true;
      private bool doApplyTagValues = true;
      private bool doOverwriteTagValues;
      private bool isSaveProfileEnabled;
      private bool isProfileNextEnabled;
      private bool isOverwriteTagValuesEnabled = true;
      private bool isProgressBusy;
      private NamedDescriptor document;
      /// <summary>
      /// Maps each tag id to its value as last loaded or saved; HasChanges and SaveProfile compare
      /// against it.
      /// </summary>
      private Dictionary<string, object> initialTagValues;
      private List<Tag> allTags;
      private ItemDescriptor parentFolder;
      /// <summary>
      /// Non-folder items of parentFolder sorted by name; ProfileNext walks this list by index.
      /// </summary>
      private List<NamedDescriptor> children;

      /// <summary>
      /// Lets the constructor start the async load. The constructor returns before loading
      /// finishes, so document, TagValues and the other loaded fields stay null until then.
      /// </summary>
      private event EventHandler PanelInitialization;

      public string DocumentName
      {
         get => documentName;
         set
         {
            documentName = value;
            OnPropertyChanged();
         }
      }

      public string ParentFolderName
      {
         get => parentFolderName;
         set
         {
            parentFolderName = value;
            OnPropertyChanged();
         }
      }

      public ObservableCollection<TagValue> TagValues
      {
         get => tagValues;
         set
         {
            // Moving the subscription stops edits in a replaced collection from updating the save
            // state.
            changesWatcher.Unsubscribe(tagValues);
            tagValues = value;
            changesWatcher.Subscribe(tagValues);
            OnPropertyChanged();
         }
      }

      public bool DoApplyTagSet
      {
         get => doApplyTagSet;
         set
         {
            doApplyTagSet = value;
            OnPropertyChanged();
         }
      }

      public bool DoApplyTagValues
      {
         get => doApplyTagValues;
         set
         {
            doApplyTagValues = value;
            // Overwriting only matters when values are carried over, so the overwrite option
            // follows this flag.
            IsOverwriteTagValuesEnabled = value;
            OnPropertyChanged();
         }
      }

      public bool DoOverwriteTagValues
      {
         get => doOverwriteTagValues;
         set
         {
            doOverwriteTagValues = value;
            OnPropertyChanged();
         }
      }

      public bool IsSaveProfileEnabled
      {
         get => isSaveProfileEnabled;
         set
         {
            isSaveProfileEnabled = value;
            OnPropertyChanged();
         }
      }

      public bool IsProfileNextEnabled
      {
         get => isProfileNextEnabled;
         set
         {
            isProfileNextEnabled = value;
            OnPropertyChanged();
         }
      }

      private bool IsOverwriteTagValuesEnabled
      {
         get => isOverwriteTagValuesEnabled;
         set
         {
            isOverwriteTagValuesEnabled = value;
            OnPropertyChanged();
         }
      }

      public bool IsProgressBusy
      {
         get => isProgressBusy;
         set
         {
            isProgressBusy = value;
            OnPropertyChanged();
         }
      }

      public ICommand AddTagCommand { get; }

      public ICommand ResetChangesCommand { get; }

      public ICommand SaveProfileCommand { get; }

      public ICommand ProfileNextCommand { get; }

      public DocumentProfilerPanelViewModel(IPluginApi api)
      {
         this.api = api;
         changesWatcher = new ChangesWatcher();
         AddTagCommand = new Command(arg => AddTags(), true);
         ResetChangesCommand = new Command(async arg => await ResetChanges(), true);
         SaveProfileCommand = new Command(async arg => await SaveProfile(), true);
         ProfileNextCommand = new Command(async arg => await ProfileNext(), true);

         // Every reported edit re-runs the full change check rather than simply enabling Save.
         changesWatcher.TagsChanged += (sender, args) => IsSaveProfileEnabled = HasChanges();
         // IsProgressBusy stays true for the whole load, including LoadDocumentTags.
         PanelInitialization += async (sender, args) =>
         {
            IsProgressBusy = true;
            await InitializePanel();
            IsProgressBusy = false;
         };

         PanelInitialization?.Invoke(this, null);
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      private async Task InitializePanel()
      {
         await Task.Run(() =>
         {
            allTags = api.AllTags();

            // Only the first selected item is profiled.
            document = api.SelectedItems()[0];
            parentFolder = api.GetParent(document);
            children = api
               .GetChildren(parentFolder)
               .Where(x => !x.IsFolder)
               .OrderBy(x => x.Name)
               .ToList();
         });

         DocumentName = document.Name;
         // Takes the last directory segment of the document path: a\b\doc.pdf gives a\b, then b.
         ParentFolderName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(document.Path));
         // Next is offered unless the document is the last sibling in name order.
         IsProfileNextEnabled = children.Last().Path != document.Path;
         await LoadDocumentTags();
      }

      private async Task LoadDocumentTags(List<Tag> previousTags = null, Dictionary<string, object> previousTagValues = null)
      {
         var tags = new List<Tag>();
         var values = new Dictionary<string, object>();
         await Task.Run(() =>
         {
            // Folder-defined tags are listed even when the document has no value for them.
            tags = api.ListDocumentTagDefinitionsForFolders(parentFolder);
            values = api.GetTags(document);
         });

         var tagValues = new Dictionary<string, TagValue>();
         foreach (var tag in tags)
         {
            // Dictionary.Add needs unique tag ids, so a repeated id in the folder definitions
            // would throw.
            tagValues.Add(tag.Id, new TagValue(tag));
         }

         foreach (var tagValuePair in values)
         {
            if (tagValues.ContainsKey(tagValuePair.Key))
            {
               tagValues[tagValuePair.Key].SetInitialValue(tagValuePair.Value);
               continue;
            }

            // Tag may not exist in the folder
            var tag = allTags.FirstOrDefault(x => x.Id == tagValuePair.Key);
            // Stored values whose tag id is not in allTags are dropped from the panel.
            if (tag != null)
            {
               tagValues.Add(tagValuePair.Key, new TagValue(tag, tagValuePair.Value));
            }
         }

         // The snapshot is taken before the carried-over settings below are applied, so anything
         // they add or fill counts as a change and enables Save.
         initialTagValues = tagValues.ToDictionary(x => x.Key, y => y.Value.Value);

         // Apply profiling settings

         if (previousTags != null)
         {
            // Carried-over tags that the new document lacks are added with no value.
            foreach (var tag in previousTags)
            {
               if (!tagValues.ContainsKey(tag.Id))
               {
                  tagValues.Add(tag.Id, new TagValue(tag));
               }
            }
         }

         if (previousTagValues != null)
         {
            foreach (var tagValuePair in previousTagValues)
            {
               if (tagValues.ContainsKey(tagValuePair.Key))
               {
                  // Without overwrite, only empty values are filled: a current "A" with a carried
                  // "B" stays "A", while a null or empty current value becomes "B". Keys absent
                  // from tagValues are skipped, so values carry over only for tags already present
                  // or added from previousTags.
                  if (!doOverwriteTagValues && !string.IsNullOrEmpty(tagValues[tagValuePair.Key].Value?.ToString())) continue;

                  tagValues[tagValuePair.Key].Value = tagValuePair.Value;
               }
            }
         }

         TagValues = new ObservableCollection<TagValue>(tagValues.Values);
         IsSaveProfileEnabled = HasChanges();
      }

      private void AddTags()
      {
         // The host picker receives the ids already listed; the returned ids are filtered again
         // below.
         var newTagIds = api.SelectTags(TagValues.Select(x => x.Tag.Id).ToList(), TagSelectionType.DocumentTags);
         foreach (var newTagId in newTagIds)
         {
            // Ignore tags that are already listed.
            if (TagValues.FirstOrDefault(x => x.Tag.Id == newTagId) != null) continue;

            var newTag = allTags.FirstOrDefault(x => x.Id == newTagId);
            // Ids not found in allTags are ignored.
            if (newTag != null) TagValues.Add(new TagValue(newTag));
         }
      }

      private async Task ResetChanges()
      {
         // Reloads the stored tags, then reapplies the snapshot's tags and values as carried-over
         // settings; with overwrite off, non-empty stored values win over the snapshot.
         await LoadDocumentTags(initialTagValues.Select(x => allTags.FirstOrDefault(y => y.Id == x.Key)).Where(x => x != null).ToList(), initialTagValues);
         // HasChanges could count the reapplied values as changes against the new baseline, so
         // Save is disabled explicitly.
         IsSaveProfileEnabled = false;
      }

      private async Task SaveProfile()
      {
         // Nothing is written while any value is invalid.
         if (TagValues.Any(x => !x.IsValueValid))
         {
            api.ShowMessage("Document Profiler", "Please, fix tags values to save.");
            return;
         }

         IsProgressBusy = true;

         // The dictionary is built on the calling thread before the background task reads it.
         var tagValuesDictionary = TagValues.ToDictionary(x => x.Tag.Id, y => y.Value);
         await Task.Run(() =>
         {
            // Tags in the baseline that are no longer listed are removed before the remaining
            // values are written.
            var toRemove = initialTagValues.Keys.Except(tagValuesDictionary.Keys).ToList();
            if (toRemove.Any())
            {
               api.RemoveTags(document, toRemove);
            }

            api.SetTags(document, tagValuesDictionary);
         });

         // Set new values as initial
         foreach (var value in TagValues)
         {
            value.ResetIsChanged();
         }
         // The saved dictionary becomes the new baseline, so HasChanges is false right after
         // saving.
         initialTagValues = tagValuesDictionary;
         IsSaveProfileEnabled = false;
         IsProgressBusy = false;
      }

      private async Task ProfileNext()
      {
         if (HasChanges())
         {
            api.ShowMessage("Document Profiler", "Please, save profile or reset changes to switch next document");
            return;
         }

         var index = children.FindIndex(x => x.Path == document.Path);
         // Advances to the next entry in the name-ordered list.
         document = children[++index];
         api.SelectItems(new List<ItemDescriptor> { document });
         DocumentName = document.Name;
         IsProfileNextEnabled = children.Last() != document;

         // These arguments are evaluated before LoadDocumentTags replaces TagValues, so they carry
         // the previous document's tags and values.
         await LoadDocumentTags(DoApplyTagSet ? TagValues.Select(x => x.Tag).ToList() : null,
            DoApplyTagValues ? TagValues.ToDictionary(x => x.Tag.Id, y => y.Value) : null);
      }

      private bool HasChanges()
      {
         // There are three checks: an edited value, a different tag count, or a baseline tag no
         // longer listed. With baseline {a, b} and list {a, c} and no edits, the count check
         // passes, but b is missing, so the result is true.
         if (TagValues.Any(x => x.IsValueChanged))
            return true;

         if (initialTagValues.Count != TagValues.Count)
            return true;

         foreach (var initialTagValue in initialTagValues)
         {
            if (TagValues.FirstOrDefault(x => x.Tag.Id == initialTagValue.Key) == null)
               return true;
         }

         return false;
      }
   }
}
