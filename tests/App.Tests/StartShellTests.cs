using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using TS.Language;
using Xunit;

namespace App.Tests
{
    [Collection("ScanState")]
    public class StartShellTests
    {
        /// <summary>
        /// The locator (resource "MainVM") configures the page routes from hidden tokens when the
        /// program starts; a token is no absolute URI, and that must not stop the start.
        /// </summary>
        [Fact]
        public void Locator_ConfiguresRoutesWithTokens_WithoutThrowing()
        {
            // The running program, not a designer (the designer check itself needs WPF).
            typeof(TS.MvvmLight.ViewModelBase).GetField("_isInDesignMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, (bool?)false);

            RuntimeHelpers.RunClassConstructor(typeof(App.MainViewModel2).TypeHandle);
        }

        /// <summary>
        /// The language chosen in the menu is the current one again after the next start's Init.
        /// </summary>
        [Fact]
        public void LanguageChoice_IsReadBackAtNextInit()
        {
            CultureInfo before = LanguageService.Instance.CurrentLanguage.Culture;
            CultureInfo chosen = new CultureInfo(before.Name == "de-DE" ? "fr-FR" : "de-DE");
            try
            {
                LanguageSettings.Instance.SwitchLanguage(new LanguageItemInfo(chosen));
                // The next start begins in the system language.
                CultureInfo.CurrentUICulture = before;
                LanguageSettings.Instance.InitLanguage();

                Assert.Equal(chosen.Name, LanguageService.Instance.CurrentLanguage.Culture.Name);
            }
            finally
            {
                // The program's handler, subscribed by InitLanguage, needs WPF: later tests change
                // the language without it.
                LanguageService.Instance.LanguageChanged -= (EventHandler<LanguageChangedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<LanguageChangedEventArgs>), LanguageSettings.Instance, "OnLanguageChanged");
                LanguageService.Instance.ChangeLanguage(before);
            }
        }
    }
}
