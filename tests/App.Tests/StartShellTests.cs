using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace App.Tests
{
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
    }
}
