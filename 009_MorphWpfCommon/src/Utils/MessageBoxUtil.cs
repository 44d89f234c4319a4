/*
 * Wraps MessageBox.Show for information, error, yes/no and yes/no/cancel prompts. Each method uses
 * the application's product name from AppUtil when the title is null or empty, and passes the
 * owner window only when one is given.
 */
using Morph.CSContracts;
using System.Windows;

namespace Morph.Wpf.Common.Utils
{
    public static class MessageBoxUtil
    {
        public static MessageBoxResult InformationMessageBox(string message, string title = null, Window owner = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = AppUtil.GetApplicationProductName();
            }

            if (owner == null)
            {
                return MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                return MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Errors are shown with the Warning icon, not the Error icon.
        /// </summary>
        public static MessageBoxResult ErrorMessageBox(string message, string title = null, Window owner = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = AppUtil.GetApplicationProductName();
            }

            if (owner == null)
            {
                return MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                return MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns true only for Yes. Any other result gives false.
        /// </summary>
        public static bool YesNoMessageBox(string message, string title = null, Window owner = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = AppUtil.GetApplicationProductName();
            }

            MessageBoxResult messageBoxResult = owner == null
                 ? MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question)
                 : MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return messageBoxResult == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Maps the choice to three states: Yes gives true, No gives false, and Cancel or any other
        /// result gives null, so callers must test for null to tell a cancel apart from a No.
        /// </summary>
        public static bool? YesNoCancelMessageBox(string message, string title = null, Window owner = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = AppUtil.GetApplicationProductName();
            }

            MessageBoxResult messageBoxResult = owner == null 
                 ? MessageBox.Show(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question)
                 : MessageBox.Show(owner, message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                return true;
            }
            if (messageBoxResult == MessageBoxResult.No)
            {
                return false;
            }

            return null;
        }
    }
}
