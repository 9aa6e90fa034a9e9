/*
 * An observable collection that also watches each element's PropertyChanged event. Changes to
 * IsSelected or HighlightAppended are passed to PropertyChangedHandler for that single element.
 * Any other property change is reported as a collection Reset so that bound views refresh.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class ItemsChangeObservableCollection<T> : ObservableCollection<T>
    where T : class, INotifyPropertyChanged
  {
    public delegate void ItemPropertyChanged(T listViewItemElement);

    public ItemPropertyChanged PropertyChangedHandler { get; set; }

    /// <summary>
    /// Add, Remove and Replace keep subscriptions in step with the contents; Move and Reset change
    /// none.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add)
        RegisterPropertyChanged(e.NewItems);
      else if (e.Action == NotifyCollectionChangedAction.Remove)
        UnRegisterPropertyChanged(e.OldItems);
      else if (e.Action == NotifyCollectionChangedAction.Replace)
      {
        UnRegisterPropertyChanged(e.OldItems);
        RegisterPropertyChanged(e.NewItems);
      }

      base.OnCollectionChanged(e);
    }

    protected override void ClearItems()
    {
      // Unsubscribes before clearing, because the Reset notification raised by a clear carries no
      // old items to unregister.
      UnRegisterPropertyChanged(this);
      base.ClearItems();
    }

    private void RegisterPropertyChanged(IList items)
    {
      foreach (INotifyPropertyChanged item in items)
      {
        if (item != null)
          item.PropertyChanged += ItemPropertyChangedHandler;
      }
    }

    private void UnRegisterPropertyChanged(IList items)
    {
      foreach (INotifyPropertyChanged item in items)
      {
        if (item != null)
          item.PropertyChanged -= ItemPropertyChangedHandler;
      }
    }

    private void ItemPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ListViewItemElement.IsSelected) ||
          e.PropertyName == nameof(ListViewItemElement.HighlightAppended))
      {
        PropertyChangedHandler?.Invoke(sender as T);
      }
      else
      {
        // Calls the base method directly, skipping the subscription bookkeeping in the override
        // above.
        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
    }
  }
}
