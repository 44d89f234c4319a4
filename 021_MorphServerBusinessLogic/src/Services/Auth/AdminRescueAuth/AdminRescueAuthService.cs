using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.AdminRescueAuth;

namespace Morph.Server.BusinessLogic.Services.Auth.AdminRescueAuth;

/// <summary>
/// The administrator rescue sign-in: the rescue route (a local caller, signed in by the operating system) gets a
/// rescue token, bound to the request token it started with and to the caller's claims; the sign-in redeems the
/// two together, once, within <see cref="TicketLifetime"/>.
/// </summary>
public sealed class AdminRescueAuthService : IAdminRescueAuthService
{
    private static readonly TimeSpan TicketLifetime = TimeSpan.FromMinutes(5);

    private sealed record Ticket(string RequestToken, ExtIdPClaimsData Claims);

    private readonly TTLConcurrentDictionary<string, Ticket> tickets = new();

    public Task<InitiateAdminRescueResponse> InitiateAsync(InitiateAdminRescueRequest request, CancellationToken cancellationToken)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        var rescueToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        tickets.AddOrUpdate(rescueToken, new Ticket(request.RequestToken, request.Claims), DateTime.UtcNow.Add(TicketLifetime));
        return Task.FromResult(new InitiateAdminRescueResponse(rescueToken));
    }

    public Task<FSharpResult<ExtIdPClaimsData, string>> Redeem(string loginToken, string requestToken, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(loginToken) || !tickets.TryGetValue(loginToken, out _) || !tickets.TryRemoveItem(loginToken, out var ticket))
        {
            return Task.FromResult(FSharpResult<ExtIdPClaimsData, string>.NewError("The rescue sign-in is not known or has expired"));
        }

        return Task.FromResult(string.Equals(ticket.RequestToken, requestToken, StringComparison.Ordinal)
            ? FSharpResult<ExtIdPClaimsData, string>.NewOk(ticket.Claims)
            : FSharpResult<ExtIdPClaimsData, string>.NewError("The rescue sign-in was started for another request"));
    }
}
