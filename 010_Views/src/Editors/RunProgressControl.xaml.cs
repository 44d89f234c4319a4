using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;

namespace Editors
{

    /// <summary>
    /// Shows a waiting state, or a completed state with a message and the time it completed
    /// </summary>
    internal sealed partial class StatusMessageControl : UserControl
    {
        /// <summary>
        /// True once completed
        /// </summary>
        private bool PrivateIsComplete;

        /// <summary>
        /// Last seen message
        /// </summary>
        private string PrivateMessageString = string.Empty;

        /// <summary>
        /// Completion time
        /// </summary>
        private DateTime PrivateRunCompleteTime;

        /// <summary>
        /// Message shown while not completed
        /// </summary>
        private string PrivateRunDescription;

        /// <summary>
        /// User asked to retry
        /// </summary>
        public event EventHandler RetryRequested;

        /// <summary>
        /// User asked to dismiss
        /// </summary>
        public event EventHandler DismissRequested;

        /// <summary>
        /// User asked to view the details
        /// </summary>
        public event EventHandler ViewDetailsRequested;

        /// <summary>
        /// Constructor
        /// </summary>
        public StatusMessageControl()
        {
            // Set before InitializeComponent; the default message is only a stored string, no
            // named control is used.
            this.DefaultMessage = this.Do_Localize(StringTable.Get(1647199320));
            this.InitializeComponent();
        }

        /// <summary>
        /// True if completed
        /// </summary>
        public bool GetIsComplete() { return this.PrivateIsComplete; }
        /// <summary>
        /// True if completed
        /// </summary>
        public void SetIsComplete(bool isComplete) { this.PrivateIsComplete = isComplete; }

        /// <summary>
        /// Get / Set the last seen message
        /// </summary>
        public string GetDetailText() { return this.PrivateMessageString; }
        /// <summary>
        /// Get / Set the last seen message
        /// </summary>
        public void SetDetailText(string message) { this.PrivateMessageString = message; }

        /// <summary>
        /// Get / Set the completion time
        /// </summary>
        public DateTime GetTimestamp() { return this.PrivateRunCompleteTime; }
        /// <summary>
        /// Get / Set the completion time
        /// </summary>
        public void SetTimestamp(DateTime runCompleteTime) { this.PrivateRunCompleteTime = runCompleteTime; }

        /// <summary>
        /// Message shown while not completed
        /// </summary>
        public string DefaultMessage
        {
            get { return this.PrivateRunDescription; }
            set { this.PrivateRunDescription = value; }
        }

        /// <summary>
        /// Update the message
        /// </summary>
        public void UpdateDisplay()
        {
            // Dismiss is offered only once complete, and the retry panel only while not complete;
            // the two are never both shown.
            WpfUtil.SetVisibility(this.GetIsComplete(), this.DismissButton);
            WpfUtil.SetVisibility(!this.GetIsComplete(), this.WaitPanel);
            if (!this.GetIsComplete())
            {
                this.MessageBlock.Text = this.DefaultMessage;
            }
            else
            {
                // With detail text the completed message includes it and the date; otherwise a
                // shorter form shows only the date.
                if (!string.IsNullOrEmpty(this.GetDetailText()))
                {
                    // Only the date part of the timestamp is shown, as a short date in the current
                    // culture.
                    this.MessageBlock.Text = string.Format(this.Do_Localize(StringTable.Get(1647199552)), this.GetDetailText(), this.GetTimestamp().ToShortDateString());
                }
                else
                {
                    this.MessageBlock.Text = string.Format(this.Do_Localize(StringTable.Get(1647199626)), this.GetTimestamp().ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Busy indicator shown or not
        /// </summary>
        public bool IsBusy
        {
            // Reports visible only when exactly Visible; Hidden and Collapsed both read as not
            // busy.
            get { return this.BusyOverlay.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, this.BusyOverlay); }
        }

        /// <summary>
        /// Is the retry button enabled
        /// </summary>
        public bool GetRetryEnabled()
        {
            return this.RetryButton.IsEnabled;
        }

        /// <summary>
        /// Enable or disable the retry button
        /// </summary>
        public void SetRetryEnabled(bool enabled)
        {
            this.RetryButton.IsEnabled = enabled;
        }

        private void ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseViewDetailsRequested(EventArgs.Empty);
        }

        private void DismissButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseDismissRequested(EventArgs.Empty);
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseRetryRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Lookup localized direct
        /// </summary>
        private string Do_Localize(string key)
        {
            return Localizer.Localize(this, key);
        }

        protected void RaiseRetryRequested(EventArgs args)
        {
            this.RetryRequested?.Invoke(this, args);
        }

        protected void RaiseDismissRequested(EventArgs args)
        {
            this.DismissRequested?.Invoke(this, args);
        }

        protected void RaiseViewDetailsRequested(EventArgs args)
        {
            this.ViewDetailsRequested?.Invoke(this, args);
        }
    }

}
