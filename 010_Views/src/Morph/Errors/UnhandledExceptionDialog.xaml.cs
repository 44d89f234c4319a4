/*
 * Shows a modal error window for an exception: the static entry point builds the dialog with a
 * title, message and exception, the Loaded handler turns the exception into a details text, and a
 * static flag records whether an instance is open. The flag is set when the window finishes
 * loading and cleared when it closes, so it covers only dialogs that actually appeared on screen.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Morph.CSContracts.Localization;
using Views;
/**
 * 
 * Morph.Errors (partial)
 * 
 * UnhandledExceptionDialog
 * 
 */
namespace Morph.Errors
{
    /// <summary>
    /// Interaction logic for UnhandledExceptionDialog.xaml
    /// </summary>
    internal partial class UnhandledExceptionDialog : DialogWindowBase
    {
        public string Message { get; set; } = string.Empty;

        public UnhandledExceptionDialog()
        {
            // If InitializeComponent or the icon conversion throws InvalidOperationException,
            // construction stops at that point without rethrowing, and the window is left without
            // the error icon.
            try
            {
                // After the XAML is loaded, the handle of the system error icon is converted into
                // a WPF bitmap at its native size and shown in imgIcon.
                InitializeComponent();

                // ----------------------------------------------------
                // Icon
                // ----------------------------------------------------

                imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                                                      SystemIcons.Error.Handle,
                                                      Int32Rect.Empty,
                                                      BitmapSizeOptions.FromEmptyOptions()
                                                      );
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        public Exception? Exception { get; set; } = null;


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            IsShown = false;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = Message;

            // The details are built in sections separated by blank lines: message, type and stack
            // trace, then the same three for the direct inner exception only; deeper nested inner
            // exceptions are not listed. When Exception is null the details text is left unset.
            if (Exception != null)
            {
                txtDetails.Text = Exception.Message + Environment.NewLine + Environment.NewLine;
                txtDetails.Text += LocalizeText("Type: ") + Exception.GetType() + Environment.NewLine + Environment.NewLine;
                txtDetails.Text += LocalizeText("Stack trace:") + Environment.NewLine + Environment.NewLine + Exception.StackTrace;
                if (Exception.InnerException != null)
                {
                    txtDetails.Text += Environment.NewLine + LocalizeText("Inner exception:") + Environment.NewLine + Environment.NewLine;
                    txtDetails.Text += Exception.InnerException.Message + Environment.NewLine + Environment.NewLine;
                    txtDetails.Text += LocalizeText("Type: ") + Exception.InnerException.GetType() + Environment.NewLine + Environment.NewLine;
                    txtDetails.Text += LocalizeText("Stack trace:") + Environment.NewLine + Environment.NewLine + Exception.InnerException.StackTrace;
                }
            }

            // Set only after the content is filled, and reset in OnClosed.
            IsShown = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        public static void ShowUnhandledExceptionDialog(Exception ex, string? title = null, string? message = null)
        {
            // ShowDialog blocks until the user closes the window; an InvalidOperationException
            // from creating or showing it is swallowed, so the caller gets neither a dialog nor an
            // exception.
            try
            {
                // Unblock the mouse if it was waiting for a long-running operation.
                System.Windows.Input.Mouse.OverrideCursor = null;

                // Owner is null, so the window is not tied to any other window; a null or empty
                // title or message falls back to a localized default text.
                var dlg = new UnhandledExceptionDialog
                {
                    Owner = null,
                    Title = string.IsNullOrEmpty(title) ? Localizer.Localize<UnhandledExceptionDialog>("Unhandled exception") : title,
                    Message = string.IsNullOrEmpty(message) ? Localizer.Localize<UnhandledExceptionDialog>("An inconsistency occurred in the application.") : message,
                    Exception = ex
                };

                dlg.ShowDialog();
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }


        /// <summary>
        /// Shows if the dialog is already shown to the user to prevent multiple instances to appear.
        /// </summary>
        public static bool IsShown { get; private set; } = false;

    }

}
