/*
 * Shows or hides three bordered areas of the banner according to the flags passed to ShowMessage,
 * and turns clicks on its buttons into the Dismissed, Retried and DetailsRequested events, passing
 * the click's routed event args along.
 */
#nullable enable
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

namespace Views {
    // Banner that shows either an error line or a plain message, with optional action buttons
    internal sealed partial class MessageBanner : UserControl
    {
        public MessageBanner()
        {
            InitializeComponent();
        }

        public event EventHandler? Dismissed;
        public event EventHandler? Retried;
        public event EventHandler? DetailsRequested;

        private void OnDismissClick(object sender, RoutedEventArgs e)
        {
            RaiseDismissed(e);
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            RaiseRetried(e);
        }

        private void OnDetailsClick(object sender, RoutedEventArgs e)
        {
            RaiseDetailsRequested(e);
        }

        /// <summary>
        /// The three visibility calls run on both branches. With isError and showActions both true,
        /// the error and action areas show together, and the plain message area shows only when
        /// both flags are false.
        /// </summary>
        public void ShowMessage(bool isError, bool showActions, string message, bool? showHint)
        {
            WpfUtil.SetVisibility(showActions, new UIElement[] { ActionsBorder });
            WpfUtil.SetVisibility(isError, new UIElement[] { ErrorBorder });
            WpfUtil.SetVisibility(!showActions && !isError, new UIElement[] { MessageBorder });
            if (isError)
            {
                ErrorInput.Text = message;
                ErrorIcon.ToolTip = string.Format(Localizer.Localize(ResourceStrings.ResolveString(548506645)), message);
                // Returning here leaves MessageText and the hint's visibility as an earlier call
                // set them.
                return;
            }
            MessageText.Text = message;
            // A null showHint hides the hint, since GetValueOrDefault gives false.
            WpfUtil.SetVisibility(showHint.GetValueOrDefault(), new UIElement[] { HintText });
        }

        protected void RaiseDismissed(EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            Dismissed?.Invoke(this, e);
        }

        protected void RaiseRetried(EventArgs e)
        {
            Retried?.Invoke(this, e);
        }

        protected void RaiseDetailsRequested(EventArgs e)
        {
            DetailsRequested?.Invoke(this, e);
        }
    }
}
