/*
 * Signs users in through external identity providers and handles provider logout. Windows sign-in
 * runs in one request: the Windows-authenticated principal goes straight to the sign-in service.
 * OpenID sign-in takes two requests. GetUrl redirects the browser to the provider, adding the
 * provider's PKCE method, and the provider later returns to Callback with either a code and state
 * or an error. Callback hands the code and state to the OAuth service, then shows the desktop view
 * for device flow or passes the result to HandleSignInResult. Most OpenID failures redirect to
 * Account/Login carrying the message and IdP id; LogoutCallback takes a provider-sent logout_token
 * and answers in OpenID error format on failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.UserSignIn.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;
using UserPermissions = Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.WebConsole.Controllers{
    public partial class ExternalAuthController
    {
        /// <summary>
        /// Handles the OpenID steps: building the provider sign-in URL, turning callback errors
        /// into details, exchanging state and code for a sign-in result, and signing out by token.
        /// </summary>
        private readonly IOAuthService _externalAuthService;
        /// <summary>
        /// Read by GetChallengeMethod to find a provider's configuration and its PKCE setting.
        /// </summary>
        private readonly IIdPIntegrationProvidersManager _providersManager;

        public ExternalAuthController(IUserSignInService userSignInService,
            IOAuthService externalAuthService, 
            IIdPIntegrationProvidersManager providersManager,
            ITordaNixAuthCookieBuilder authCookieBuilder,
            IInitiatorContextFactory initiatorContextFactory, 
            ISignInContextBuilder signInContextBuilder,
            IUserSessionService userSessionService)
        {
            _userSignInService = userSignInService;
            _externalAuthService = externalAuthService;
            _providersManager = providersManager;
            _authCookieBuilder = authCookieBuilder;
            _initiatorContextFactory = initiatorContextFactory;
            _signInContextBuilder = signInContextBuilder;
            _userSessionService = userSessionService;
        }

        /// <summary>
        /// Windows authentication must succeed before this action runs, so HttpContext.User holds
        /// the Windows principal that is passed to the sign-in request.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Windows")]
        [HttpGet("windows/{idPId:idp}")]
        [HttpGet("windows")]
        [TreatWrongSessionAsAnonymous]
        public async Task<IActionResult> Windows(string requestToken, 
                                                             [FromRoute(Name = "idPId")] string? idPIdRaw, 
                                                             [FromQuery] bool keepSignedIn,
                                                             CancellationToken cancellationToken)
        {
            // The plain "windows" route leaves idPIdRaw null, so the well-known AD seamless
            // provider is used; "windows/{id}" parses the given id instead.
            var idPId = string.IsNullOrEmpty(idPIdRaw)  ? WellKnownIdPId.ADSeamless : IdPId.FromString(idPIdRaw);
            
            try
            {
                // Queues removal of the existing auth cookie before sign-in. The removal is
                // already on the response when the forbidden view is returned, so a failed attempt
                // does not keep the old cookie.
                Response.Cookies.Delete("X-TordaNix-Auth");

                // The request carries the principal, request token and keepSignedIn flag, and the
                // sign-in context is built with the GenericFeaturesAndAdmin scope.
                var signInResult = await _userSignInService.SignInAsync(
                    new WindowPrincipalSignInRequest(idPId, HttpContext.User, requestToken, keepSignedIn),
                    _signInContextBuilder.FromHttpRequestDetails(HttpContext.GetRequestDetailsAsWebUser(), UserPermissions.PredefinedSignInScope.GenericFeaturesAndAdmin) , cancellationToken);

                return HandleSignInResult(signInResult, model => View("Windows", model));
            }catch (UnauthorizedException ex)
            {
                return ForbiddenView(ex.Message);
            }
        }

        [HttpGet("oidc/{idPId:idp}")]
        [TreatWrongSessionAsAnonymous]
        public async Task<IActionResult> GetUrl([FromRoute(Name = "idPId")] string? idPIdStr, [FromQuery] string requestToken, [FromQuery] bool keepSignedIn, [FromQuery] string? returnUrl, CancellationToken cancellationToken)
        {
            // The route has no optional form, so the id segment is always present when this runs.
            var idPId = IdPId.FromString(idPIdStr);
            
            try
            {
                // The PKCE method is taken from the provider's configuration; for an unknown
                // provider it is None.
                var webSignInUrl = await _externalAuthService.GetWebSignInUrlAsync(
                    new WebAuthInitiationRequest(idPId, requestToken, keepSignedIn, returnUrl, GetChallengeMethod(idPId)),
                                                                                                cancellationToken);
                    
                return Redirect(webSignInUrl.ToString());
            }
            catch (Exception ex)
            {
                return HandleOAuthFailure(ex.Message, idPId);
            }
        }
        
        [HttpGet("callback")]
        public async Task<IActionResult> Callback(
            [FromQuery]         string? code,
            [FromQuery]         string? state,
            [FromQuery(Name = "error")]             string? errorCode,
            [FromQuery(Name = "error_subcode")]     string? errorSubcode,
            [FromQuery(Name = "error_description")] string? errorDescription,
            [FromServices]                          IIdPIntegrationProvidersManager idPManager,
            CancellationToken cancellationToken)
        {
            // The sign-in context is built before the error check, but only the code-exchange path
            // uses it.
            var requestDetails = HttpContext.GetRequestDetailsAsWebUser();
            
            var signInContext = _signInContextBuilder.FromHttpRequestDetails(requestDetails, UserPermissions.PredefinedSignInScope.GenericFeaturesAndAdmin);
            
            // When the provider sends an error, no code exchange happens; the state is used to
            // work out which IdP to show on the login page.
            if (!string.IsNullOrEmpty(errorCode))
            {
                var errorDetails = await _externalAuthService.OnSignInErrorAsync(state, errorCode, errorSubcode, errorDescription, cancellationToken);
                
                return HandleOAuthFailure(errorDetails.Message.AsNullableString(), errorDetails.IdPId);
            }

            var result = await _externalAuthService.SignInAsync(signInContext, state, code, cancellationToken);
            
            // Device-flow sign-ins render the desktop result page and skip HandleSignInResult.
            if (result.IsDeviceFlow)
            {
                return View("DesktopLogin", DesktopLoginResultViewModel.From(result.SigInResult));
            }
            
            return HandleSignInResult(result.SigInResult, model =>
            {
                // A missing return URL becomes null on the view model.
                model.ReturnUrl = result.ReturnUrl.DefaultValue(null);
                return View("OpenId", model);
            }, failure => HandleOAuthFailure(failure.Item.UserVisibleReason, result.IdPId));
        }
        
        [HttpPost("logout")]
        public async Task<IActionResult> LogoutCallback([FromForm(Name = "logout_token")] string logoutToken, CancellationToken cancellationToken)
        {
            try
            {
                await _externalAuthService.SignOutViaTokenAsync(logoutToken, cancellationToken);
                
                return Ok();
            }
            catch (UserSignOutException ex)
            {
                // Sign-out errors send their own message in the OpenID invalid-request response.
                return OpenIdResponseBuilder.OpenIdInvalidRequest(ex.Message);
            }
            catch (Exception)
            {
                // Any other exception gets a fixed message, so its details stay out of the
                // response.
                return OpenIdResponseBuilder.OpenIdInvalidRequest("Failed to handle logout request.");
            }
        }

        /// <summary>
        /// Maps the provider's PKCE setting to the challenge method string: Plain gives "plain",
        /// S256 gives "S256", and any other value gives None. An IdP not found as an OpenID
        /// provider also gives None.
        /// </summary>
        private FSharpOption<string> GetChallengeMethod(IdPId idPId)
        {
            if (_providersManager.TryGetFor(idPId, out IOpenIdIdPIntegration? provider))
            {
                return provider.Credentials.PkceMethod switch
                {
                    var x when x == PkceMethod.Plain => FSharpOption<string>.Some("plain"),
                    var x when x == PkceMethod.S256 => FSharpOption<string>.Some("S256"),
                    _ => FSharpOption<string>.None
                };
            }

            return FSharpOption<string>.None;
        }

        /// <summary>
        /// Redirects to Account/Login with errorMessage and the IdP id as route values; when the
        /// IdP is None, the idPId value is null.
        /// </summary>
        private IActionResult HandleOAuthFailure(string? errorMessage, FSharpOption<IdPId> idPId)
        {
            return RedirectToAction("Login", "Account", 
                                    new { errorMessage, idPId = idPId.DefaultValue(null)?.AsString() });
        }
    }
}
