/*
 * A progress dialog that can be shown after a delay and withdrawn before it ever appears.
 * ShowWithDelay starts a DispatcherTimer whose first tick stops it and then either shows the
 * window modally or closes it, depending on the _cancelShow flag. CancelShow sets that flag, stops
 * the timer and closes the window. When a CancellationTokenSource is supplied, a cancel button is
 * shown that signals the token, closes the window and raises Canceled.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using Morph.CSContracts.Util;


namespace Morph.Progress
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    internal partial class ProgressWindow : Window
    {
        #region Fields

        private DispatcherTimer _timer;
        /// <summary>
        /// Set only by CancelShow and never cleared, so a cancelled instance is not shown by its
        /// timer afterwards.
        /// </summary>
        private bool _cancelShow;
        private CancellationTokenSource _cts;

        #endregion // Fields

        #region Constructors

        public ProgressWindow(string message, Window owner, CancellationTokenSource cts = null)
        {
            // Owner is assigned before InitializeComponent; window_Loaded later centers the window
            // over that owner.
            Owner = owner;
            InitializeComponent();
            _cts = cts;

            ctlProgress.Text = message;
            WpfUtil.SetVisibility(_cts != null, btnCancel);
        }

        #endregion // Constructors

        #region EventHandlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.CenterOwner(this);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The token is cancelled before Canceled is raised, so handlers of Canceled, such as
            // ProgressManager's, run after cancellation has been signalled.
            if (_cts != null)
                _cts.Cancel();
            Close();
            OnCanceled(EventArgs.Empty);
        }

        #endregion // EventHandlers

        #region Timer

        /// <summary>
        /// The flag covers a cancel that arrived after the timer was queued; ShowDialog blocks, so
        /// the timer is stopped before it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Возможно, за пределами этого окна идет отмена вызова - проверяем
            if (!_cancelShow)
                ShowDialog();
            else
                Close();
        }

        public void ShowWithDelay(int delay)
        {
            // The interval is delay milliseconds, e.g. the default 500 gives a half-second wait.
            // The timer belongs to the current thread's dispatcher, so timer_Tick runs there and
            // can show the window directly.
            _timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, delay) };
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Start();
        }

        public void CancelShow()
        {
            _cancelShow = true;

            if (_timer != null)
                _timer.Stop();
            Close();
        }

        #endregion // Timer

        #region Events

        public event EventHandler Canceled;

        protected virtual void OnCanceled(EventArgs e)
        {
            if (Canceled != null)
                Canceled(this, e);
        }

        #endregion // Events
    }
}
