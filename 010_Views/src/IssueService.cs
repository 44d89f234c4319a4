/*
 * Fetches issue types, issue states and issues for the selected server space and hands each result
 * back as a tuple of value and exception instead of throwing. Types and states both come from one
 * issue-settings request, while issues need a board lookup by key followed by an issue listing.
 * Each public fetch creates its own cancellation source in a field, and the matching Cancel method
 * signals whichever source was stored last. A cancelled fetch returns both tuple items as null,
 * which callers can tell apart from a failure carrying an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.CSContracts.Boards.Issues;

internal sealed class IssueService
{
    /// <summary>
    /// One source per operation: this one for issue types, the next for states, the third for
    /// issues; each Get call replaces the stored source.
    /// </summary>
    private System.Threading.CancellationTokenSource cancellation1;
    private System.Threading.CancellationTokenSource cancellation2;
    private System.Threading.CancellationTokenSource cancellation3;
    public IssueService()
    {
    }

    /// <summary>
    /// Opens or reuses the connection for the selected space and asks the API for its issue
    /// settings; success gives (settings, null), cancellation gives (null, null), any other failure
    /// gives (null, exception).
    /// </summary>
    private async Task<Tuple<IssueSpaceSettings, Exception>> GetIssueSettings(System.Threading.CancellationToken? cancellationToken)
    {
        try
        {
            // A null token becomes None so the later .Value reads cannot fail.
            cancellationToken = cancellationToken ?? System.Threading.CancellationToken.None;
            // The busy cursor scope is disposed on every exit, including exceptions.
            using (BusyCursorScope.Begin())
            {
                var cn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                                                          cancellationToken.Value);
                var r = await cn.ApiClient.GetIssueSettings(cn.ApiSession,
                                      ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, cancellationToken.Value);
                // An API error is thrown so the general catch below turns it into the tuple's
                // error item.
                if (r.IsOk)
                    return new Tuple<IssueSpaceSettings, Exception>(r.ResultValue, null);
                else
                    throw r.ErrorValue;
            }
        }
        catch (System.OperationCanceledException)
        {
            // Cancellation is not reported as an error; both items stay null.
            return new Tuple<IssueSpaceSettings, Exception>(null, null);
        }
        catch (Exception ex)
        {
            return new Tuple<IssueSpaceSettings, Exception>(null, ex);
        }
    }

    /// <summary>
    /// Maps the settings tuple: an error passes through, settings yield their IssueTypes, and the
    /// cancelled (null, null) case stays (null, null).
    /// </summary>
    public async Task<Tuple<List<IssueType>, Exception>> GetIssueTypesAsync()
    {
        this.cancellation1 = new System.Threading.CancellationTokenSource();
        var cancellationTask = await GetIssueSettings(new System.Threading.CancellationToken?(this.cancellation1.Token));
        if (cancellationTask.Item2 != null)
            return new Tuple<List<IssueType>, Exception>(null, cancellationTask.Item2);
        else if (cancellationTask.Item1 != null)
            return new Tuple<List<IssueType>, Exception>(cancellationTask.Item1.IssueTypes, null);
        else
            return new Tuple<List<IssueType>, Exception>(null, null);
    }

    /// <summary>
    /// Does nothing before the first fetch; otherwise cancels only the most recently created
    /// source.
    /// </summary>
    public void CancelIssueTypes()
    {
        if (this.cancellation1 != null)
            this.cancellation1.Cancel();
    }

    /// <summary>
    /// Same mapping as the issue types fetch, but taking IssueStates from the settings.
    /// </summary>
    public async Task<Tuple<List<IssueState>, Exception>> GetIssueStatesAsync()
    {
        this.cancellation2 = new System.Threading.CancellationTokenSource();
        var cancellationTask = await GetIssueSettings(new System.Threading.CancellationToken?(this.cancellation2.Token));
        if (cancellationTask.Item2 != null)
            return new Tuple<List<IssueState>, Exception>(null, cancellationTask.Item2);
        else if (cancellationTask.Item1 != null)
            return new Tuple<List<IssueState>, Exception>(cancellationTask.Item1.IssueStates, null);
        else
            return new Tuple<List<IssueState>, Exception>(null, null);
    }

    public void CancelIssueStates()
    {
        if (this.cancellation2 != null)
            this.cancellation2.Cancel();
    }

    /// <summary>
    /// Needs a selected server link in the Connected state, otherwise the result carries an
    /// exception; the board is found by key first because the listing takes the board's Id.
    /// </summary>
    public async Task<Tuple<List<Issue>, Exception>> GetIssuesAsync(string boardKey, bool includeChildren, bool includeHidden, bool includeResolved)
    {
        try
        {
            if (ServerLinkManager.GetSelectedServerLink() == null || ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
            {
                throw new Exception(ResourceStrings.ResolveString(548476144));
            }
            using (BusyCursorScope.Begin())
            {
                // Cancels any earlier issues request still running before its source is replaced.
                CancelIssues();
                this.cancellation3 = new System.Threading.CancellationTokenSource();
                var cn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), this.cancellation3.Token);
                // The board lookup uses CancellationToken.None, so CancelIssues does not interrupt
                // this step.
                var bds = await cn.ApiClient.BoardsGetItem(cn.ApiSession, cn.SpaceName, boardKey, System.Threading.CancellationToken.None);
                
                // Both a failed lookup and a missing board end as an exception; the message ends
                // with the error value or the key.
                if (bds.IsError)
                    throw new Exception($"{ResourceStrings.ResolveString(548497136)}{bds.ErrorValue}");
                else if (bds.ResultValue == null)
                    throw new Exception(ResourceStrings.ResolveString(548497136) + boardKey);
                var hIssues = await cn.ApiClient.ListAllIssues(cn.ApiSession,
                                                            ServerLinkManager.GetSelectedServerLink()?.SelectedSpaceName,
                                                            bds.ResultValue.Id,
                                                            includeChildren,
                                                            includeHidden,
                                                            includeResolved,
                                                            this.cancellation3.Token);
                
                // A list error is thrown, caught below and returned as the result's error.
                if (hIssues.IsError)
                    throw new Exception($"{hIssues.ErrorValue}");
                return new Tuple<List<Issue>, Exception>(hIssues.ResultValue, null);
            }
        }
        catch(System.OperationCanceledException)
        {
            // Cancellation falls through to the (null, null) return at the end.
            ;
        }
        catch (Exception ex)
        {
            return new Tuple<List<Issue>, Exception>(null, ex);
        }
        // Reached only through the cancellation catch.
        return new Tuple<List<Issue>, Exception>(null, null);
    }

    public void CancelIssues()
    {
        if (this.cancellation3 != null)
            this.cancellation3.Cancel();
    }
}
