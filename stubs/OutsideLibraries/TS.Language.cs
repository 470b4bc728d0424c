// Stand-in for the maker's language library (TS.Language), which no registry serves. Its string
// tables are not in this repository: GetString returns its key. Cultures come from CultureInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace TS.Language
{
    public class LanguageItemInfo
    {
        public LanguageItemInfo(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public string Name => Culture.NativeName;
    }

    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(LanguageItemInfo oldValue, LanguageItemInfo newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public LanguageItemInfo OldValue { get; }

        public LanguageItemInfo NewValue { get; }
    }

    public class LanguageService
    {
        public static LanguageService Instance { get; } = new LanguageService();

        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

        public LanguageItemInfo CurrentLanguage { get; private set; } = new LanguageItemInfo(CultureInfo.CurrentUICulture);

        /// <summary>
        /// The languages found by Init; the current one at least.
        /// </summary>
        public List<LanguageItemInfo> Languages { get; private set; } = new List<LanguageItemInfo>();

        /// <summary>
        /// The current language as the program stores it: its two-letter name in capitals.
        /// </summary>
        public string RegLanName => CurrentLanguage.Culture.TwoLetterISOLanguageName.ToUpperInvariant();

        /// <summary>
        /// Takes as languages the files under the folder whose names are culture names
        /// ("de-DE.xaml"), and the culture of the system.
        /// </summary>
        public void Init(string languageFolder, CultureInfo culture)
        {
            var cultures = new List<CultureInfo> { culture ?? CultureInfo.CurrentUICulture };
            if (Directory.Exists(languageFolder))
            {
                foreach (var file in Directory.GetFiles(languageFolder))
                {
                    try
                    {
                        cultures.Add(CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file), true));
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
            }
            Languages = cultures.Distinct().Select(c => new LanguageItemInfo(c)).ToList();
            CurrentLanguage = Languages[0];
        }

        public void ChangeLanguage(CultureInfo culture)
        {
            var old = CurrentLanguage;
            CurrentLanguage = Languages.FirstOrDefault(l => l.Culture.LCID == culture.LCID) ?? new LanguageItemInfo(culture);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LanguageChanged?.Invoke(this, new LanguageChangedEventArgs(old, CurrentLanguage));
        }

        public string GetString(string key)
        {
            return key;
        }
    }
}
