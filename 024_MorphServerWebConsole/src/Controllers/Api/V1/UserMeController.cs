/*
 * Serves GET api/v1/user/me and describes the caller to anyone, including anonymous and unlicensed
 * requests. It evaluates the "AdminAccess" policy through IAuthorizationService. It then fills a
 * UserMeDto with the identity name, the authentication state, an Administrator permission for
 * admins, and whether the connection is HTTPS and local.
 */
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.V1.UserMe;
using Morph.Server.WebConsole.Authorization;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Возвращает информацию о текущем пользователе
    /// </summary>
    [Route("api/v1/user/me")]
    [AllowAnonymous]
    public class UserMeController : BaseApiController
    {
        private readonly IAuthorizationService _authorizationService;

        public UserMeController(IAuthorizationService authorizationService) 
        {
            _authorizationService = authorizationService;
        }
        
        /// <summary>
        /// Заполняет данными текущего пользователя
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AllowAnonymous]
        [AllowNoLicenceAccess]
        public async Task<UserMeDto> Me()
        {
            // Only Succeeded is used; the reasons behind a failed policy result are discarded.
            var isAdmin =
                (await _authorizationService.AuthorizeAsync(
                    User, "AdminAccess")).Succeeded;

            // An admin counts as a domain user here even when the identity is not a domain
            // identity.
            var isRegularDomainUser =
                isAdmin || IdentityHelper.AsDomainUserIdentityOrDefault(User.Identity) != null;

            var userPermissions = new UserMeDto();
            userPermissions.IdentityName = User.Identity.Name;
            // A non-domain, non-admin caller gets an empty DisplayName, while IdentityName still
            // carries User.Identity.Name.
            userPermissions.DisplayName = isRegularDomainUser ? User.Identity.Name : string.Empty;

            userPermissions.IsAuthenticated = User.Identity.IsAuthenticated;

            var isAdminList = new[] {UserMePermissions.Administrator};
            // Administrator is the only permission this endpoint reports; everyone else gets an
            // empty array rather than null.
            userPermissions.PermissionsList = isAdmin ? isAdminList : new UserMePermissions[] { };

            // Reports the transport of the current request, so a client can tell an HTTPS or local
            // connection apart.
            userPermissions.CurrentHttpConnection = new UserMeCurrentHttpConnectionDto()
            {
                IsHttps = HttpContext.Request.IsHttps,
                IsLocalRequest = HttpContext.IsLocal(),
            };

            return userPermissions;
        }
    }
}
