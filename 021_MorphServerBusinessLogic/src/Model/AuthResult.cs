/*
 * Holds one authentication outcome; AuthSessionService.OpenSession accepts it only when
 * IsSuccessfull is true.
 */
using System.Security.Claims;

namespace Morph.Server.BusinessLogic.Model
{
    public class AuthResult
    {
        public bool IsSuccessfull { get; set; }

        public AuthProviderType ProviderType { get; set; }

        public string UserIp { get; set; }

        public ClaimsPrincipal Principal { get; set; }
    }
}
