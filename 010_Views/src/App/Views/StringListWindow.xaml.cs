using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Windows;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for StringListWindow.xaml
    /// </summary>
    internal sealed partial class StringListWindow : Window
    {
        /// <summary>
        /// The list of errors shown in the window.
        /// </summary>
        private List<string> _errors;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringListWindow"/> Window.
        /// </summary>
        public StringListWindow()
        {
            InitializeComponent();

            // Defaults the owner to the main window; ShowFailedWindow replaces it only when given
            // a non-null owner.
            Owner = AppShell.GetMainWindow();
            this.Icon = AppShell.GetApplicationIcon();
        }

        #endregion

        /// <summary>
        /// Gets the list of errors contained within the window.
        /// </summary>
        public List<string> GetErrors()
        {
            return _errors;
        }

        /// <summary>
        /// Sets the list of errors contained within the window.
        /// </summary>
        private void SetErrors(List<string> value)
        {
            _errors = value;
        }

        private void MorphClosing_UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.RemoveWindowMinimizeButton();
            // The list is bound once on Loaded, so SetErrors must run before the window is shown.
            // List<string> raises no change notifications, so later edits to it are not displayed.
            Errors_ItemsControl.ItemsSource = GetErrors();
        }

        private void CopyToClipboard_Button_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty list copies nothing and leaves the clipboard as it was.
            if (!GetErrors().IsListNullOrEmpty())
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var item in GetErrors())
                {
                    // One message per line, with a trailing line break after the last one.
                    sb.AppendLine(item);
                }

                ClipboardService.CopyToClipBoard(sb.ToString());
            }
        }

        #region Static Methods

        /// <summary>
        /// Shows a window with the given error messages.
        /// </summary>
        /// <param name="errors">A list of details containing various error messages.</param>
        /// <param name="owner">The System.Windows.Window owning the window.</param>
        public static void ShowFailedWindow(List<string> errors, Window owner)
        {
            var failedDialog = new StringListWindow();
            failedDialog.SetErrors(errors);

            var ownerLocal = owner;
            if (ownerLocal != null)
            {
                failedDialog.Owner = ownerLocal;
            }

            // Blocks until the user closes the dialog.
            failedDialog.ShowDialog();
        }

        #endregion
    }
}
