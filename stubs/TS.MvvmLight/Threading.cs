// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: runs work on
// the UI thread's dispatcher.
using System;
using System.Windows;
using System.Windows.Threading;

namespace TS.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Takes the dispatcher of the calling (UI) thread.
        /// </summary>
        public static void Initialize()
        {
            if (UIDispatcher == null)
            {
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        private static Dispatcher Current => UIDispatcher ?? Application.Current?.Dispatcher;

        /// <summary>
        /// Runs the action on the UI thread and waits for it; on that thread or without one it
        /// runs at once.
        /// </summary>
        public static void SyncRunOnUI(Action action)
        {
            var dispatcher = Current;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static void AsyncRunOnUI(Action action)
        {
            var dispatcher = Current;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
