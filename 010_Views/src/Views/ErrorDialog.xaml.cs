/*
 * Shows a modal error dialog: the header holds a message, and the details box lists an exception's
 * message, type and stack trace, plus those of one inner exception if there is one. ShowError
 * fills in the header text and the exception through the setters and then calls ShowDialog. The
 * Loaded handler reads those values only when the window loads, so they must be set before the
 * dialog is shown. Calls made from a non-STA thread are moved onto a new STA thread, because WPF
 * needs one to create a window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    internal sealed partial class ErrorDialog
    {
        private string _message;

        private Exception _ex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorDialog" /> class.
        /// </summary>
        public ErrorDialog() {
            try {
                InitializeComponent();
                Loaded += ( sender, e ) => {
                    HeaderLabel.Content = GetHeaderText();

                    // The details stay empty when no exception was set, and only the first level
                    // of InnerException is written; deeper inner exceptions are not followed.
                    if ( GetException() != null ) {
                        DetailsBox.Text = GetException().Message + StringUtil.NewLine;
                        DetailsBox.Text += "Exception Type : " + GetException().GetType() + StringUtil.NewLine;
                        DetailsBox.Text += "Stack Trace : " + GetException().StackTrace;
                        if ( GetException().InnerException != null ) {
                            DetailsBox.Text += "Inner Exception Information.";
                            DetailsBox.Text += GetException().InnerException.Message + StringUtil.NewLine;
                            DetailsBox.Text += "Exception Type : " + GetException().InnerException.GetType() + StringUtil.NewLine;
                            DetailsBox.Text += "Stack Trace : " + GetException().InnerException.StackTrace;
                        }
                    }
                };

                // Turns the handle of the system error icon into a WPF bitmap source for the image
                // element.
                ErrorIcon.Source = Imaging.CreateBitmapSourceFromHIcon( System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
            }
            catch ( InvalidOperationException ) {
            }
        }

        public string GetHeaderText() => _message;

        public void SetHeaderText( string value ) => _message = value;

        public Exception GetException() => _ex;

        public void SetException( Exception value ) => _ex = value;

        public static void ShowError( Exception ex, string title, string message ) {
            // A non-STA caller starts a new STA thread that calls this method again. It then
            // blocks on Join until the dialog on that thread is closed.
            if ( Thread.CurrentThread.GetApartmentState() != ApartmentState.STA ) {
                var thread = new Thread( () => ShowError( ex, title, message ) );
                thread.SetApartmentState( ApartmentState.STA );
                thread.Start();
                thread.Join();
                return;
            }
            try {
                var wnd = new ErrorDialog {
                    Owner = null
                };
                // A null or empty title or message falls back to the matching localized default
                // string.
                wnd.Title = string.IsNullOrEmpty( title ) ? Strings.UnhandledException : title;
                wnd.SetHeaderText( string.IsNullOrEmpty( message ) ? Strings.AnUnhandledExceptionHasOccured : message );
                wnd.SetException( ex );

                wnd.ShowDialog();
            }
            catch ( InvalidOperationException ) {
            }
        }

        /// <summary>
        /// Handles the Click event of the close button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOkClick( object sender, RoutedEventArgs e ) => Close();
    }
}
