/*
 * Opens server-side and local file browser dialogs, and tests a server by opening the URL built
 * for it. Each browse method fetches the current server connection under a busy cursor, builds a
 * ServerFileBrowser, and shows the modal dialog after the busy scope has ended. A missing
 * connection or any exception yields an empty string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.FileBrowser;
using Views;

internal static class FileBrowserLauncher
{
    public static async Task<bool> TestConnectionAsync(string serverName)
    {
        // Any failure while building or opening the URL is reported through Global.HandleException
        // and turned into false instead of propagating.
        var service = new BoardService();
        try
        {
            var url = await service.BuildServerUrlAsync(serverName, CancellationToken.None);
            ProcessLauncher.OpenTarget(url, null);
            return true;
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, Res.Get("ErrorSendingAiAgentQueryRequest"), null);
            return false;
        }
    }

    public static async Task<string> BrowseServerFileAsync(string initialDirectory, Window window)
    {
        try
        {
            ServerFileBrowser browser;
            using (BusyCursorScope.Begin())
            {
                var connection = await ServerConnections.GetConnectionAsync(CancellationToken.None);
                if (connection == null)
                {
                    return string.Empty;
                }

                // The busy scope ends before the dialog opens, so the wait cursor is not shown
                // while the user browses.
                browser = new ServerFileBrowser(connection, true, new[] { nameof(Const.QueryFilesFilterResource) });
            }

            var file = FileBrowserDialog.ShowDialog(browser, initialDirectory, null, null, null, false, true, false, string.Empty, window);

            return file;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
        }

        return string.Empty;
    }
    
    public static async Task<string> BrowseLocalFileAsync(string initialDirectory, Window window)
    {
        try
        {
            ServerFileBrowser browser;
            using (BusyCursorScope.Begin())
            {
                var connection = await ServerConnections.GetConnectionAsync(CancellationToken.None);
                if (connection == null)
                {
                    return string.Empty;
                }

                // Same flow as the server browse, but the browser gets false and no filter list,
                // and the dialog gets false instead of true as its seventh argument.
                browser = new ServerFileBrowser(connection, false, null);
            }

            var file = FileBrowserDialog.ShowDialog(browser, initialDirectory, null, null, null, false, false, false, string.Empty, window);

            return file;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
        }

        return string.Empty;
    }
}
