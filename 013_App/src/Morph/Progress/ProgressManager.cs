/*
 * Keeps at most one progress window at a time in a static field and ties showing it to blocking
 * the rest of the app. ShowProgressWindow closes any previous window, blocks input on MainWindow
 * when it implements IAppMainWindow and calls the block callback. It then shows the new window
 * either after a delay or at once as a modal dialog. HideProgressWindow undoes these steps and
 * clears the field that IsInProgress reports on, and the window's cancel button leads there
 * through Canceled.
 */
using System;
using System.Windows;
using System.Threading;

namespace Morph.Progress
{
    internal static class ProgressManager
    {
        #region Fields

        /// <summary>
        /// Milliseconds handed to ProgressWindow.ShowWithDelay, so by default nothing appears for
        /// work that ends within half a second.
        /// </summary>
        private const int DefaultDelay = 500;
        private static ProgressWindow _wndProgress;

        #endregion // Fields

        #region Properties

        public static Window MainWindow { get; set; }

        public static Action BlockFloatingToolWindowsCallback { get; set; }

        public static Action UnblockFloatingToolWindowsCallback { get; set; }

        #endregion // Properties

        #region Public Methods

        public static void ShowProgressWindow(string message, CancellationTokenSource cts = null, Window owner = null, int delay = DefaultDelay)
        {
            if (_wndProgress != null)
                _wndProgress.CancelShow();

            if (MainWindow is IAppMainWindow)
                ((IAppMainWindow)MainWindow).BlockInput();

            if (BlockFloatingToolWindowsCallback != null)
                BlockFloatingToolWindowsCallback();

            if (owner == null)
                owner = MainWindow;

            _wndProgress = new ProgressWindow(message, owner, cts);
            _wndProgress.Canceled += (s, e) => { HideProgressWindow(); };
            // A delay of zero or less uses ShowDialog, which blocks this call until the window
            // closes. With a positive delay the call returns at once and the timer shows the
            // dialog later.
            if (delay > 0)
                _wndProgress.ShowWithDelay(delay);
            else
                _wndProgress.ShowDialog();
        }

        public static void HideProgressWindow()
        {
            if (MainWindow is IAppMainWindow)
                ((IAppMainWindow)MainWindow).UnblockInput();

            if (UnblockFloatingToolWindowsCallback != null)
                UnblockFloatingToolWindowsCallback();

            if (_wndProgress != null)
                _wndProgress.CancelShow();
            _wndProgress = null;
        }

        /// <summary>
        /// True from ShowProgressWindow until HideProgressWindow, even while a delayed window is
        /// not yet visible.
        /// </summary>
        public static bool IsInProgress
        {
            get { return _wndProgress != null; }
        }

        #endregion // Public Methods
    }
}
