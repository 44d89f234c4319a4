/*
 * Signs in through a device authorization flow: it requests a device ticket for the given identity
 * provider, passes the ticket's user code to a caller-supplied handler on a background task,
 * exchanges the ticket for a session result and wraps that result in a persistable session.
 */
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.ExtendedMorphSdk;

/// <summary>
/// Extended client for the MorphApi.
/// </summary>
public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
{
    /// <summary>
    /// Signin using device authorization flow.
    /// </summary>
    /// <param name="cancellationToken">The token for cancelling the operation</param>
    public async Task<ApiSession> SignInWithDeviceFlowAsync(string idpId, Func<string, CancellationToken, Task> initiateInteractiveAuthHandler, bool keepSignedOn, CancellationToken cancellationToken)
    {
        if (idpId == null)
        {
            throw new System.ArgumentNullException("deviceName");
        }
        if (initiateInteractiveAuthHandler == null)
        {
            throw new System.ArgumentNullException("displayCallback");
        }

        // The ticket comes first because its user_code is what the handler receives; keepSignedOn
        // is only passed along here.
        var deviceAuthTicket = await RequestDeviceAuthTicketAsync(idpId, keepSignedOn, cancellationToken);

        // The handler's task is not awaited here, so the exchange can start while the handler is
        // still running.
        var displayTask = Task.Run(() => initiateInteractiveAuthHandler(deviceAuthTicket.user_code, cancellationToken), cancellationToken);

        // The exchange receives the handler's task along with the ticket, and the same
        // cancellation token.
        var persitableApiSessionResult = await ExchangeDeviceAuthTicketAsync(deviceAuthTicket, displayTask, cancellationToken);

        var apiSession = ApiSessionFactory.CreatePersitableApiSession(persitableApiSessionResult);

        return apiSession;
    }
}
