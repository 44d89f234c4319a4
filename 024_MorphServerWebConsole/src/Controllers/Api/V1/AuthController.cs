/*
 * Anonymous sign-in endpoints of the v1 API: issuing a nonce, password login, the device
 * authorization flow, listing public sign-in providers, logout and a who-am-I check. Password
 * login and device requests both build their sign-in context from the HTTP request details with
 * the GenericFeatures scope. Successful sign-ins answer with a LoginResponseDto holding the
 * session token. A device client calls device/request to get a ticket, polls device/result with
 * its ticket id until it is redeemed, fails or expires, and may call device/cancel to drop it.
 * Login failures are raised as UnauthorizedException, while device results are mapped to
 * DeviceAuthError responses with a specific code.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto;
using Morph.Server.Dto.V1.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.WebConsole.DtoBuilders.V1.SignIn;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// AllowAnonymous on the class opens every action to unauthenticated callers; Logout instead
    /// relies on its RequireInitiatorContextAttribute filter.
    /// </summary>
    [Route("api/v1/auth")]
    [AllowAnonymous]
    public class AuthController : BaseApiController
    {
        private IRequestTokenService _otpTokenService;
        private readonly ISpacesManager _spacesManager;
        private readonly IAuthService _signInManager;
        private readonly IUserSignInService _userSignInService;
        private readonly ISignInContextBuilder _signInContextBuilder;

        public AuthController(IRequestTokenService authService, ISpacesManager spacesManager,
            IAuthService signInManager, IUserSignInService userSignInService, ISignInContextBuilder signInContextBuilder)
        {
            _otpTokenService = authService;
            _spacesManager = spacesManager;
            _signInManager = signInManager;
            _userSignInService = userSignInService;
            _signInContextBuilder = signInContextBuilder;
        }

        [AllowNoLicenceAccess]
        [HttpPost("nonce")]
        [EnableCors("RunTasks")]
        public IActionResult GenerateNonce([FromBody] GenerateNonceRequestDto request)
        {
            // Only the token's Value is sent back, as the Nonce.
            var token = _otpTokenService.Generate();
            var response = new GenerateNonceResponseDto
            {
                Nonce = token.Value
            };

            return Ok(response);
        }

        [HttpPost("login")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> Login([FromBody] LoginRequestDto request, CancellationToken cancellationToken)
        {
            // Only the password sign-in of the internal identity provider is accepted on this
            // endpoint; Windows sign-in goes through the external auth controller.
            if (request.Provider != PasswordAuthProviderTypeDto.IntegrationId)
            {
                throw new UnauthorizedException("Provider not supported");
            }
            
            // The sign-in request carries the password together with the request token, the client
            // seed and the KeepSignedIn choice; the context is built from the caller's request
            // details.
            var signinResult = await _userSignInService.SignInAsync(
                new IntIdPasswordSignInRequest(request.UserName, request.Password, request.RequestToken, request.ClientSeed, request.KeepSignedIn),
                _signInContextBuilder.FromHttpRequestDetails(HttpContext.GetRequestDetails(), PredefinedSignInScope.GenericFeatures),
                cancellationToken);

            if (signinResult is UserSignInResult.Success success)
            {
                var responseDto = new LoginResponseDto
                {
                    Token = success.Item.Token
                };

                return Ok(responseDto);
            }

            // Every result other than Success ends in the same UnauthorizedException, so the
            // response does not tell which check failed.
            throw new UnauthorizedException("Something went wrong");
        }

        [HttpPost("device/request")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> RequestDeviceAuth([FromBody] DeviceAuthInitiationDto request, [FromServices] IOAuthService oAuthService, CancellationToken cancellationToken)
        {
            // The ticket keeps the device's address: only polls from that address redeem it.
            var ticket = await oAuthService.RequestDeviceAuthAsync(
                new DeviceAuthInitiationRequest(IdPId.FromString(request.IdPId),
                    _signInContextBuilder.FromHttpRequestDetails(HttpContext.GetRequestDetails(), PredefinedSignInScope.GenericFeatures),
                    request.KeepSignedIn),
                cancellationToken);

            return Ok(ExternalAuthDtoBuilder.ToDto(ticket));
        }

        [HttpPost("device/result")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> RedeemDeviceAuth([FromBody] DeviceAuthTicketRedeemDto request, [FromServices] IOAuthService oAuthService, CancellationToken cancellationToken)
        {
            // The poller's remote address is passed alongside the ticket id for the redemption
            // check.
            var result = await oAuthService.RedeemDeviceAuthAsync(
                new DeviceAuthTicketRedeemRequest(request.TicketId, HttpContext.Connection.RemoteIpAddress), cancellationToken);

            // Redeemed yields the token, and SignInFailed passes the service's user-visible reason
            // through. Any other result is reported as pending when IsPending is true and as
            // expired otherwise, so a result that is neither redeemed, failed nor pending answers
            // with AuthExpiredError.
            switch (result)
            {
                case DeviceAuthTicketRedemptionResult.Redeemed redeemed:
                    return Ok(new LoginResponseDto { Token = redeemed.Item.Token });
                case DeviceAuthTicketRedemptionResult.SignInFailed failed:
                    return ErrorResponseBuilder.DeviceAuthError(failed.Item.UserVisibleReason, DeviceAuthErrorCode.AuthFailedError);
                default:
                    return result.IsPending
                        ? ErrorResponseBuilder.DeviceAuthError("Authentication is pending.", DeviceAuthErrorCode.AuthPendingError)
                        : ErrorResponseBuilder.DeviceAuthError("Authentication request has expired.", DeviceAuthErrorCode.AuthExpiredError);
            }
        }

        [HttpPost("device/cancel")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> CancelDeviceAuth([FromBody] DeviceAuthTicketCancelDto request, [FromServices] IOAuthService oAuthService, CancellationToken cancellationToken)
        {
            // The response is 204 whatever the ticket's state, as long as CancelDeviceAuthAsync
            // returns without throwing.
            await oAuthService.CancelDeviceAuthAsync(request.TicketId, cancellationToken);

            return NoContent();
        }

        [HttpGet("idp-list")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public IActionResult IdPList([FromServices] ISigninProvidersDiscoveryService signinProvidersDiscoveryService)
        {
            // The sign-in providers a client may offer before anyone signs in.
            return Ok(AuthProvidersDtoBuilder.ToDto(signinProvidersDiscoveryService.DiscoverPublicProviders()));
        }

        [HttpPost("logout")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
        public IActionResult Logout([FromServices] ICurrentInitiatorContext currentContext)
        {
            // The initiator context comes from ICurrentInitiatorContext for this request, which
            // the RequireInitiatorContextAttribute service filter is attached to require.
            _signInManager.Logout(currentContext.InitiatorContext);

            return NoContent();
        }

        [HttpGet("who")]
        [AllowAnonymous]
        [EnableCors("RunTasks")]
        public IActionResult Who()
        {
            /*этот метод должен работать всегда на любом типе аутентификации*/
            if (HttpContext.User.Identity.IsAuthenticated)
            {
                // The name is read from the ClaimTypes.Name claim; if the authenticated identity
                // has none, login is null and Ok is given null instead of the string Anon.
                var login = HttpContext.User.Claims
                    .FirstOrDefault(x => x.Type == ClaimTypes.Name)
                    ?.Value;
                return Ok(login);
            }

            // Unauthenticated callers get the literal text Anon.
            return Ok("Anon");
        }
    }
}
