using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;

namespace Morph.DataConnectors;

/// <summary>
/// The OAuth2 sessions a connector editor sees while its dialog is open: the first snapshot is the session the
/// connector had stored, each later one a session authorized in the dialog. When the dialog is applied, every
/// recorded session other than the one the connector keeps is abandoned and revoked; when it is cancelled,
/// every session authorized in the dialog is revoked (the stored one stays). A session is revoked by its
/// refresh token, or by its access token when it has none; a failed revoke is handed to the error callback
/// when there is one and does not stop the others.
/// </summary>
internal sealed class OAuth2RevokeJournal
{
    private readonly Func<IOAuth2DataConnector> _getConnector;
    private readonly Func<string, CancellationToken, Task> _revokeToken;
    private readonly Action<Exception> _revokeFailed;
    private readonly List<string> _tokens = new List<string>();
    private string _storedToken;
    private bool _hasStoredToken;

    public OAuth2RevokeJournal(Func<IOAuth2DataConnector> getConnector, Func<string, CancellationToken, Task> revokeToken,
        Action<Exception> revokeFailed = null)
    {
        _getConnector = getConnector;
        _revokeToken = revokeToken;
        _revokeFailed = revokeFailed;
    }

    /// <summary>
    /// Records the session the connector holds now.
    /// </summary>
    public async Task RecordSessionSnapshot()
    {
        string token = await GetCurrentTokenAsync();
        if (!_hasStoredToken)
        {
            _storedToken = token;
            _hasStoredToken = true;
        }
        if (!string.IsNullOrEmpty(token) && !_tokens.Contains(token))
        {
            _tokens.Add(token);
        }
    }

    public void RecordSessionSnapshotSync()
    {
        Task.Run(RecordSessionSnapshot).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Revokes the recorded sessions that the connector no longer holds.
    /// </summary>
    public async Task CommitApply()
    {
        string kept = await GetCurrentTokenAsync();
        await RevokeAllBut(kept);
    }

    public void CommitApplySync()
    {
        Task.Run(CommitApply).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Revokes the sessions authorized while the dialog was open.
    /// </summary>
    public Task CommitCancel()
    {
        return RevokeAllBut(_storedToken);
    }

    private async Task RevokeAllBut(string kept)
    {
        List<string> abandoned = _tokens.FindAll(token => token != kept);
        _tokens.Clear();
        _storedToken = kept;
        if (!string.IsNullOrEmpty(kept))
        {
            _tokens.Add(kept);
        }
        foreach (string token in abandoned)
        {
            try
            {
                await _revokeToken(token, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _revokeFailed?.Invoke(ex);
            }
        }
    }

    private async Task<string> GetCurrentTokenAsync()
    {
        IOAuth2DataConnector connector = _getConnector();
        if (connector == null)
        {
            return null;
        }
        OAuth2SessionToken session = await connector.GetSessionToken(true, CancellationToken.None);
        if (session == null)
        {
            return null;
        }
        return string.IsNullOrEmpty(session.RefreshToken) ? session.AccessToken : session.RefreshToken;
    }
}
