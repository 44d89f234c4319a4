/*
 * Loads the boards of the selected space from the server page by page and builds file URLs on that
 * server. LoadBoardsAsync does not throw to its caller. On success it returns the boards with a
 * null exception, on failure it returns null with the exception, and on cancellation both are
 * null. One cancellation source is shared: each load first cancels any earlier one through
 * CancelLoading, then replaces the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Boards;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;

internal sealed class BoardService
{
    private CancellationTokenSource? m_cancellationTokenSource;

    [SuppressMessage("Usage", "VSTHRD103:Call async methods when in an async method")]
    public async Task<Tuple<List<Board>?, Exception?>> LoadBoardsAsync()
    {
        List<Board> boards = new List<Board>();
        // Start of the next page, advanced by each page's item count; pages of 2048 then 100 give
        // offsets 0, 2048, 2148.
        int offset = 0;

        try
        {
            // Needs a selected link in the connected state; otherwise the exception thrown here is
            // caught below and returned as the tuple's error.
            if (ServerLinkManager.GetSelectedServerLink() == null || ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
                throw new Exception(ResourceStrings.ResolveString(548498309));

            using BusyCursorScope busyCursor = BusyCursorScope.Begin();

            // Cancel if it is ongoing from some other place.
            CancelLoading();
            // Prepare the cancellation point.
            m_cancellationTokenSource = new CancellationTokenSource();
            // Both the connection and every page request use the token of the source just created,
            // so a later CancelLoading stops either step.
            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(
                ServerLinkManager.GetSelectedSpaceId(), m_cancellationTokenSource.Token);

            // Pagination. Use pagination for performance.
            while (true)
            {
                // List the boards for the selected Space.
                var result = await conn.ApiClient.BoardsList(conn.ApiSession, ServerLinkManager.GetSelectedServerLink()?.SelectedSpaceName, offset, 2048, m_cancellationTokenSource.Token);
                if (result.IsError)
                {
                    // Rethrown so the general catch below turns it into the returned error.
                    throw result.ErrorValue;
                }
                else
                {
                    // Each server item becomes a Board carrying its id, display name and code.
                    boards.AddRange(result.ResultValue.Item1.Select(b => new Board(b.Id, b.DisplayName, b.BoardCode)));
                    // Prepare for next page.
                    offset += result.ResultValue.Item1.Count;
                    // Only repeat if there are more boards and the last page had some (count > 0).
                    if (!(result.ResultValue.Item2 && result.ResultValue.Item1.Count > 0))
                        break;
                }
            }
            return new Tuple<List<Board>?, Exception?>(boards, null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            return new Tuple<List<Board>?, Exception?>(null, e);
        }

        // Reached only after cancellation; both values null let callers tell it apart from a
        // failure.
        return new Tuple<List<Board>?, Exception?>(null, null);
    }

    [SuppressMessage("Usage", "VSTHRD003:Avoid awaiting foreign Tasks")]
    public async Task<string> BuildServerUrlAsync(string filename, CancellationToken cancellationToken)
    {
        IServerConnection conn = await ServerConnections.GetConnectionAsync(CancellationToken.None);
        // Base address from the selected link's host and port, with the scheme chosen by whether
        // the connection uses HTTPS.
        string hc = ServerLink.GetServerUrl(ServerLinkManager.GetSelectedServerLink().Host, ServerLinkManager.GetSelectedServerLink().Port, conn.UsesHttps);
        // Plain concatenation: base, resolved segments, lower-cased space name, then the filename,
        // with no escaping or separator added.
        return $"{hc}{ResourceStrings.ResolveString(548498409)}{ServerLinkManager.GetSelectedServerLink().SelectedSpaceName.ToLower()}{ResourceStrings.ResolveString(548612952)}{ResourceStrings.ResolveString(548498331)}{filename}";
    }

    public void CancelLoading()
    {
        // Does nothing before the first load; otherwise it signals the token used by the load in
        // progress.
        m_cancellationTokenSource?.Cancel();
    }
}
