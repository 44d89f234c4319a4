/*
 * Shows a modal error dialog with a message and, when an exception is supplied, its message, type
 * and stack trace, plus the same details for its direct inner exception. ShowError builds the
 * window and fills the title and message, using localized defaults when either argument is null or
 * empty. It then stores the exception and shows the window modally. The Loaded handler reads the
 * stored message and exception into the text controls, so SetMessage and SetException must run
 * before the window loads. An InvalidOperationException raised while building or showing the
 * window is swallowed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Views;

namespace AnalysisViews
{
    internal sealed partial class ExceptionWindow : DialogWindowBase
    {
        // ------------private members-------------
        private string      _formattedMessage = null;
        /// <summary>
        /// Read only by the Loaded handler; when it is null, the details box is left as the XAML
        /// defines it.
        /// </summary>
        private Exception   _exc = null;
        // ----------------------------------------


        // ---------------constructors-------------
        public ExceptionWindow()
        {
            // If setup throws InvalidOperationException, the constructor returns early, so the
            // steps after the failing one are skipped: hooking Loaded, setting the icon, or both.
            try
            {
                InitializeComponent();
                this.Loaded += this.ExceptionWindow_Loaded;
                // Turns the system error icon's handle into a WPF BitmapSource; Int32Rect.Empty
                // takes the whole icon rather than a sub-rectangle.
                IconImage.Source = Imaging.CreateBitmapSourceFromHIcon
                    (System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }
        // ----------------------------------------


        // ---------------public methods------------
        public string GetMessage ()
        {
            return _formattedMessage;
        }
        public void SetMessage (string value)
        {
            _formattedMessage = value;
        }
        public Exception GetException()
        {
            return _exc;
        }
        public void SetException (Exception value)
        {
            _exc = value;
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }
        // ==================event handlers==============
        private void ExceptionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton (this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton (this);

            // Reading the values here, not in the constructor, picks up whatever was set between
            // construction and ShowDialog.
            MessageBlock.Text = GetMessage();
            if (GetException() != null)
            {
                // Each part is appended to DetailsBox.Text in turn: the message, the type, the
                // stack-trace label and then the trace on its own line.
                DetailsBox.Text = GetException().Message + "\r\n";

                DetailsBox.Text += Res.ExceptionTypeColon + GetException().GetType()?.ToString() + "\r\n";
                DetailsBox.Text += Res.ExceptionStackTraceColon + "\r\n" + GetException().StackTrace;

                // Only one level is shown; an inner exception of the inner exception does not
                // appear.
                if (GetException().InnerException != null)
                {
                    DetailsBox.Text += "\r\n" + Res.ExceptionInnerException + "\r\n";

                    DetailsBox.Text += GetException().InnerException.Message + "\r\n";
                    DetailsBox.Text += Res.ExceptionTypeColon
                        + GetException().InnerException.GetType()?.ToString() + "\r\n";
                    DetailsBox.Text += Res.ExceptionStackTraceColon + "\r\n" + GetException().InnerException.StackTrace;
                }
            }
        }

        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        // -------------------------------------------
        
        
        // ---------------public methods--------------
        public static void ShowError (Exception exc, string header, string formatMessage)
        {
            try
            {
                // Resets any application-wide override cursor, such as a wait cursor, so the
                // pointer looks normal over the dialog.
                Mouse.OverrideCursor = null;
                // With no owner, the dialog is not tied to any open window.
                ExceptionWindow wnd = new ExceptionWindow()
                {
                    Owner = null
                };
                // A null or empty header falls back to the localized title, and the same rule
                // applies to the message below.
                wnd.Title = string.IsNullOrEmpty(header) ? Localize (Res.ERRORExceptionEncountered) : header;
                wnd.SetMessage (string.IsNullOrEmpty(formatMessage)
                                         ? Localize (Res.ERRORExceptionEncounteredDetails) : formatMessage);
                wnd.SetException(exc);

                // Blocks until the user closes the dialog.
                wnd.ShowDialog();
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }
        private static string Localize (string key)
        {
            // A null lookup result becomes an empty string, so the title and message are never set
            // to null here.
            return Localizer.Localize (key) ?? string.Empty;
        }
        // ----------------------------------------
    }
}
