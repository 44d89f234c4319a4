/*
 * Copies text, or data in a named format, to the clipboard. On failure it passes the exception to
 * an optional callback and shows a localized error dialog owned by the window that holds the given
 * element.
 */
using System;
using System.Windows;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;

namespace Morph.Util
{
    internal static class ClipboardHelper
    {
        /// <summary>
        /// Receives the exception, a label naming the overload, and an empty string; when null,
        /// only the dialog is shown.
        /// </summary>
        public static Action<Exception, string, string> ExceptionHandlerCallback { get; set; }

        public static void Copy(string text, DependencyObject ownerObject)
        {
            // Stays null when no element is given or Window.GetWindow finds no window for it.
            Window ownerWindow = null;
            if (ownerObject != null)
            {
                ownerWindow = Window.GetWindow(ownerObject);
            }

            try
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            catch (Exception ex)
            {
                ExceptionHandlerCallback?.Invoke(ex, "Clipboard.Copy([text])", string.Empty);
                MessageDialogs.ShowError(string.Format(Localizer.Localize("BrowserWindow.CopyFailed"), ex.Message), ownerWindow);
            }
        }

        /// <summary>
        /// Works like the text overload, but takes a format name and an object of data.
        /// </summary>
        public static void Copy(string format, object data, DependencyObject ownerObject)
        {
            Window ownerWindow = null;
            if (ownerObject != null)
            {
                ownerWindow = Window.GetWindow(ownerObject);
            }

            try
            {
                WinFormsUtil.CopyToClipboard(format, data, 10, 10);
            }
            catch (Exception ex)
            {
                ExceptionHandlerCallback?.Invoke(ex, "Clipboard.Copy([format], [data])", string.Empty);
                MessageDialogs.ShowError(string.Format(Localizer.Localize("BrowserWindow.CopyFailed"), ex.Message), ownerWindow);
            }
        }
    }
}
