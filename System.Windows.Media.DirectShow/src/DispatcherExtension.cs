using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Dispatcher extensions
    /// </summary>
    internal static class DispatcherExtension
    {
        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it; what it throws is thrown
        /// here.
        /// </summary>
        public static void Invoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }

            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            done.WaitOne();
            if (error != null)
                throw error;
        }
    }
}
