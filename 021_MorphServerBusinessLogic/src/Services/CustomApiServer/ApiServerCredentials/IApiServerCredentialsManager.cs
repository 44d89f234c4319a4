/*
 * Declares management of one set of API server credentials, which it lists and reloads, creates
 * and removes, checks against raw keys, and whose usage statistics it saves.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public interface IApiServerCredentialsManager
{
    ApiServerCredential[] GetAll();
    void Reload();
    /// <summary>
    /// Creation returns the stored credential and its raw data together, so the caller holds the
    /// raw form at that moment.
    /// </summary>
    Task<(ApiServerCredential, ApiServerCredentialRawData)> CreateNewAsync(InitiatorContext initiatorContext, string keyName, string keyNotes, CancellationToken cancellationToken);
    Task RemoveAsync(ApiCredentialId credentialId, CancellationToken cancellationToken);
        
    /// <summary>
    /// In this Try pattern, the bool reports a match and the matched credential comes back through
    /// the out parameter.
    /// </summary>
    bool TryApplyCredentialKey (string rawValue, FSharpOption<string> keyName, out ApiServerCredential serverCredential);

    Task SaveUsageStatsAsync(CancellationToken cancellationToken);
}
