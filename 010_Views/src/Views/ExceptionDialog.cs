/*
 * Shows a modal error dialog with the system error icon, a message line and a details box holding
 * an exception's message, type and stack trace, plus those of its first inner exception.
 * ShowException creates the dialog, passes the description and exception through the setters, then
 * calls ShowDialog. OnLoaded reads both values only when the window's Loaded event fires, so they
 * must be set before the dialog is shown.
 */
namespace Views
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;


    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    internal sealed partial class ExceptionDialog : dje_q8G5VN9NETY5EHEDAKBK5TZDFTS_ejd
    {
        private string description;
        private Exception exception;

        public ExceptionDialog()
        {
            try
            {
                // Any InvalidOperationException from this block is swallowed by the catch below;
                // if it comes from InitializeComponent, the Loaded handler is never attached and
                // the dialog stays unfilled.
                InitializeComponent();

                Loaded += new RoutedEventHandler(OnLoaded);

                // Converts the system error icon's handle into a WPF bitmap for the icon image;
                // Int32Rect.Empty takes the whole icon.
                this.iconImage.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (InvalidOperationException)
            {
            }
        }

        public string GetDescription()
        {
            return this.description;
        }
        public void SetDescription(string value)
        {
            this.description = value;
        }

        public Exception GetException()
        {
            return this.exception;
        }
        public void SetException(Exception value)
        {
            this.exception = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.messageLabel.Content = this.GetDescription();

            // With a null exception only the message label is filled and the details box keeps its
            // initial text.
            if (this.GetException() != null)
            {
                this.detailsTextBox.Text = this.GetException().Message + ResourceStrings.Lookup(1419672697);
                this.detailsTextBox.Text += ResourceStrings.Lookup(1419737442) + this.GetException().GetType() + ResourceStrings.Lookup(1419672697);
                this.detailsTextBox.Text += ResourceStrings.Lookup(1419737467) + this.GetException().StackTrace;

                // Only the first inner exception is written out; anything deeper in the chain is
                // not shown.
                if (this.GetException().InnerException != null)
                {
                    this.detailsTextBox.Text += ResourceStrings.Lookup(1419737358);
                    this.detailsTextBox.Text += this.GetException().InnerException.Message + ResourceStrings.Lookup(1419672697);
                    this.detailsTextBox.Text += ResourceStrings.Lookup(1419737442) + this.GetException().InnerException.GetType() + ResourceStrings.Lookup(1419672697);
                    this.detailsTextBox.Text += ResourceStrings.Lookup(1419737467) + this.GetException().InnerException.StackTrace;
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs args)
        {
            this.Close();
        }

        public static void ShowException(Exception exception, string title, string description)
        {
            try
            {
                ExceptionDialog dialog = new ExceptionDialog();
                // A null owner leaves the dialog unattached to any parent window.
                dialog.Owner = null;
                // A null or empty title or description falls back to a looked-up default string,
                // while a null exception is passed on as is.
                dialog.Title = string.IsNullOrEmpty(title) ? ResourceStrings.Lookup(1419737385) : title;
                dialog.SetDescription(string.IsNullOrEmpty(description) ? ResourceStrings.Lookup(1419737537) : description);
                dialog.SetException(exception);
                // ShowDialog blocks until the window closes; an InvalidOperationException from
                // construction or showing is caught, and the call returns without reporting it.
                dialog.ShowDialog();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
