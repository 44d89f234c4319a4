/*
 * Windows-integrated sign-in endpoint: the caller is already authenticated by the Windows scheme,
 * and the action turns that Windows user into a server session token. Checks run in order: model
 * validation, then whether ActiveDirectoryAuth is enabled, then an optional permission check on a
 * named space. Last comes sign-in through the auth service with the Windows claims and the request
 * token.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Authentication;
using Morph.Server.WebConsole.Authorization;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Derives from Controller rather than BaseApiController and attaches ApiErrorFilterAttribute
    /// itself as a service filter.
    /// </summary>
    [Route("api/v1/auth/external")]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    public class ExteranlAuthApiController : Controller
    {
        private readonly IAuthService _authService;
        private readonly IServerFeaturesService _serverFeaturesService;
        private readonly ISpacesManager _spacesManager;
        private readonly IAuthorizationService _authorizationService;

        public ExteranlAuthApiController(IAuthService authService, IServerFeaturesService serverFeaturesService, ISpacesManager spacesManager,
            IAuthorizationService authorizationService)
        {
            _authService = authService;
            _serverFeaturesService = serverFeaturesService;
            _spacesManager = spacesManager;
            _authorizationService = authorizationService;
        }
        [HttpPost("windows")]
        [Authorize(AuthenticationSchemes = "Windows")]
        public async Task<IActionResult> WindowsLogin([FromBody] WindowsExternalLoginRequestDto request, 
            [FromServices] IHttpContextAccessor httpContextAccessor)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            // With the feature off, the request is refused with Forbidden before any space lookup
            // or sign-in.
            if (!_serverFeaturesService.IsFeatureEnabled(ServerFeature.ActiveDirectoryAuth))
            {
                return ErrorResponseBuilder.Forbidden("Login via ActiveDirectory disabled");
            }

            // The space check runs only for a non-blank SpaceName that GetSpace resolves. A name
            // that yields null skips the check and sign-in still proceeds, so SpaceName "nope" for
            // a missing space still ends in a token.
            if (!string.IsNullOrWhiteSpace(request.SpaceName))
            {
                var space = _spacesManager.GetSpace(request.SpaceName);
                if (space != null)
                {
                    // A separate principal is built from the Windows user so the space's
                    // RetrieveStatusRequirement can be evaluated before sign-in.
                    var (identity, userContext) = EmWindowsAuthentificationAuthProvider.BuildIdentity(User, httpContextAccessor);
                    var principal = new ClaimsPrincipal(identity);

                    var authResult =
                        await _authorizationService.AuthorizeAsync(principal, new ResourceBase(space),
                            ContactOperations.RetrieveStatusRequirement);
                    if (!authResult.Succeeded)
                    {
                        return ErrorResponseBuilder.Forbidden($"Access to space '{request.SpaceName}' forbidden.");
                    }
                }
            }

            // Sign-in uses HttpContext.User, the Windows-authenticated principal, not the
            // principal built for the space check.
            var signinResult = await _authService.SignInAsync(AuthProviderType.ActiveDirectory,
                new AuthenticateByWindowClaimsRequest(HttpContext.User, request.RequestToken));

            if (signinResult.Succeeded)
            {
                var responseDto = new LoginResponseDto
                {
                    Token = signinResult.Token
                };

                return Ok(responseDto);
            }

            // Any unsuccessful sign-in is reported with the same generic UnauthorizedException.
            throw new UnauthorizedException("Something went wrong");
        }
    }
}
