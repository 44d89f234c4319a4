/*
 * Modal window that shows either a progress message or an error summary for one exception,
 * centered on its owner and with its close button removed once loaded. ShowProgress and ShowError
 * set _showError and then swap the visible panels. Only the error mode enables OK. Clicking OK
 * does not close the window. It raises OKEvent, which callers subscribe to through AddClosed.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace App.Views
{
    sealed partial class ErrorDialog : Window
    {
        public ErrorDialog(Window owner)
        {
            // The owner is set before InitializeComponent, so CenterOwner in OnInitialized has a
            // window to center on.
            this.Owner = owner;

            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            WpfUtil.CenterOwner(this);

            base.OnInitialized(e);
        }
        private void _onLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowCloseButton(this);
        }

        /// <summary>
        /// OK only notifies subscribers, so closing is left to them.
        /// </summary>
        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            RaiseDismissed(EventArgs.Empty);
        }

        /// <summary>
        /// Closes the dialog and then calls MainWindowLauncher.Launch with null.
        /// </summary>
        private void bCopyStateToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Close();

            MainWindowLauncher.Launch(null);
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #region helpers
        private void DisplayUpdatedComponents()
        {
            WpfUtil.SetVisibility(_showError, errorSummaryView, detailsStackPanel);
            WpfUtil.SetVisibility(!_showError, messagePanel);

            // In progress mode OK is disabled, so the message panel has no OK path.
            WpfUtil.EnableControls(_showError, okButton);
        }

        public void ShowProgress()
        {
            _showError = false;
            DisplayUpdatedComponents();
        }

        public void ShowError(Exception e)
        {
            errorSummaryView.SetMessage(AppContext.GetErrorReportMessage());
            errorSummaryView.SetReporter(AppContext.GetErrorReporter());
            // The exception is wrapped as a one-element Error array with a null second argument.
            errorSummaryView.SetErrors(new Error[] { new Error(e, null) });

            _showError = true;
            DisplayUpdatedComponents();
        }

        public bool? ShowProgressDialog()
        {
            ShowProgress();
            // ShowDialog blocks until the window closes and returns its DialogResult.
            return ShowDialog();
        }

        public bool? ShowErrorDialog(Exception e)
        {
            ShowError(e);
            return ShowDialog();
        }
        #endregion

        #region Closed event
        public void AddClosed(EventHandler e)
        {
            // Despite the name, this subscribes to OKEvent, which fires on OK clicks only and not
            // when Close runs.
            OKEvent += e;
        }

        public void RemoveClosed(EventHandler e)
        {
            OKEvent -= e;
        }

        protected void RaiseDismissed(EventArgs e)
        {
            OKEvent?.Invoke(this, e);
        }
        #endregion

        #region fields
        bool _showError;
        EventHandler OKEvent;
        #endregion
    }
}
