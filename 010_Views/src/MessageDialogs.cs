using Views;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Serilog;
using System;
using System.Windows;

/// <summary>
/// Contains methods for displaying the message boxes seen throughout the Morph program.
/// </summary>
internal static class MessageDialogs
{
    /// <summary>
    /// Represents if a message box is open.
    /// </summary>
    private static bool isContentControlDisabled;

    /// <summary>
    /// An event triggered as the message box is activated.
    /// </summary>
    private static System.EventHandler messageBoxActivateEvent;

    /// <summary>
    /// An event triggered as the message box is closed.
    /// </summary>
    private static System.EventHandler messageBoxCloseEvent;

    /// <summary>
    /// Gets a value indicating whether a message box is open.
    /// </summary>
    /// <returns>Returns true if a message box is open.</returns>
    public static bool GetDialogOpen()
    {
        // This is a single static flag shared by every caller and not a counter, so nested dialogs
        // clear it as soon as the inner one closes.
        return MessageDialogs.isContentControlDisabled;
    }

    /// <summary>
    /// Sets a value indicating whether a message box is open.
    /// </summary>
    /// <param name="value">A boolean representing the value to set.</param>
    public static void SetDialogOpen(bool value)
    {
        MessageDialogs.isContentControlDisabled = value;
    }

    /// <summary>
    /// Shows an information message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    public static void ShowInformation(string message)
    {
        ShowInformation(message, window: null);
        return;
    }

    /// <summary>
    /// Shows an information message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="dependObject">The object that owns the message box.</param>
    public static void ShowInformation(string message, DependencyObject dependObject)
    {
        // When there is no owner object the window stays null; the Window overload raises the open
        // and close events and sets the flag.
        Window window = null;
        if (dependObject != null)
        {
            window = Window.GetWindow(dependObject);
        }
        ShowInformation(message, window);
        return;
    }

    /// <summary>
    /// Shows an information message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="window">The object that owns the message box.</param>
    public static void ShowInformation(string message, Window window)
    {
        // Listeners are notified before the flag is set, and the flag is cleared before the close
        // event, so close handlers see it as false.
        RaiseMessageBoxActivate();
        SetDialogOpen(true);
        MessageBoxUtil.InformationMessageBox(message, null, window);
        SetDialogOpen(false);
        RaiseMessageBoxClose();
    }

    /// <summary>
    /// Shows an error message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    public static void ShowError(string message)
    {
        // The named argument picks the Window overload, which raises the open and close events.
        ShowError(message, window: null);
        return;
    }

    /// <summary>
    /// Shows an error message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="dependObject">The object that owns the message box.</param>
    public static void ShowError(string message, DependencyObject dependObject)
    {
        Window window = null;
        if (dependObject != null)
        {
            window = Window.GetWindow(dependObject);
        }
        ShowError(message, window);
        return;
    }

    /// <summary>
    /// Shows an error message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="window">The object that owns the message box.</param>
    public static void ShowError(string message, Window window)
    {
        RaiseMessageBoxActivate();
        SetDialogOpen(true);
        MessageBoxUtil.ErrorMessageBox(message, null, window);
        SetDialogOpen(false);
        RaiseMessageBoxClose();
    }

    /// <summary>
    /// Shows a yes or no message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    public static bool ConfirmYesNo(string message, DependencyObject dependObject)
    {
        Window window = null;
        if (dependObject != null)
        {
            window = Window.GetWindow(dependObject);
        }
        return ConfirmYesNo(message, window);
    }

    /// <summary>
    /// Shows a yes or no message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="window">The object that owns the message box.</param>
    public static bool ConfirmYesNo(string message, Window window)
    {
        RaiseMessageBoxActivate();
        SetDialogOpen(true);
        
        // The call blocks until the user answers, so the flag stays true for as long as the dialog
        // is open.
        bool result = MessageBoxUtil.YesNoMessageBox(message, null, window);
        
        SetDialogOpen(false);
        RaiseMessageBoxClose();
        return result;
    }

    /// <summary>
    /// Shows a yes, no, or cancel message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="window">The object that owns the message box.</param>
    /// <returns>A boolean nullable "true" represents yes, a "false" represents no, "null" represents cancel.</returns>
    public static bool? ConfirmYesNoCancel(string message, Window window)
    {
        RaiseMessageBoxActivate();
        SetDialogOpen(true);
        // A result of true means yes, false means no and null means cancel.
        bool? result = MessageBoxUtil.YesNoCancelMessageBox(message, null, window);
        SetDialogOpen(false);
        RaiseMessageBoxClose();
        return result;
    }

    /// <summary>
    /// Shows a yes, no, or cancel message box.
    /// </summary>
    /// <param name="message">The message string to be displayed.</param>
    /// <param name="dependObject">The object that owns the message box.</param>
    /// <returns>A boolean nullable "true" represents yes, a "false" represents no, "null" represents cancel.</returns>
    public static bool? ConfirmYesNoCancel(string message, DependencyObject dependObject)
    {
        Window window = null;
        if (dependObject != null)
        {
            window = Window.GetWindow(dependObject);
        }
        // The called overload clears the flag and raises the close event.
        return ConfirmYesNoCancel(message, window);
    }

    /// <summary>
    /// Shows an error message box for an exception.
    /// </summary>
    /// <param name="exception">The exception to be displayed.</param>
    public static void ShowException(Exception exception, DependencyObject? dependencyObject)
    {
        // An empty prefix means only the exception message is shown.
        ShowException(exception, string.Empty, dependencyObject);
    }

    /// <summary>
    /// Shows an error message box for an exception.
    /// </summary>
    /// <param name="exception">The exception to be displayed.</param>
    /// <param name="window">The object that owns the message box.</param>
    public static void ShowException(Exception exception, Window? window)
    {
        ShowException(exception, string.Empty, window);
    }

    /// <summary>
    /// Shows an error message box for an exception.
    /// </summary>
    /// <param name="exception">The exception to be displayed.</param>
    /// <param name="errorMessage">A message to display alongside the inner exception message.</param>
    /// <param name="dependObject">The object that owns the message box.</param>
    public static void ShowException(Exception exception, string errorMessage, DependencyObject? dependObject)
    {
        Window window = null;
        if (dependObject != null)
        {
            window = Window.GetWindow(dependObject);
        }
        ShowException(exception, errorMessage, window);
    }

    /// <summary>
    /// Shows an error message box for an exception.
    /// </summary>
    /// <param name="exception">The exception to be displayed.</param>
    /// <param name="errorMessage">A message to display alongside the inner exception message.</param>
    /// <param name="window">The object that owns the message box.</param>
    public static void ShowException(Exception exception, string errorMessage, Window? window)
    {
        // The open and close events are raised once around the error box shown below.
        RaiseMessageBoxActivate();
        SetDialogOpen(true);

        // The exception is flattened first, and only the message of the flattened exception is
        // shown.
        exception = HelperUtil.FlattenException(exception, null);
        string message = exception.Message;
        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            // The prefix is joined directly to the message with no separator, so the caller
            // supplies any spacing it needs.
            message = errorMessage + message;
        }
        MessageBoxUtil.ErrorMessageBox(message, null, window);

        SetDialogOpen(false);
        RaiseMessageBoxClose();
    }

    /// <summary>
    /// Adds a handler on activated message box.
    /// The event will be triggered when an error,
    /// info, or warning pops up.
    /// </summary>
    /// <param name="handler">An event handler.</param>
    public static void AddDialogOpening(System.EventHandler handler)
    {
        // This is a lock-free add: the combine and compare-exchange are retried until the field
        // still holds the delegate that was read.
        System.EventHandler eventHandler;
        System.EventHandler combinedHandler = MessageDialogs.messageBoxActivateEvent;
        do
        {
            eventHandler = combinedHandler;
            System.EventHandler combined = (System.EventHandler)Delegate.Combine(eventHandler, handler);
            combinedHandler = System.Threading.Interlocked.CompareExchange(ref MessageDialogs.messageBoxActivateEvent, combined, eventHandler);
        }
        while (combinedHandler != eventHandler);
    }

    /// <summary>
    /// Removes a handler on activated message box.
    /// </summary>
    /// <param name="handler">An event handler.</param>
    public static void RemoveDialogOpening(System.EventHandler handler)
    {
        // Removing a handler that was never added leaves the delegate as it was.
        System.EventHandler eventHandler;
        System.EventHandler combinedHandler = MessageDialogs.messageBoxActivateEvent;
        do
        {
            eventHandler = combinedHandler;
            System.EventHandler removed = (System.EventHandler)Delegate.Remove(eventHandler, handler);
            combinedHandler = System.Threading.Interlocked.CompareExchange(ref MessageDialogs.messageBoxActivateEvent, removed, eventHandler);
        }
        while (combinedHandler != eventHandler);
    }

    /// <summary>
    /// Adds a handler on message box close.
    /// The event will be triggered when an error,
    /// info, or warning closes.
    /// </summary>
    /// <param name="handler">An event handler.</param>
    public static void AddDialogClosing(System.EventHandler handler)
    {
        System.EventHandler eventHandler;
        System.EventHandler combinedHandler = MessageDialogs.messageBoxCloseEvent;
        do
        {
            eventHandler = combinedHandler;
            System.EventHandler combined = (System.EventHandler)Delegate.Combine(eventHandler, handler);
            combinedHandler = System.Threading.Interlocked.CompareExchange(ref MessageDialogs.messageBoxCloseEvent, combined, eventHandler);
        }
        while (combinedHandler != eventHandler);
    }

    /// <summary>
    /// Removes a handler on message box close.
    /// </summary>
    /// <param name="handler">An event handler.</param>
    public static void RemoveDialogClosing(System.EventHandler handler)
    {
        System.EventHandler eventHandler;
        System.EventHandler combinedHandler = MessageDialogs.messageBoxCloseEvent;
        do
        {
            eventHandler = combinedHandler;
            System.EventHandler removed = (System.EventHandler)Delegate.Remove(eventHandler, handler);
            combinedHandler = System.Threading.Interlocked.CompareExchange(ref MessageDialogs.messageBoxCloseEvent, removed, eventHandler);
        }
        while (combinedHandler != eventHandler);
    }

    private static void RaiseMessageBoxActivate()
    {
        // The sender is always null because the class is static.
        MessageDialogs.messageBoxActivateEvent?.Invoke(null, System.EventArgs.Empty);
    }

    private static void RaiseMessageBoxClose()
    {
        MessageDialogs.messageBoxCloseEvent?.Invoke(null, System.EventArgs.Empty);
    }
}
