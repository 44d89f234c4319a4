/*
 * Shows a server file browser dialog for a text box or a parameter editor and returns the chosen
 * path. Each picker first awaits a ConnectAsync overload, which holds the owner's control off
 * while it gets a server connection and builds the browser. A cancelled connection yields null
 * silently, and any other failure shows an error and also yields null. The picker then sets a
 * filter on the browser (one extension, none, or folders only) and shows the dialog owned by the
 * owner's window. Without a browser it returns an empty string and shows no dialog.
 */
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Views;

internal static class FileBrowserHelper2
{
    private static async Task<ServerFileBrowser> ConnectAsync(ActionTextBox owner)
    {
        // Stays null when the connection is cancelled or fails, and callers use that null to skip
        // the dialog.
        ServerFileBrowser browser = null;
        try
        {
            // The action button is disabled while connecting. It is turned back on once the
            // attempt ends, whether it succeeded, was cancelled or failed.
            owner.SetActionEnabled(false);
            IServerConnection connection = await ServerConnections.GetConnectionAsync(CancellationToken.None);
            browser = new ServerFileBrowser(connection, true, null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // The error box is parented to the window that contains the owner, and the exception
            // is not rethrown.
            MessageDialogs.ShowError(ex.Message, Window.GetWindow(owner));
        }
        finally
        {
            owner.SetActionEnabled(true);
        }
        return browser;
    }

    public static async Task<string> PickOpenFileAsync(string initialPath, 
      ActionTextBox owner)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            // Limits the listing to a single extension taken from the resource strings.
            browser.AllowedExtensions = new string[1] {
          ResourceStrings.ResolveString(548609004)
        };
            // The argument in the eighth position, which the directory pickers fill from
            // allowMultiple, is false here, and the seventh is true where the directory pickers
            // pass false.
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548594004), ResourceStrings.ResolveString(548608906), null, false, true, false, string.Empty, Window.GetWindow(owner));
        }

        // Reached only when no browser was created, so callers get an empty string rather than
        // null.
        return string.Empty;
    }

    public static async Task<string> PickAnyFileAsync(string initialPath, 
      ActionTextBox owner)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            // Sets no extension list, where the open and filtered pickers set a one-entry list.
            browser.AllowedExtensions = null;
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548594004), ResourceStrings.ResolveString(548608906), null, false, true, false, string.Empty, Window.GetWindow(owner));
        }

        return string.Empty;
    }

    public static async Task<string> PickDirectoryAsync(string initialPath, 
      ActionTextBox owner, 
      bool allowMultiple)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            // Turns off file entries and uses its own title and prompt strings, and the caller's
            // allowMultiple flag is passed to the dialog.
            browser.AllowFiles = false;
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548665861), ResourceStrings.ResolveString(548513096), null, false, false, allowMultiple, string.Empty, Window.GetWindow(owner));
        }

        return string.Empty;
    }

    public static async Task<string> PickFilteredFileAsync(string initialPath, 
      ActionTextBox owner)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            // Works like PickOpenFileAsync but with a different extension and different dialog
            // strings.
            browser.AllowedExtensions = new string[1] {
          ResourceStrings.ResolveString(548664351)
        };
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548513137), ResourceStrings.ResolveString(548513050), null, false, true, false, string.Empty, Window.GetWindow(owner));
        }

        return string.Empty;
    }

    /// <summary>
    /// Same flow as the ActionTextBox overload, but it toggles date input mode instead of the
    /// action button. Date input is turned back on after a cancel or a failure too.
    /// </summary>
    private static async Task<ServerFileBrowser> ConnectAsync(
      Views.ParameterEditor2 owner)
    {
        ServerFileBrowser browser = null;
        try
        {
            owner.SetInputDateMode(false);
            IServerConnection connection = await ServerConnections.GetConnectionAsync(CancellationToken.None);
            browser = new ServerFileBrowser(connection, true, null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(ex.Message, Window.GetWindow(owner));
        }
        finally
        {
            owner.SetInputDateMode(true);
        }
        return browser;
    }

    /// <summary>
    /// Works like the ActionTextBox versions, except that the ParameterEditor2 overload of
    /// ConnectAsync toggles date input mode instead.
    /// </summary>
    public static async Task<string> PickAnyFileAsync(string initialPath, 
      Views.ParameterEditor2 owner)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            browser.AllowedExtensions = null;
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548594004), ResourceStrings.ResolveString(548608906), null, false, true, false, string.Empty, Window.GetWindow(owner));
        }

        return string.Empty;
    }

    public static async Task<string> PickDirectoryAsync(string initialPath, 
      Views.ParameterEditor2 owner, 
      bool allowMultiple)
    {
        ServerFileBrowser browser = await ConnectAsync(owner);
        if (browser is not null)
        {
            browser.AllowFiles = false;
            return FileBrowserDialog.ShowDialog(browser, initialPath, ResourceStrings.ResolveString(548665861), ResourceStrings.ResolveString(548513096), null, false, false, allowMultiple, string.Empty, Window.GetWindow(owner));
        }

        return string.Empty;
    }
}
