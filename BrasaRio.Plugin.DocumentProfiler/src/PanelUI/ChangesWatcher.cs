/*
 * Collapses tag edits into one TagsChanged event. Subscribe hooks the collection and each TagValue
 * already in it. The collection handler then hooks or unhooks items as they are added or removed,
 * and Unsubscribe detaches the same handlers.
 */
namespace BrasaRio.Plugin.DocumentProfiler.PanelUI
{
   using System;
   using System.Collections.ObjectModel;
   using System.Collections.Specialized;
   using System.ComponentModel;

   using PluginControls.TagValuesEditor;

   /// <summary>
   /// Raises TagsChanged when a tag is added to or removed from the watched collection, or when
   /// the value of one of its tags changes.
   /// </summary>
   public class ChangesWatcher
   {
      public event EventHandler TagsChanged;

      /// <summary>
      /// A null collection is ignored. Calling Subscribe twice on one collection attaches the
      /// handlers twice, so each change then raises TagsChanged twice.
      /// </summary>
      public void Subscribe(ObservableCollection<TagValue> tagValues)
      {
         if (tagValues == null) return;

         tagValues.CollectionChanged += OnCollectionChanged;
         foreach (var tagValue in tagValues)
         {
            tagValue.PropertyChanged += OnTagValueChanged;
         }
      }

      public void Unsubscribe(ObservableCollection<TagValue> tagValues)
      {
         if (tagValues == null) return;

         tagValues.CollectionChanged -= OnCollectionChanged;
         foreach (var tagValue in tagValues)
         {
            tagValue.PropertyChanged -= OnTagValueChanged;
         }
      }

      /// <summary>
      /// Items are rehooked before the event is raised, so a listener reacting to TagsChanged
      /// already finds the new items tracked.
      /// </summary>
      private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
      {
         if (args.OldItems != null)
         {
            foreach (TagValue tagValue in args.OldItems)
            {
               tagValue.PropertyChanged -= OnTagValueChanged;
            }
         }

         if (args.NewItems != null)
         {
            foreach (TagValue tagValue in args.NewItems)
            {
               tagValue.PropertyChanged += OnTagValueChanged;
            }
         }

         TagsChanged?.Invoke(this, EventArgs.Empty);
      }

      private void OnTagValueChanged(object sender, PropertyChangedEventArgs args)
      {
         // Setting a TagValue's Value also raises IsValueChanged and IsValueValid. Filtering on
         // Value turns one set into exactly one TagsChanged. ResetIsChanged raises only
         // IsValueChanged, so it raises none.
         if (args.PropertyName == nameof(TagValue.Value))
         {
            TagsChanged?.Invoke(this, EventArgs.Empty);
         }
      }
   }
}
