using System.Windows;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The message boxes of the views: each is owned by the window that holds the given element (none when it
    /// is null) and titled with the application's product name.
    /// </summary>
    internal static partial class MessageService
    {
        public static void ShowError(string message, DependencyObject owner = null)
        {
            MessageBoxUtil.ErrorMessageBox(message, null, OwnerWindow(owner));
        }

        public static void ShowWarning(string message, DependencyObject owner = null)
        {
            MessageBoxUtil.ErrorMessageBox(message, null, OwnerWindow(owner));
        }

        public static void ShowInfo(string message, DependencyObject owner = null)
        {
            MessageBoxUtil.InformationMessageBox(message, null, OwnerWindow(owner));
        }

        public static void ShowInformation(string message, DependencyObject owner = null)
        {
            MessageBoxUtil.InformationMessageBox(message, null, OwnerWindow(owner));
        }

        /// <summary>A yes/no question; true for Yes.</summary>
        public static bool Confirm(string question, DependencyObject owner = null)
        {
            return MessageBoxUtil.YesNoMessageBox(question, null, OwnerWindow(owner));
        }

        /// <summary>A yes/no/cancel question; null for Cancel.</summary>
        public static bool? AskYesNoCancel(string question, DependencyObject owner = null)
        {
            return MessageBoxUtil.YesNoCancelMessageBox(question, null, OwnerWindow(owner));
        }

        private static Window OwnerWindow(DependencyObject owner)
        {
            return owner == null ? null : owner as Window ?? Window.GetWindow(owner);
        }
    }
}
