/*
 * Keeps a DatePicker's Language in step with the app's current culture while the picker is loaded.
 * The language-changed handler is subscribed on Loaded and dropped on Unloaded, and it is also run
 * once at load so the current culture applies straight away.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using TS.Language;
using TS.MvvmLight.Interactivity;

namespace App
{
  // ReSharper disable InconsistentNaming DirectivesInMethod
  // ReSharper disable PossibleNullReferenceException
  public sealed class DatePickerLanguageBehavior : Behavior<DatePicker>
  {
    protected override void OnAttached()
    {
      base.AssociatedObject.Loaded += OnLoaded;
      base.AssociatedObject.Unloaded += OnUnloaded;
    }

    protected override void OnDetaching()
    {
      base.AssociatedObject.Loaded -= OnLoaded;
      base.AssociatedObject.Unloaded -= OnUnloaded;
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
    {
      // Removing before adding keeps a picker that is loaded more than once from collecting
      // duplicate subscriptions.
      LanguageSettings.Instance.RemoveLanguageChangedHandler(OnLanguageChanged);
      LanguageSettings.Instance.AddLanguageChangedHandler(OnLanguageChanged);
      // The handler ignores its arguments, so nulls are fine here.
      OnLanguageChanged(null, null);
    }

    private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
    {
      LanguageSettings.Instance.RemoveLanguageChangedHandler(OnLanguageChanged);
    }


    private void OnLanguageChanged(object sender, EventArgs args)
    {
      try
      {
        var culture = LanguageService.Instance.CurrentLanguage?.Culture;
        if (culture == null) return;
        // Stops when the culture has no tag or the picker already uses it (case-insensitive), so
        // the reassignment and date bump below happen only on a real change.
        if (culture.IetfLanguageTag == null
          || ((base.AssociatedObject.Language != null) && (base.AssociatedObject.Language.IetfLanguageTag != null)
            && base.AssociatedObject.Language.IetfLanguageTag.Equals(culture.IetfLanguageTag, StringComparison.OrdinalIgnoreCase)
            )
          ) return;
        base.AssociatedObject.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
        // Setting SelectedDate to now and back raises a change, so the chosen date is shown again
        // under the new language, and the original value, even null, is kept.
        var tsDate = base.AssociatedObject.SelectedDate;
        base.AssociatedObject.SelectedDate = DateTime.Now;
        base.AssociatedObject.SelectedDate = tsDate;
      }
      catch
      {
      }
    }
  }
}
