using System.Windows;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The message dialogs of the views.
    /// </summary>
    internal static partial class DialogService
    {
        /// <summary>
        /// Shows the error message in a message box, owned by the window that holds <paramref name="owner"/>
        /// (none when it is null).
        /// </summary>
        public static void ShowError(string message, DependencyObject owner)
        {
            MessageBoxUtil.ErrorMessageBox(message, null, owner == null ? null : Window.GetWindow(owner));
        }

        /// <summary>
        /// Shows the message in a message box, owned by the window that holds <paramref name="owner"/> (none when it
        /// is null).
        /// </summary>
        public static void ShowMessage(string message, DependencyObject owner)
        {
            MessageBoxUtil.InformationMessageBox(message, null, owner == null ? null : Window.GetWindow(owner));
        }
    }
}
