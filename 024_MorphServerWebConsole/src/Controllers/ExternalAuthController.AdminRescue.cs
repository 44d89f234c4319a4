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
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.ViewModels;
using UserPermissions = Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.WebConsole.Controllers{
    /// <summary>
    /// Entry points for external sign-in: rescue admin, Windows, OpenID Connect redirects and
    /// callbacks, and back-channel logout.
    /// </summary>
    [Route("externalAuth")]
    [ServiceFilter(typeof(WebErrorFilterAttribute))]
    public partial class ExternalAuthController : Controller
    {
        private readonly IUserSignInService _userSignInService;
        private readonly ITordaNixAuthCookieBuilder _authCookieBuilder;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly ISignInContextBuilder _signInContextBuilder;
        private readonly IUserSessionService _userSessionService;

        [HttpGet("adminRescueLogin")]
        [TreatWrongSessionAsAnonymous]
        public async Task<IActionResult> AdminRescueLogin([FromQuery] string rescueToken, [FromQuery] string requestToken , CancellationToken cancellationToken)
        {
            // The rescue login is served only to local requests. Any other caller gets 404, so the
            // endpoint does not reveal that it exists.
            if (!Request.IsLocal())
            {
                return NotFound();
            }

            // Before a new rescue sign-in starts, every open rescue-login session is closed, so at
            // most one rescue admin session is live at a time.
            _userSessionService.CloseByIdPId(_initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewSystemModule("RescueAdminLogin")), WellKnownIdPId.RescueLogin, UserSessionCloseReason.MultipleSessionsNotAllowed);

            // The old auth cookie is dropped first. A failed sign-in then leaves the browser
            // without the previous session's cookie.
            Response.Cookies.Delete("X-TordaNix-Auth");
                
            var signInResult = await _userSignInService.SignInAsync(
                new RescueAdminSignInRequest(rescueToken, requestToken),
                _signInContextBuilder.FromHttpRequestDetails(HttpContext.GetRequestDetailsAsWebUser(), UserPermissions.PredefinedSignInScope.GenericFeaturesAndAdmin) , cancellationToken);
            return HandleSignInResult(signInResult, model => View("AdminRescueLogin", model));
        }
        
        private IActionResult ForbiddenView(string message)
        {
            var viewResult = View("Error", message);
            viewResult.StatusCode = StatusCodes.Status403Forbidden;
            return viewResult;
        } 
        
        /// <summary>
        /// This is the single place where a successful sign-in gets its auth cookie. If no failure
        /// handler is supplied, the failure reason is shown as a 403 view.
        /// </summary>
        private IActionResult HandleSignInResult(UserSignInResult result, 
                                                 Func<ExternalAuthViewModel, IActionResult> successHandler, 
                                                 Func<UserSignInResult.Failed, IActionResult>? failureHandler = null)
        {
            failureHandler ??= failure => ForbiddenView(failure.Item.UserVisibleReason);
            
            switch (result)
            {
                case UserSignInResult.Success success:
                    // The cookie is appended before the view result is returned, so it goes out
                    // with the success response.
                    _authCookieBuilder.Build(success.Item.Token, success.Item.TokenExpiresOn, success.Item.KeepSignedIn)
                                      .AppendTo(Response.Cookies);

                    var model = new ExternalAuthViewModel { Token = success.Item.Token };
                    return successHandler(model);
                
                case UserSignInResult.Failed failure:
                    return failureHandler(failure);

                default: 
                    // The result is neither Success nor Failed, so the only case expected here is
                    // a pending device authorization. Any other case throws.
                    if (result.IsDeviceAuthPending)
                    {
                        return View("DesktopLogin");
                    }

                    throw new NotSupportedException(); //Must be unreachable
            }
        }
        
    }
}
