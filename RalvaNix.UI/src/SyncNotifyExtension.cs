using System;
using System.Windows;
using System.Windows.Threading;

namespace RalvaNix.UI
{
    /// <summary>
    /// Runs actions on the UI dispatcher
    /// </summary>
    public static class SyncNotifyExtension
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when already there, else queued, or waited for
        /// when synchronous. Queued by default, so a worker never blocks on a UI thread that waits
        /// for it.
        /// </summary>
        public static void InvokeInUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Normal, bool synchronous = false)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else if (synchronous)
            {
                dispatcher.Invoke(action, priority);
            }
            else
            {
                dispatcher.BeginInvoke(action, priority);
            }
        }
    }
}
