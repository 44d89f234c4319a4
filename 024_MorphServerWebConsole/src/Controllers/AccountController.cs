/*
 * Handles web console sign-in and sign-out. POST Login expires any existing auth cookie and turns
 * the posted LoginRequest into a provider-specific request through BuildSignInRequest. It sends
 * that request, with a sign-in context built from the current HTTP request, to the sign-in
 * service. On success it appends a fresh auth cookie and returns the token. A failed result or an
 * UnauthorizedException becomes an error against the "Password" field. Logout ends the current
 * initiator's session in the auth service, deletes the same "X-TordaNix-Auth" cookie and redirects
 * to the login page, so the cookie name must match in both places.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.V1.Auth;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Models.Account;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers;

/// <summary>
/// Both class attributes apply to every action: each request passes through the initiator-context
/// service filter resolved from DI, and responses are marked no-store so login results and tokens
/// are not kept in caches.
/// </summary>
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
[ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
public class AccountController : WebController
{
    private readonly IUserSignInService _userSignInService;
    private readonly IAuthService authService;
    private readonly ICurrentInitiatorContext _currentInitiatorContext;
    private readonly ISignInContextBuilder _signInContextBuilder;
    private readonly ISettingsManager settingsManager;

    public AccountController(
        IUserSignInService userSignInService,
        IAuthService authService,
        IAuthorizationService authorizationService,
        ISpacesManager spacesManager,
        ICurrentInitiatorContext currentInitiatorContext,
        ISignInContextBuilder signInContextBuilder,
        ISettingsManager settingsManager)
    {
        this._userSignInService = userSignInService;
        this.authService = authService;
        this._currentInitiatorContext = currentInitiatorContext;
        this._signInContextBuilder = signInContextBuilder;
        this.settingsManager = settingsManager;
    }

    /// <summary>
    /// Reads IsSpacesListingEnabled from the current settings on each call, so a settings change
    /// shows up on the next request; a null argument throws ArgumentNullException.
    /// </summary>
    private AccountLoginOptions BuildLoginOptions(IServerFeaturesService serverFeaturesService)
    {
        if (serverFeaturesService is null) {
            throw new ArgumentNullException(nameof(serverFeaturesService));
        }

        var dto = new AccountLoginOptions
        {
            IsSpacesListingEnabled = settingsManager.CurrentSettings.IsSpacesListingEnabled
        };

        return dto;
    }

    public IActionResult Index()
    {
        return View();
    }

    /// <summary>
    /// Renders the Index view instead of a separate Login view, so /Account/Login and
    /// /Account/Index show the same page; Logout redirects here.
    /// </summary>
    [HttpGet]
    public IActionResult Login([FromServices] IServerFeaturesService serverFeaturesService)
    {
        return View(nameof(Index));
    }

    /// <summary>
    /// JSON endpoint the login page can call before anyone is signed in; it carries the same error
    /// filter and attributes as POST Login.
    /// </summary>
    [HttpGet]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    [AllowNoLicenceAccess, TreatWrongSessionAsAnonymous]
    public IActionResult LoginOptions([FromServices] IServerFeaturesService serverFeaturesService)
    {
        var dto = this.BuildLoginOptions(serverFeaturesService);

        return Ok(dto);
    }

    [HttpPost]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    [AllowNoLicenceAccess, TreatWrongSessionAsAnonymous]
    public async Task<IActionResult> Login(
        [FromBody] LoginRequest requestDto,
        [FromServices] ITordaNixAuthCookieBuilder authCookieBuilder,
        CancellationToken cancellationToken)
    {
        // The cookie is expired before the attempt, so a failed sign-in tells the browser to drop
        // any older session cookie; on success the cookie appended later in the same response
        // replaces it.
        try {
            Response.Cookies.Delete("X-TordaNix-Auth");
            var request = BuildSignInRequest(requestDto);

            // The sign-in context is built from the request details with the
            // GenericFeaturesAndAdmin scope.
            var result = await this._userSignInService.SignInAsync(
                request,
                this._signInContextBuilder.FromHttpRequestDetails(
                    this.HttpContext.GetRequestDetails(),
                    PredefinedSignInScope.GenericFeaturesAndAdmin),
                cancellationToken);
            // Only Success and Failed are handled; any other result type throws
            // NotSupportedException, which the catch below does not intercept.
            switch (result)
            {
                case UserSignInResult.Success success:
                    {
                        // The cookie's lifetime comes from the token expiry and the KeepSignedIn
                        // flag, and the same token is also returned in the body.
                        var cookie = authCookieBuilder.Build(success.Item.Token, success.Item.TokenExpiresOn, success.Item.KeepSignedIn);
                        cookie.AppendTo(Response.Cookies);

                        var dto = new LoginResponse
                        {
                            Token = success.Item.Token,
                        };

                        return Ok(dto);
                    }
                case UserSignInResult.Failed failed:
                    {
                        // Failures use the same "Password" malformed-value shape as the
                        // UnauthorizedException path, so the client handles one error form.
                        return ErrorResponseBuilder.MalformedValue("Password", failed.Item.UserVisibleReason);
                    }
                default:
                    throw new NotSupportedException();
            }
        }
        catch (UnauthorizedException exception) {
            return ErrorResponseBuilder.MalformedValue("Password", exception.Message);
        }
    }

    [HttpGet]
    public IActionResult Logout()
    {
        // The server-side session is ended first, then the browser cookie is removed.
        this.authService.Logout(_currentInitiatorContext.InitiatorContext);

        Response.Cookies.Delete("X-TordaNix-Auth");

        return RedirectToAction(nameof(Login));
    }

    /// <summary>
    /// Maps Provider to a request type: Unknown gives a legacy space-password request without
    /// KeepSignedIn, and IntegrationId gives a request that carries KeepSignedIn. Any other value
    /// throws NotSupportedException, which propagates out of Login to the action's filters.
    /// </summary>
    internal static SignInRequestBase BuildSignInRequest(LoginRequest request)
    {
        switch (request.Provider)
        {
            case PasswordAuthProviderTypeDto.Unknown:
                return new LegacySpacePwdSignInRequest(request.UserName, request.Password, request.RequestToken, request.ClientSeed);
            case PasswordAuthProviderTypeDto.IntegrationId:
                return new IntIdPasswordSignInRequest(request.UserName, request.Password, request.RequestToken, request.ClientSeed, request.KeepSignedIn);
            default:
                throw new NotSupportedException();
        }
    }
}
