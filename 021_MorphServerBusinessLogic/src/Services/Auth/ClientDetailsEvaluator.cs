/*
 * Builds a ClientDetails record for a request. SDK and client versions are read from the headers,
 * the remote address and local flag pass through unchanged, and supported features are derived
 * from the initiator type together with the headers.
 */
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

#nullable enable

namespace Morph.Server.BusinessLogic.Services.Auth;

public class ClientDetailsEvaluator : IClientDetailsEvaluator
{
    public ClientDetails Evaluate(InitiatorType initiatorType, IDictionary<string, StringValues> headers, IPAddress remoteIpAddress, bool isLocalRequest)
    {
        return new ClientDetails(ClientInfoHelper.TryGetClientSdkVersion(headers), ClientInfoHelper.TryGetClientVersion(headers),
            remoteIpAddress, isLocalRequest, ClientSupportedFeaturesBuilder.Build(initiatorType, headers));
    }
}
