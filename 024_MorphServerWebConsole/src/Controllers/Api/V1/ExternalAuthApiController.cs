/*
 * Signs users in through Windows authentication. One action starts an admin rescue login for
 * requests from the local machine. The other turns the Windows principal into a sign-in request
 * and returns a session token. Both actions require the Windows authentication scheme, and
 * WindowsLogin throws on failed sign-in instead of returning an error result.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.Dto.V1.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.AdminRescueAuth;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.UserSignIn;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/auth/external")]
    [ServiceFilter(typeof(ApiErrorFilterAttribute))]
    public class ExternalAuthApiController : Controller
    {
        private readonly IUserSignInService _userSignInService;
        private readonly ISignInContextBuilder _signInContextBuilder;

        public ExternalAuthApiController(IUserSignInService userSignInService, ISignInContextBuilder signInContextBuilder)
        {
            _userSignInService = userSignInService;
            _signInContextBuilder = signInContextBuilder;
        }

        [HttpPost("windows/admin-rescue-login")]
        [Authorize(AuthenticationSchemes = "Windows")]
        public async Task<IActionResult> RescueAdminLoginInit([FromBody] RescueAdminLoginInitRequestDto requestDto,  [FromServices] IAdminRescueAuthService adminRescueAuthService, CancellationToken cancellationToken)
        {
            // Requests that IsLocal does not treat as local are refused with Forbidden before any
            // claim is read.
            if (!HttpContext.IsLocal())
                return ErrorResponseBuilder.Forbidden("Feature not applicable");
            
            // Claims are taken from the authenticated Windows user under the RescueLogin identity
            // provider id; if that fails, the error text is returned as a general error.
            var claims = ExtIdPClaimsDataAdapter.FromWindowsPrincipal(WellKnownIdPId.RescueLogin,
                HttpContext.User);
            if (claims.IsOk)
            {
                // Passes the client's pipe handle, RndM and request token together with the
                // claims, and returns only the Sr value from the result.
                var res = await adminRescueAuthService.InitiateAsync(
                    new InitiateAdminRescueRequest(requestDto.PipeHandle, requestDto.RndM, requestDto.RequestToken, claims.ResultValue),
                    cancellationToken);
                var resDto = new RescueAdminLoginInitResponseDto
                {
                    Sr = res.Sr,
                };
                return Ok(resDto);
            }
            
            return ErrorResponseBuilder.GeneralError(claims.ErrorValue);
        }
        
        /// <summary>
        /// There are two routes: without an idPId segment the ADSeamless provider is used, and
        /// otherwise the segment, which must pass the idp route constraint, is parsed with
        /// IdPId.FromString.
        /// </summary>
        [HttpPost("windows")]
        [HttpPost("windows/{idPId:idp}")]
        [Authorize(AuthenticationSchemes = "Windows")]
        public async Task<IActionResult> WindowsLogin([FromBody] WindowsExternalLoginRequestDto request,
            [FromServices] IHttpContextAccessor httpContextAccessor,
            [FromRoute(Name="idPId")] string idPIdRaw,
            [FromQuery] bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            var principalSignInRequest = new WindowPrincipalSignInRequest(
                string.IsNullOrEmpty(idPIdRaw) ? WellKnownIdPId.ADSeamless : IdPId.FromString(idPIdRaw),
                HttpContext.User, request.RequestToken, keepSignedIn);
            // The sign-in context is built from the HTTP request details and scoped to generic
            // features; keepSignedIn comes from the query string.
            var signInResult = await _userSignInService.SignInAsync(principalSignInRequest,
                _signInContextBuilder.FromHttpRequestDetails(HttpContext.GetRequestDetails(), PredefinedSignInScope.GenericFeatures),
                cancellationToken);
            switch (signInResult)
            {
                case UserSignInResult.Success success:
                    return Ok(new LoginResponseDto
                    {
                        Token = success.Item.Token,
                    });
                // A failed sign-in throws UnauthorizedException with the reason meant for the
                // user; any other result type throws NotSupportedException.
                case UserSignInResult.Failed error:
                    throw new UnauthorizedException(error.Item.UserVisibleReason);
                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
