/*
 * Wraps the shared message box calls so that the rest of the application can tell when a message
 * box is up. Each public method raises MessageBoxShown, sets IsMessageBoxShown, blocks in
 * MessageBoxUtil until the user closes the box, then clears the flag and raises MessageBoxClosed.
 * Handlers therefore see the shown event before the box appears and the closed event after it is
 * gone. Results of the question boxes are passed back unchanged.
 */
using System;
using System.Windows;
using Morph.CSContracts.Util;

namespace Morph
{
    internal static class MessageBoxHelper
    {
        /// <summary>
        /// Occurs when the message box has been shown.
        /// </summary>
        public static event EventHandler? MessageBoxShown;

        /// <summary>
        /// Occurs when the message box has been closed.
        /// </summary>
        public static event EventHandler? MessageBoxClosed;

        public static bool IsMessageBoxShown { get; set; } = false;

        public static void InformationMessageBox(string message, Window? owner = null)
        {
            OnMessageBoxShown();
            IsMessageBoxShown = true;
            MessageBoxUtil.InformationMessageBox(message, null, owner);
            IsMessageBoxShown = false;
            OnMessageBoxClosed();
        }

        public static void ErrorMessageBox(string message)
        {
            // Calls the Window overload with no owner, so the box opens without an owner window.
            ErrorMessageBox(message, (Window)null);
        }

        public static void ErrorMessageBox(string message, DependencyObject ownerObject = null)
        {
            Window owner = null;
            // Window.GetWindow maps an element inside a window to that window. With no element
            // given, the box is shown without an owner.
            if (ownerObject != null)
                owner = Window.GetWindow(ownerObject);
            ErrorMessageBox(message, owner);
        }


        public static void ErrorMessageBox(string message, Window owner = null)
        {
            OnMessageBoxShown();
            IsMessageBoxShown = true;
            MessageBoxUtil.ErrorMessageBox(message, null, owner);
            IsMessageBoxShown = false;
            OnMessageBoxClosed();
        }

        public static bool YesNoMessageBox(string message, Window owner = null)
        {
            OnMessageBoxShown();
            IsMessageBoxShown = true;
            bool result = MessageBoxUtil.YesNoMessageBox(message, null, owner);
            IsMessageBoxShown = false;
            OnMessageBoxClosed();
            return result;
        }

        public static bool? YesNoCancelMessageBox(string message, Window owner = null)
        {
            OnMessageBoxShown();
            IsMessageBoxShown = true;
            var result= MessageBoxUtil.YesNoCancelMessageBox(message, null, owner);
            IsMessageBoxShown = false;
            OnMessageBoxClosed();
            return result;
        }

        private static void OnMessageBoxShown()
        {
            // The events are static and have no instance, so handlers receive a null sender.
            if (MessageBoxShown != null)
                MessageBoxShown(null, EventArgs.Empty);
        }

        private static void OnMessageBoxClosed()
        {
            if (MessageBoxClosed != null)
                MessageBoxClosed(null, EventArgs.Empty);
        }
    }
}
