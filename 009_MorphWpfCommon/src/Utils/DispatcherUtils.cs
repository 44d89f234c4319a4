using System.Windows.Threading;

namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// Helpers for pumping the current thread's dispatcher.
    /// </summary>
    public static class DispatcherUtils
    {
        /// <summary>
        /// Flushes the application event queue. For example, calling this 
        /// method after every row of data is processed in a long-running 
        /// function allows the app to continue painting windows and to 
        /// respond to user input, rather than hanging until the loop finishes.
        /// </summary>
        public static void DoEvents()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                // The exit callback is queued at Background priority, below input and rendering,
                // so PushFrame first processes all pending higher-priority work and then returns.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }
            catch
            {
                // Nothing to do if there is an error.
            }
        }

        private static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
    }
}
