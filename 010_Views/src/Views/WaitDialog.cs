/*
 * A modal wait window showing a message, with a Cancel button only when a CancellationTokenSource
 * is passed in. StartAutoCloseTimer's tick either shows the dialog modally or closes it if
 * RequestClose came first. Cancel cancels the token, closes the window and then runs the
 * completion callback.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Views {
    sealed partial class WaitDialog {
        private Action _hiddenAction;
        private DispatcherTimer _showHideTimer;
        private bool _hideRequested;
        private readonly CancellationTokenSource _cts;

        public WaitDialog(string mes, Window owner, CancellationTokenSource cts = null) {
            Owner = owner;
            InitializeComponent();
            _cts = cts;
            MessageText.Text = mes;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(_cts != null, CancelButton);
        }

        public Action GetCompletionCallback() {
            return _hiddenAction;
        }

        public void SetCompletionCallback(Action action) {
            _hiddenAction = action;
        }

        private void ShowHide(object sender, EventArgs e) {
            // ShowDialog blocks until the dialog closes, so the timer is stopped before it.
            _showHideTimer.Stop();
            if (!_hideRequested) {
                ShowDialog();
            } else {
                Close();
            }
        }

        public void StartAutoCloseTimer(int interval) {
            _showHideTimer = ControlFactory.CreateTimer(interval, true, ShowHide);
        }

        public void RequestClose() {
            // The flag makes a later ShowHide close the window instead of showing it.
            _hideRequested = true;
            _showHideTimer?.Stop();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e) {
            Morph.Wpf.Common.Utils.WpfUtil.CenterOwner(this);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e) {
            _cts?.Cancel();
            Close();
            // The callback runs only on the cancel path, after the window has closed.
            GetCompletionCallback()?.Invoke();
        }
    }
}
