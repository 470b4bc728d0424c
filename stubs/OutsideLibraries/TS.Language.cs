// Stand-in for the maker's language library (TS.Language), which no registry serves. Its string
// tables are not in this repository: GetString returns its key. Cultures come from CultureInfo;
// the chosen one is kept in a file beside the program for the next start.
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
        /// The file beside the program that keeps the chosen culture's name for the next start.
        /// </summary>
        private static readonly string ChoiceFile = Path.Combine(AppContext.BaseDirectory, "Language.txt");

        /// <summary>
        /// Takes as languages the language kept by ChangeLanguage (the current one), the culture
        /// of the system and the files under the folder whose names are culture names ("de-DE.xaml").
        /// </summary>
        public void Init(string languageFolder, CultureInfo culture)
        {
            var cultures = new List<CultureInfo> { culture ?? CultureInfo.CurrentUICulture };
            try
            {
                cultures.Insert(0, CultureInfo.GetCultureInfo(File.ReadAllText(ChoiceFile).Trim(), true));
            }
            catch (Exception)
            {
            }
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
            Thread.CurrentThread.CurrentUICulture = CurrentLanguage.Culture;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentLanguage.Culture;
        }

        public void ChangeLanguage(CultureInfo culture)
        {
            var old = CurrentLanguage;
            CurrentLanguage = Languages.FirstOrDefault(l => l.Culture.LCID == culture.LCID) ?? new LanguageItemInfo(culture);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LanguageChanged?.Invoke(this, new LanguageChangedEventArgs(old, CurrentLanguage));
            File.WriteAllText(ChoiceFile, culture.Name);
        }

        public string GetString(string key)
        {
            return key;
        }
    }
}
