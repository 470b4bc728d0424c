/*
 * Keeps the application's Light or Dark look in step with a stored mode. LoadTheme reads the saved
 * mode at startup and ApplyMode saves a new choice. Both turn the mode into a ThemeType, either
 * fixed or read from the user's registry, and pass it to ApplyTheme, which swaps the theme
 * resource dictionaries in the application's merged dictionaries. In FollowSystem mode a
 * UserPreferenceChanged handler restarts a 500 ms timer whose tick rereads the system setting and
 * applies it again. The single shared instance holds the mode, the applied theme and the timer.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SytaRel.Models;

namespace App
{
  public sealed partial class ThemeManager : BindBase
  {
    private static ThemeManager instance;
    private ThemeMode currentMode;
    private ThemeType curThemeType;
    private DispatcherTimer themeTimer;
    /// <summary>
    /// Registry value holding the saved mode as a number; ApplyMode writes to the same string-table
    /// entry directly.
    /// </summary>
    private readonly string themeModeKey = StringTable.dpy(2051079816);

    private ThemeManager()
    {
    }

    private static readonly object instanceLock = new object();

    public static ThemeManager Instance
    {
      get
      {
        // The lock is taken only while no instance exists, and the second null check inside it
        // stops two racing threads from each creating one.
        if (instance == null)
        {
          lock (instanceLock)
          {
            if (instance == null)
              instance = new ThemeManager();
          }
        }
        return instance;
      }
    }

    public ThemeMode CurrentMode
    {
      get => currentMode;
      set
      {
        if (currentMode == value)
          return;
        currentMode = value;
        RaisePropertyChanged(nameof (CurrentMode));
      }
    }

    public ThemeType CurThemeType
    {
      get => curThemeType;
      set
      {
        if (curThemeType == value)
          return;
        curThemeType = value;
        RaisePropertyChanged(nameof (CurThemeType));
      }
    }

    /// <summary>
    /// Stored mode defaults to 0 when no value is saved; FollowSystem follows the system setting and
    /// watches for changes, other modes fix Light or Dark.
    /// </summary>
    public void LoadTheme()
    {
      try
      {
        object value = RegistryStore.ReadValue<string>(themeModeKey);
        // A missing value gives mode 0. Stored text that is not an integer makes int.Parse throw,
        // and the empty catch then leaves no theme applied.
        int mode = value == null ? 0 : int.Parse(value.ToString());
        CurrentMode = (ThemeMode) mode;
        ThemeType themeType;
        if (CurrentMode == ThemeMode.FollowSystem)
        {
          StartWatchingTheme();
          themeType = ReadSystemTheme();
        }
        else
          themeType = CurrentMode != ThemeMode.Dark ? ThemeType.Light : ThemeType.Dark;
        ApplyTheme(themeType);
        AnalyticsReporter.ReportAppStart();
      }
      catch
      {
      }
    }

    public void ApplyMode(ThemeMode mode)
    {
      try
      {
        CurrentMode = mode;
        RegistryStore.WriteDwordValue<string>(StringTable.dpy(2051079816), (int) mode);
        ThemeType themeType;
        if (mode == ThemeMode.FollowSystem)
        {
          StartWatchingTheme();
          themeType = ReadSystemTheme();
        }
        else
        {
          // A fixed mode drops the system listener, so later system changes no longer override the
          // choice.
          UnsubscribeThemeEvents();
          themeType = mode != ThemeMode.Dark ? ThemeType.Light : ThemeType.Dark;
        }
        ApplyTheme(themeType);
        AnalyticsReporter.ReportAppStart();
      }
      catch
      {
      }
    }

    private void ApplyTheme(ThemeType themeType)
    {
      try
      {
        // An unchanged type returns at once, so repeated calls, such as a debounced tick while the
        // system setting stays the same, do not reload the dictionaries.
        if (themeType == CurThemeType)
          return;
        Collection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;
        string str = ThemeType.Dark == themeType ? StringTable.dpy(2051069910) : StringTable.dpy(2051069890);
        RemoveThemeDictionaries(mergedDictionaries);
        ResourceDictionary resourceDictionary1 = new ResourceDictionary();
        resourceDictionary1.Source = new Uri(StringTable.dpy(2051079747) + str + StringTable.dpy(2051079735), UriKind.Absolute);
        int index1 = 1;
        // Index 1 keeps the entry at index 0 ahead of the theme. If no dictionary remains after
        // removal, Insert throws, and the catch leaves CurThemeType unchanged.
        mergedDictionaries.Insert(index1, resourceDictionary1);
        ResourceDictionary resourceDictionary2 = new ResourceDictionary();
        resourceDictionary2.Source = new Uri(StringTable.dpy(2051079747) + str + StringTable.dpy(2051079681), UriKind.Absolute);
        int index2 = 2;
        mergedDictionaries.Insert(index2, resourceDictionary2);
        // Set only after both dictionaries are in place, so an earlier failure keeps the old value
        // and the next call tries again.
        CurThemeType = themeType;
        TaskbarProgress.PostRefresh();
      }
      catch
      {
      }
    }

    private void RemoveThemeDictionaries(Collection<ResourceDictionary> dictionaries)
    {
      Func<ResourceDictionary, bool> func = ThemeCache.cachedPredicate;
      if (func == null)
      {
        func = new Func<ResourceDictionary, bool>(ThemeCache.Instance.IsThemeDictionary);
        ThemeCache.cachedPredicate = func;
      }
      // ToList copies the matches first, because removing from the collection while the Where
      // query still enumerates it would throw.
      foreach (ResourceDictionary resourceDictionary in ((IEnumerable<ResourceDictionary>) dictionaries).Where<ResourceDictionary>(func).ToList<ResourceDictionary>())
        dictionaries.Remove(resourceDictionary);
    }

    private ThemeType ReadSystemTheme()
    {
      try
      {
        using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(StringTable.dpy(2051079699), false))
        {
          if (registryKey != null)
          {
            // Only an integer value counts: 1 means Light and any other integer means Dark. A
            // missing key or value, a non-integer value or an exception falls through to Light.
            object lightThemeValue = registryKey.GetValue(StringTable.dpy(2051080156));
            if (lightThemeValue is int)
              return (int) lightThemeValue == 1 ? ThemeType.Light : ThemeType.Dark;
          }
        }
      }
      catch
      {
      }
      return ThemeType.Light;
    }

    private void StartWatchingTheme()
    {
      try
      {
        UserPreferenceChangedEventHandler preferenceChangedEventHandler = OnUserPreferenceChanged;
        // Removing first means LoadTheme and ApplyMode can both call this without attaching the
        // handler twice, and removing an absent handler does nothing.
        SystemEvents.UserPreferenceChanged -= preferenceChangedEventHandler;
      }
      catch
      {
      }
      SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    private void UnsubscribeThemeEvents()
    {
      try
      {
        UserPreferenceChangedEventHandler preferenceChangedEventHandler = OnUserPreferenceChanged;
        SystemEvents.UserPreferenceChanged -= preferenceChangedEventHandler;
      }
      catch
      {
      }
    }

    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
      if (e.Category != UserPreferenceCategory.General)
        return;
      if (themeTimer == null)
      {
        themeTimer = new DispatcherTimer();
        themeTimer.Interval = TimeSpan.FromMilliseconds(500.0);
        themeTimer.IsEnabled = false;
        themeTimer.Tick += OnThemeTimerTick;
      }
      // Stop then Start restarts the 500 ms wait on each event. For example, events at 0, 200 and
      // 400 ms give one tick at about 900 ms.
      themeTimer.Stop();
      themeTimer.Start();
    }

    public void StopWatchingTheme()
    {
      UnsubscribeThemeEvents();
    }

    private void OnThemeTimerTick(object sender, EventArgs e)
    {
      // Stopping here makes each burst of events produce one reapply, not one every 500 ms.
      themeTimer.Stop();
      ThemeType themeType = ReadSystemTheme();
      ApplyTheme(themeType);
    }

    [Serializable]
    private sealed partial class ThemeCache
    {
      public static Func<ResourceDictionary, bool> cachedPredicate;
      public static readonly ThemeCache Instance = new ThemeCache();

      /// <summary>
      /// A theme dictionary is one loaded from the themes' folder, as ApplyTheme loads them.
      /// </summary>
      internal bool IsThemeDictionary(ResourceDictionary dictionary)
      {
        // Dictionaries without a Source, such as inline ones, never match and are kept; the prefix
        // test ignores case.
        return dictionary.Source != null && dictionary.Source.OriginalString.StartsWith(StringTable.dpy(2051079747), StringComparison.OrdinalIgnoreCase);
      }
    }
  }
}
