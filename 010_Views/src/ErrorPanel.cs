/*
 * Builds the error panel's extra rows from an Error and offers its exception details for copying.
 * ExtendLayout picks what to add from the view kind and the error's type: inner-exception
 * messages, a licence or call-error control, or a button that raises the panel's error event with
 * the active project. The licence view type is one static value shared by every panel, and it must
 * be set before ExtendLayout runs for a LicenseError to get its control. Handlers subscribe
 * through AddErrorHandler and are called by RaiseError.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using InputState = Morph.CSContracts.InputState;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Views;

#pragma warning disable CS0628
internal sealed class ErrorPanel : RuntimeEventPanelBase

{
    private const int ERROR_IMAGE_RESOURCE_NO = 548539491;

    /// <summary>
    /// Shared by all panels; while it is null, a LicenseError is not treated as a licence control
    /// at all.
    /// </summary>
    private static Type? licenseViewType;


    /// <summary>
    /// Combined delegate for the error event; it is changed only by the compare-and-swap loops in
    /// AddErrorHandler and RemoveErrorHandler.
    /// </summary>
    ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>>? apply;


    public ErrorPanel(Error pError, ErrorDisplayTarget type, Morph.CSContracts.Project project, string errorMessage) : base(
        pError, type, project, errorMessage)
    {
    }

    public static Type? GetLicenseViewType()
    {
        return licenseViewType;
    }

    public static void SetLicenseViewType(Type? type)
    {
        licenseViewType = type;
    }

    public Error? CurrentError()
    {
        return GetErrorEvent() as Error;
    }


    protected override ImageSource GetIcon()
    {
        return ResourceLoader.GetImage(ResourceStrings.ResolveString(ERROR_IMAGE_RESOURCE_NO));
    }


    /// <summary>
    /// Rows are appended one at a time, and each control goes into the row just added
    /// (RowDefinitions.Count - 1), so the rows appear in the order of the steps below.
    /// </summary>
    protected override void ExtendLayout(Grid grid)
    {
        if (CurrentError() == null) return;

        //Fehlermeldung hinzufügen
        if (GetViewKind() != ErrorDisplayTarget.Sidebar)
        {
            if (CurrentError().InnerException != null)
            {
                var errorText = CurrentError().InnerException;
                // Walks the whole inner-exception chain and adds one text row per level, so an
                // error with two nested inner exceptions gets two rows.
                while (errorText != null)
                {
                    grid.AddGridRow();

                    ControlFactory.CreateTextBlock(errorText.Message, new Thickness(5, 7, 5, 5), HorizontalAlignment.Stretch,
                            VerticalAlignment.Top, true, true, false, null, null)
                        .AddToGrid(grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
                    errorText = errorText.InnerException;
                }
        }
        }


        // In the sidebar a button takes the place of the inline control.
        if (isLicenceControl(CurrentError()))
        {
            if (GetViewKind() != ErrorDisplayTarget.Sidebar)
            {
               
                grid.AddGridRow();
                var c = CreateLicenceControl(CurrentError());
                c.Margin = new Thickness(5);

                c.AddToGrid(grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
            }
            else
            {
                addLicenceWindowConrol(grid);
            }
        }

        // Sidebar errors with an inner exception also get the button, because the sidebar shows no
        // message rows for them.
        if (GetViewKind() == ErrorDisplayTarget.Sidebar && CurrentError().InnerException != null)
        {
            addLicenceWindowConrol(grid);
        }

        // The context menu is attached only when there is an exception whose details can be
        // copied.
        if (CurrentError().Exception != null)
            AttachContextMenu(CurrentError(), this);
    }

    void addLicenceWindowConrol(Grid grid)
    {
        grid.AddGridRow();


        var button = ControlFactory.CreateTextButton("Lizenz-Informationen", 75, 24, new Thickness(5), null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center, licence_Click);

        button.AddToGrid(grid, 1, grid.RowDefinitions.Count - 1,
            1, 1);
    }


    void Licence_OnLicenceClick(object? sender, ObjectEventArgs<Tuple<string, InputState.InputState>> e)
    {
        RaiseInputChanged(e);
    }

    void Licence_OnAddLinkClick(object? sender, ObjectEventArgs<Tuple<string, string>> e)
    {
        RaiseMessage(e);
    }

    /// <summary>
    /// Passes the current error and the active project on to the event subscribers.
    /// </summary>
    void licence_Click(object sender, RoutedEventArgs e)
    {
        RaiseError(CurrentError(), ActiveProject);
    }

    void copy_Click(object sender, RoutedEventArgs e)
    {
        CopyErrorDetails(CurrentError(), this);
    }


    private bool isLicenceControl(Error Error)
    {
        // The && binds tighter than ||, so a CallError always counts, while a LicenseError counts
        // only when a view type is registered.
        return Error is LicenseError && GetLicenseViewType() != null || Error is CallError;
    }

    UserControl? CreateLicenceControl(Error Error)
    {
        if (Error is LicenseError error && GetLicenseViewType() != null)
        {
            // The registered type needs a constructor that takes the error and must derive from
            // UserControl, otherwise the creation or the cast throws.
            return (UserControl)Activator.CreateInstance(GetLicenseViewType(), error);
        }

        if (Error is CallError callError)
        {
            var control = new CallErrorView(callError, ActiveProject, SaveFolder);

            // Saved and state-changed events of the call-error view are forwarded as this panel's
            // message and input-changed events.
            control.AddSavedHandler(Licence_OnAddLinkClick);

            control.AddStateChangedHandler(Licence_OnLicenceClick);

            return control;
        }

        return null;
    }


    public void AddErrorHandler(ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>> handler)
    {
        var handler2 = apply;
        ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>> handler3;
        // If another thread changes apply between the read and the swap, CompareExchange returns
        // the newer value, which differs from handler3, and the combine is retried on that value,
        // so no subscription is lost.
        do
        {
            handler3 = handler2;
            var handler4 = (ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>>)Delegate.Combine(handler3, handler);
            handler2 = Interlocked.CompareExchange(ref apply, handler4, handler3);
        } while (handler2 != handler3);

    }

    public void RemoveErrorHandler(ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>> handler)
    {
        var handler2 = apply;
        ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>> handler3;
        do
        {
            handler3 = handler2;
            // Same retry loop as in AddErrorHandler; removing a handler that was never added
            // leaves the delegate unchanged.
            var handler4 = (ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>>)Delegate.Remove(handler3, handler);
            handler2 = Interlocked.CompareExchange(ref apply, handler4, handler3);
        } while (handler2 != handler3);

    }

    protected void RaiseError(ObjectEventArgs<Tuple<Error, Morph.CSContracts.Project>> e)
    {
        // Reads apply once through ?., so a null delegate means no call is made.
        apply?.Invoke(this, e);
    }

    protected void RaiseError(Error pError, Morph.CSContracts.Project project)
    {
        RaiseError(new ObjectEventArgs<Tuple<Error, Morph.CSContracts.Project>>(
            new Tuple<Error, Morph.CSContracts.Project>(pError, project)));
    }


    public static void AttachContextMenu(Error pError, UserControl Control)
    {
        ContextMenu contextMenu = new ContextMenu();
        contextMenu.Items.Add(ControlFactory.CreateMenuItem("Copy To Clipboard", (child, e) =>
        {
            CopyErrorDetails(pError, Control);
        }, null, null, null));

        Control.ContextMenu = contextMenu;
    }

    public static void CopyErrorDetails(Error Error, DependencyObject Control)
    {
        // Without an exception there is nothing to copy, and the clipboard is left unchanged.
        if (Error.Exception == null)
            return;

        try
        {
            var content = new StringBuilder();

            if (Error.Location != null)
                content.AppendLine($"Location: {Error.Location.Description}");

            content.AppendLine($"Exception: {Error.Exception.GetType().Name}");
            content.AppendLine(Error.Exception.Message);
            content.AppendLine(">>>StackTrace>>>");
            content.Append(Error.Exception.StackTrace);
            content.AppendLine();

            var exception = Error.Exception.InnerException;
            // Each inner exception adds its own type, message and stack-trace block, in order from
            // outermost to innermost.
            while (exception != null)
            {
                content.AppendLine($"Exception (Inner): {exception.GetType().Name}");
                content.AppendLine(exception.Message);
                content.AppendLine(">>>StackTrace>>>");
                content.Append(exception.StackTrace);
                content.AppendLine();
                exception = exception.InnerException;
            }
            ClipboardHelper.Copy(content.ToString(), Control);
        }
        catch (Exception exception)
        {
            // Any failure while building or copying the text is shown to the user instead of being
            // passed on to the caller.
            MessageDialogs.ShowError($"Error while CopyToClipboard\n{exception.Message}", Control);
        }
    }
}
