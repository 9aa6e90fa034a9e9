/*
 * Declares two attached properties for date pickers: an international-format flag with a plain
 * getter and setter, and a list of blackout ranges. Setting the blackout list runs a callback that
 * adds each range, plus every date before today, to the picker's BlackoutDates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Helpers
{
  public class DatePickerHelper
  {
    public static readonly DependencyProperty IsInternationalFormatProperty =
      DependencyProperty.RegisterAttached("IsInternationalFormat", typeof(bool), typeof(DatePickerHelper), new PropertyMetadata(false));

    /// <summary>
    /// The target is typed as object rather than DependencyObject, so the cast fails at run time
    /// for any target that isn't one.
    /// </summary>
    public static void SetIsInternationalFormat(object dp, bool value)
    {
      ((DependencyObject)dp).SetValue(DatePickerHelper.IsInternationalFormatProperty, value);
    }

    public static bool GetIsInternationalFormat(object dp)
    {
      return (bool)((DependencyObject)dp).GetValue(DatePickerHelper.IsInternationalFormatProperty);
    }

    public static List<KeyValuePair<DateTime, DateTime>> GetBlackOutDates(DependencyObject obj)
    {
      return (List<KeyValuePair<DateTime, DateTime>>)obj.GetValue(BlackOutDatesProperty);
    }

    public static void SetBlackOutDates(DependencyObject obj, List<KeyValuePair<DateTime, DateTime>> value)
    {
      obj.SetValue(BlackOutDatesProperty, value);
    }

    public static readonly DependencyProperty BlackOutDatesProperty =
      DependencyProperty.RegisterAttached("BlackOutDates", typeof(List<KeyValuePair<DateTime, DateTime>>), typeof(DatePickerHelper),
                                          new PropertyMetadata(null, new PropertyChangedCallback(OnBlackOutDatesChanged)));

    /// <summary>
    /// Each pair's Key is the start and its Value the end of a blocked range; for example (1 March,
    /// 5 March) blocks those five days. Ranges are added to whatever the picker already holds and
    /// are not removed here.
    /// </summary>
    static void OnBlackOutDatesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      DatePicker dp = sender as DatePicker;
      List<KeyValuePair<DateTime, DateTime>> items = (List<KeyValuePair<DateTime, DateTime>>)e.NewValue;

      // A null list counts as empty, so dates in the past are still blacked out.
      foreach (var item in items ?? new List<KeyValuePair<DateTime, DateTime>>())
      {
        dp.BlackoutDates.Add(new CalendarDateRange(item.Key, item.Value));
      }

      dp.BlackoutDates.AddDatesInPast();
    }
  }
}
