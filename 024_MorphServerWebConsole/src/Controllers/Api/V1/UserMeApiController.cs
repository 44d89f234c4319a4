/*
 * Reports who the calling initiator is to the web console, in two shapes. Authenticated puts the
 * resolved identity into exactly one of three DTO branches (real user, password-protected space,
 * anonymous). Me builds a flatter profile with authentication state, user id, admin permission and
 * connection facts. Both read the per-request initiator context that the class-level filter
 * requires, and both are marked to treat a wrong session as anonymous rather than fail. For web
 * users, Me first compares the auth cookie with the auth header and falls back to the fixed
 * anonymous profile when they disagree, before any authorization call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.V1.UserMe;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/user")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class UserMeApiController : BaseApiController
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly ICurrentInitiatorContext _currentInitiatorContext;

        public UserMeApiController(IAuthorizationService authorizationService, ICurrentInitiatorContext currentInitiatorContext)
        {
            _authorizationService = authorizationService;
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet("authenticated")]
        [AllowNoLicenceAccess]
        [TreatWrongSessionAsAnonymous]
        public IActionResult Authenticated()
        {
            var initiatorContext = _currentInitiatorContext.InitiatorContext;
            // The runtime type of the identity decides which one of RealUser, LegacyUser or
            // Anonymous is filled on the response; the other two stay unset.
            switch (initiatorContext.UserIdentity)
            {
                case RealUserIdentity real:
                {
                    // Optional values that are none become empty strings rather than nulls, and
                    // ExternalIdentity comes from the authentication record, not from the user
                    // identity.
                    var realUserDto = new RealAuthenticatedUserDto
                    {
                        Email = real.Email.NoneAsEmptyString(),
                        FullName = real.FullName.NoneAsEmptyString(),
                        ExternalIdentity = initiatorContext.InitiatorAuthentication.GetIdentity().NoneAsEmptyString(),
                        UserId = real.UserId.AsString(),
                        UserName = real.UserName.AsString(),
                        DisplayName = real.Name!
                    };
                    return Ok(new AuthenticatedUserDto { RealUser = realUserDto });
                }
                case PasswordProtectedSpaceIdentity legacy:
                {
                    var legacyDto = new LegacyAuthenticatedUserDto
                    {
                        SpaceName = legacy.SpaceName
                    };
                    return Ok(new AuthenticatedUserDto { LegacyUser = legacyDto });
                }
                case AnonymousUserIdentity:
                {
                    var anonDto = new AnonymousAuthenticatedUserDto
                    {
                        AnonymousDueWrongSession = this.HttpContext.Request.Headers.TryGetValue("X-TordaNix-Auth", out var _)
                    };
                    return Ok(new AuthenticatedUserDto { Anonymous = anonDto });
                }

                // Any identity type without a case here throws, so a new identity kind needs its
                // own branch in this switch.
                default:
                    throw new NotSupportedException();
            }
        }

        [HttpGet("me")]
        [AllowNoLicenceAccess]
        [TreatWrongSessionAsAnonymous]
        public async Task<UserMeDto> Me()
        {
            // Only user initiators of the web subtype get the cookie-against-header check; other
            // initiators go straight to authorization.
            if (_currentInitiatorContext.InitiatorContext.Initiator is InitiatorType.User u && u.u.Subtype.Equals(InitiatorUserSubtype.Web))
            {
                var hasAuthCookie = this.HttpContext.Request.Cookies.TryGetValue("X-TordaNix-Auth", out var cookieValue);
                var hasAuthHeader = this.HttpContext.Request.Headers.TryGetValue("X-TordaNix-Auth", out var headerValue);
                // Three things must all hold: the cookie is present, the header is present, and
                // the cookie equals the header's first value. For example, cookie "a" with header
                // "b" returns the anonymous profile. Extra header values are not compared.
                if (!hasAuthCookie || !hasAuthHeader || cookieValue!=headerValue.First())
                {
                    return NonAuthenticatedUserMeDto();
                }
            }

            // The outcome of the AdminAccess policy decides the only entry PermissionsList can
            // hold.
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentInitiatorContext.InitiatorContext, Policy.AdminAccess);
            var isAdmin = authorizationResult.Succeeded;
            // Anonymity is judged from the ASP.NET Core principal, separately from the initiator
            // context used for the policy check.
            var isAnonymous = IdentityHelper.IsAnonymous(User.Identity!);

            string? userId = null;
            if (_currentInitiatorContext.InitiatorContext.UserIdentity is RealUserIdentity r)
            {
                userId = r.UserId.AsString();
            }

            return new UserMeDto
            {
                IdentityName = User.Identity.Name,
                DisplayName = isAnonymous ? string.Empty : User.Identity.Name,
                IsAuthenticated = !isAnonymous,

                UserId = userId,

                PermissionsList = isAdmin
                    ? new[] {UserMePermissions.AdminAccess}
                    : new UserMePermissions[0],
                CurrentHttpConnection = new UserMeCurrentHttpConnectionDto
                {
                    IsHttps = HttpContext.Request.IsHttps,
                    IsLocalRequest = HttpContext.IsLocal()
                }
            };
        }

        /// <summary>
        /// This fixed anonymous profile is used when the web cookie/header check fails, and it
        /// still reports the real HTTPS and locality of the connection.
        /// </summary>
        private UserMeDto NonAuthenticatedUserMeDto()
        {
            return new UserMeDto
            {
                IdentityName = "Anonymous",
                DisplayName = string.Empty,
                IsAuthenticated = false,

                UserId = null,

                PermissionsList = new UserMePermissions[0],
                CurrentHttpConnection = new UserMeCurrentHttpConnectionDto
                {
                    IsHttps = HttpContext.Request.IsHttps,
                    IsLocalRequest = HttpContext.IsLocal()
                }
            };
        }
    }
}
