/*
 * Runs two OAuth sign-in flows against external identity providers: an interactive browser flow
 * and a device flow that a client polls by ticket. Starting either flow stores the request under a
 * random state value, and the provider's callback to SignInAsync or OnSignInErrorAsync takes it
 * back out. In the device flow a second store keyed by ticket id holds a SessionInfo. The callback
 * writes the sign-in result into it, and RedeemDeviceAuthAsync hands that result to the polling
 * client. Back-channel logout tokens close the sessions of the matching user.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.IdentityModel.Tokens;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.Auth.PKCE;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Interfaces.OIDC;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdPIntegration;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.UserSignIn.Exceptions;

#nullable enable
namespace Morph.Server.BusinessLogic.Services.Auth;

/// <summary>
/// Provides functionality for auth and helps protecting application resources.
/// </summary>
public class OAuthService : IOAuthService
{
    private readonly IIdPIntegrationProvidersManager _manager;
    private readonly IUserSignInService _signInService;
    private readonly IRequestOneTimeTokenService _tokenService;
    private readonly IExtLoginAndGroupsQueryService _loginsQueryService;
    private readonly IUserSessionService _userSessionService;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    //this is a normal persistent location until authentication request is consumed
    private readonly ITTLConcurrentDictionary<string, AuthRequestInfo> _requestByNonce =
        new TTLConcurrentDictionary<string, AuthRequestInfo>();

    //this is a special ephemeral location to keep the results of device authorization flow sign-in requests for a short time
    private readonly TTLConcurrentDictionary<string, SessionInfo> _sessionByTicket =
        new TTLConcurrentDictionary<string, SessionInfo>();

    /// <summary>
    /// Sent to device clients in the ticket as how often to call RedeemDeviceAuthAsync.
    /// </summary>
    private static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Lifetime of a pending request: ExpiresAt is set to now plus this, and it becomes the TTL of
    /// its entry in _requestByNonce.
    /// </summary>
    private static readonly TimeSpan NonceExpiration = TimeSpan.FromMinutes(5);

    public OAuthService(
        IIdPIntegrationProvidersManager manager,
        IUserSignInService signInService,
        IRequestOneTimeTokenService tokenService,
        IExtLoginAndGroupsQueryService loginsQueryService,
        IUserSessionService userSessionService,
        IInitiatorContextFactory initiatorContextFactory)
    {
        _manager = manager;
        _signInService = signInService;
        _tokenService = tokenService;
        _loginsQueryService = loginsQueryService;
        _userSessionService = userSessionService;
        _initiatorContextFactory = initiatorContextFactory;
    }

    /// <inheritdoc />
    public Task<Uri> GetWebSignInUrlAsync(WebAuthInitiationRequest request, CancellationToken cancellationToken)
    {
        // The request token, return URL and PKCE challenge are all captured here so the callback
        // can rebuild the sign-in request.
        var info = new InteractiveAuthRequestInfo(request);
        return GetSignInUrlAsync(info, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DeviceAuthTicket> RequestDeviceAuthAsync(DeviceAuthInitiationRequest request, CancellationToken cancellationToken)
    {
        // The ticket id keys the session entry and is also handed to the one-time token service,
        // whose token travels with the request into sign-in.
        var ticketId = CryptoHelper.GenerateRandomHexString(16);
        var requestToken = _tokenService.Generate(ticketId);

        var info = new DeviceAuthRequestInfo(
            request.IdPId, requestToken.Value, ticketId, request.Context, request.KeepSignedIn
        );

        // The session is stored before the URL is built, with the token's expiry as its TTL, so it
        // can outlive or expire before the 5-minute nonce entry.
        _sessionByTicket.AddOrUpdate(ticketId, new SessionInfo(info), requestToken.ExpiresOnUtc);

        var url = await GetSignInUrlAsync(info, cancellationToken);

        return new DeviceAuthTicket(ticketId, url.ToString(), PollingInterval, requestToken.ExpiresOnUtc);
    }

    /// <inheritdoc />
    public Task<DeviceAuthTicketRedemptionResult> RedeemDeviceAuthAsync(DeviceAuthTicketRedeemRequest request, CancellationToken cancellationToken)
    {
        // An unknown, expired, cancelled or already-redeemed ticket all land here.
        if (!_sessionByTicket.TryGetValue(request.TicketId, out var sessionInfo))
        {
            return Task.FromResult(DeviceAuthTicketRedemptionResult.Invalid);
        }

        // Process returns Pending until the callback has stored a result.
        var result = sessionInfo.Process(request);

        // Only a final result removes the ticket, so later polls on the same ticket get Invalid.
        if (!result.IsPending)
        {
            //We are done so dispose the state.
            // Note: We are no restoring the instance if the removal failed as this result doesn't contain the full user context (everything except user ID)
            if (!_sessionByTicket.TryRemoveItem(request.TicketId, out var _))
            {
                // A failed removal means another caller already took the ticket away, so only one
                // caller receives the final result.
                return Task.FromResult(DeviceAuthTicketRedemptionResult.Invalid);
            }
        }

        return Task.FromResult(result);
    }

    /// <inheritdoc />
    public async Task<OAuthSigninResult> SignInAsync(SignInContext signInContext, string state, string code, CancellationToken cancellationToken)
    {
        UserSignInResult result;
        var originalNonce = GetNonceKey(state);
        // Removing rather than reading makes each state usable once, so a replayed callback fails
        // here.
        if (!_requestByNonce.TryRemoveItem(originalNonce, out var signinRequest))
        {
            result = UserSignInResult.NewFailed(new UserSigninFailed("Invalid or expired state provided."));
            return new OAuthSigninResult(result, FSharpOption<IdPId>.None, FSharpOption<string>.None, false);
        }

        if (signinRequest is DeviceAuthRequestInfo deviceReq)
        {
            // The nonce entry can still exist after the session's shorter TTL has passed, so the
            // ticket is checked separately.
            if (!_sessionByTicket.TryGetValue(deviceReq.TicketId, out var sessionInfo))
            {
                result = UserSignInResult.NewFailed(new UserSigninFailed("Authentication request has expired."));
                return new OAuthSigninResult(result, signinRequest.IdPId, FSharpOption<string>.None, signinRequest.IsDeviceFlow);
            }

            // Uses the context captured when the device started the flow, not the browser
            // callback's signInContext, so the session belongs to the device client.
            result = await _signInService.SignInAsync(
                new OAuthSignInRequest(deviceReq.IdPId, deviceReq.Token, code, deviceReq.KeepSignedIn, FSharpOption<string>.None, deviceReq.CodeChallenge),
                deviceReq.Context,
                cancellationToken
            );

            // Publishes the result for the next poll of RedeemDeviceAuthAsync.
            sessionInfo.AddResult(result);

            // The provider id and return URL are left empty for device callbacks.
            return new OAuthSigninResult(result, FSharpOption<IdPId>.None, FSharpOption<string>.None, signinRequest.IsDeviceFlow);
        }

        if (signinRequest is InteractiveAuthRequestInfo interReq)
        {
            // The PKCE challenge created at initiation is passed so its verifier can be used in
            // the code exchange.
            result = await _signInService.SignInAsync(
                new OAuthSignInRequest(signinRequest.IdPId, signinRequest.Token, code, signinRequest.KeepSignedIn, interReq.ReturnUrl, interReq.CodeChallenge),
                signInContext,
                cancellationToken
            );

            return new OAuthSigninResult(result, interReq.IdPId, interReq.ReturnUrl, signinRequest.IsDeviceFlow);
        }

        // Reached only if a new AuthRequestInfo subtype is added without a branch here.
        throw new InvalidOperationException("Unknown sign-in request type.");
    }

    /// <inheritdoc />
    public async Task<OAuthSignInErrorDetails> OnSignInErrorAsync(string state, string errorCode, string? errorSubcode, string? errorDescription, CancellationToken cancellationToken)
    {
        var originalNonce = GetNonceKey(state);
        // Generic message kept when the state is unknown or no OAuth integration can map the
        // error.
        FSharpOption<string> message = "Authentication failed.";
        // The request is consumed on error too, so the state cannot be retried.
        if (!_requestByNonce.TryRemoveItem(originalNonce, out var signinRequest))
        {
            return new OAuthSignInErrorDetails(FSharpOption<IdPId>.None, message);
        }

        if (signinRequest is DeviceAuthRequestInfo deviceReq)
        {
            //We are done so remove the session if still exists.
            _sessionByTicket.TryRemoveItem(deviceReq.TicketId, out var _);
        }

        // The provider turns its error code, subcode and description into the message shown to the
        // user.
        if (_manager.TryGetFor<IOAuthIdPIntegration>(signinRequest.IdPId, out var resolver))
        {
            message = await resolver.MapSignInErrorAsync(errorCode, errorSubcode, errorDescription, cancellationToken);
        }

        return new OAuthSignInErrorDetails(signinRequest.IdPId, message);
    }

    /// <inheritdoc />
    public async Task SignOutViaTokenAsync(string logoutToken, CancellationToken cancellationToken)
    {
        // The token is only parsed here, not validated, to get the subject and audience needed to
        // pick providers.
        if (!ExtractSignOutInfo(logoutToken, out var strictId, out var clientId))
        {
            throw new UserSignOutException("Logout token is invalid.");
        }

        // The audience claim is matched by exact, case-sensitive comparison against each OpenID
        // provider's client id, so several providers may be tried.
        foreach (var resolver in _manager.EnumerateExternal(false).OfType<IOpenIdIdPIntegration>().Where(p => string.Equals(p.Credentials.ClientId, clientId)))
        {
            try
            {
                var idPId = resolver.IdPIdDefinition.IdPId;
                // Validation happens per provider. An exception is swallowed by the catch below,
                // so a token rejected by one provider is still tried on the next.
                await resolver.EnsureTokenValidAsync(logoutToken, cancellationToken);

                var result = await _loginsQueryService
                    .FindUserAsync(new FindUserLoginByObjectId(idPId, FSharpOption<DeferredIdPObjectId>.None, StrictIdPObjectId.FromString(strictId)), cancellationToken);
                // Sessions are closed only when the lookup succeeded and found a linked user; a
                // missing login is not an error.
                if (result.IsOk && result.ResultValue.IsSome())
                {
                    _userSessionService.CloseByUserIdAndIdPId(_initiatorContextFactory.ForSystemModule<OAuthService>(), result.ResultValue.Value.UserId, idPId, UserSessionCloseReason.ExternalCallback);
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

    }

    /// <inheritdoc />
    public Task CancelDeviceAuthAsync(string ticketId, CancellationToken cancellationToken)
    {
        // Null or blank ticket ids are ignored, as are unknown ones in TryRemoveItem.
        if (string.IsNullOrWhiteSpace(ticketId))
        {
            return Task.CompletedTask;
        }

        _sessionByTicket.TryRemoveItem(ticketId, out var _);
        return Task.CompletedTask;
    }

    private async Task<Uri> GetSignInUrlAsync(AuthRequestInfo requestInfo, CancellationToken cancellationToken)
    {
        if (requestInfo == null)
        {
            throw new ArgumentNullException(nameof(requestInfo));
        }

        // Only integrations that implement IOAuthIdPIntegration can start these flows.
        var resolver = _manager.TryGetFor<IOAuthIdPIntegration>(requestInfo.IdPId);

        if (resolver.IsNone())
        {
            throw new NotSupportedException();
        }

        if (!resolver.Value.IsEnabled)
        {
            throw new IdPNotConfiguredException("Authentication provider is disabled.");
        }

        // The random state is both the key under which the request is stored and the value the
        // provider echoes back to the callback.
        var state = CryptoHelper.CreateState();

        var key = GetNonceKey(state);;
        // Stored before the URL is returned so a fast callback can always find it.
        _requestByNonce.AddOrUpdate(key, requestInfo, requestInfo.ExpiresAt);

        // Interactive requests pass a real PKCE challenge; device requests pass a no-op one.
        return await resolver.Value.GetUserSignInUrlAsync(state, requestInfo.CodeChallenge, cancellationToken);
    }

    private static bool ExtractSignOutInfo(string logoutToken, out string userId, out string clientId)
    {
        string? userIdLocal = userId = null;
        clientId = null;

        JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
        // Unreadable input yields false, which the caller turns into UserSignOutException.
        if (!handler.CanReadToken(logoutToken))
        {
            return false;
        }

        var token = handler.ReadJwtToken(logoutToken);
        // The subject becomes the provider object id used to look up the local user.
        userId = userIdLocal = token.GetClaimOrNull("sub");
        if (userIdLocal == null) return false;

        if ((clientId = token.GetClaimOrNull("aud")) == null) return false;

        // True only when sub and aud are present, there is no nonce claim, and the events claim
        // contains the back-channel logout event type.
        if ((token.GetClaimOrNull("nonce") == null)
            && (token.GetClaimOrNull("events") is { } events && events.Contains("http://schemas.openid.net/event/backchannel-logout")))
        {
            return true;
        }

        return false;
    }

    private sealed class InteractiveAuthRequestInfo : AuthRequestInfo
    {
        public InteractiveAuthRequestInfo(WebAuthInitiationRequest request)
            : base(request.IdPId, request.RequestToken, DateTime.UtcNow.Add(NonceExpiration), request.KeepSignedIn)
        {
            ReturnUrl = request.ReturnUrl;
            // The challenge method requested by the client picks the PKCE scheme, and the
            // challenge is created once per request.
            CodeChallenge = PkceCodeChallenge.Create(request.ChallengeMethod.AsNullableString());
        }

        public string ReturnUrl { get; }

        public override IPkceCodeChallenge CodeChallenge { get; }

        public override bool IsDeviceFlow => false;
    }

    private sealed class DeviceAuthRequestInfo : AuthRequestInfo
    {
        public DeviceAuthRequestInfo(IdPId idPId, string token, string ticketId, SignInContext context, bool keepSignedIn)
            : base(idPId, token, DateTime.UtcNow.Add(NonceExpiration), keepSignedIn)
        {
            TicketId = ticketId;
            Context = context;
        }

        public string TicketId { get; }
        public SignInContext Context { get; }

        /// <summary>
        /// Device requests use no real PKCE challenge.
        /// </summary>
        public override IPkceCodeChallenge CodeChallenge => NoopCodeChallenge.Instance;

        public override bool IsDeviceFlow => true;
    }

    /// <summary>
    /// Holds the state of one device-flow ticket between the browser callback and the polling
    /// client.
    /// </summary>
    private sealed class SessionInfo
    {
        private readonly SignInContext _context;

        /// <summary>
        /// Null means the callback has not arrived yet, which Process reports as Pending.
        /// </summary>
        private UserSignInResult? _signInResult;
        private readonly object _lock = new ();

        public SessionInfo(DeviceAuthRequestInfo request)
        {
            _context = request.Context;
        }

        public void AddResult(UserSignInResult result)
        {
            this._signInResult = result;
        }

        public DeviceAuthTicketRedemptionResult Process(DeviceAuthTicketRedeemRequest request)
        {
            lock (_lock)
            {
                var r = _signInResult;
                // The body always returns on its first pass, so this works as a one-time IP check.
                while (request.UserIP.Equals(_context.ClientDetails.clientIp))
                {
                    switch (r)
                    {
                        case null:
                            return DeviceAuthTicketRedemptionResult.Pending;
                        case UserSignInResult.Success info:
                            return DeviceAuthTicketRedemptionResult.NewRedeemed(info.Item);
                        case UserSignInResult.Failed info:
                            return DeviceAuthTicketRedemptionResult.NewSignInFailed(info.Item);
                        default:
                            throw new InvalidOperationException("Unknown sign-in result.");
                    }
                }
                return DeviceAuthTicketRedemptionResult.Invalid;
            }
        }
    }

    /// <summary>
    /// The state is used as the storage key unchanged.
    /// </summary>
    private static string GetNonceKey(string state) => state;
}
