/*
 * Holds the principal, session and IP of the current caller, either created with Build or filled
 * in place by Replace and SetDefaults; AnonUserIdentity is an identity that always reports itself
 * unauthenticated.
 */
using System.Net;
using System.Security.Claims;

namespace Morph.Server.BusinessLogic.Model
{
    public class CurrentUserContext
    {
        public ClaimsPrincipal MorphUserPrincipal { get; private set; }

        public UserSessionBase UserSession { get; private set; }

        public IPAddress Ip { get; set; }

        public static CurrentUserContext Build(ClaimsPrincipal principal, UserSessionBase session)
        {
            return new CurrentUserContext { MorphUserPrincipal = principal, UserSession = session };
        }

        /// <summary>
        /// Copies only the principal and the session from the other context, keeps this instance's
        /// Ip, and returns this so calls can be chained.
        /// </summary>
        public CurrentUserContext Replace(CurrentUserContext context)
        {
            this.MorphUserPrincipal = context.MorphUserPrincipal;
            this.UserSession = context.UserSession;
            return this;
        }

        /// <summary>
        /// MorphUserPrincipal is left as it was; only the session and the IP are reset.
        /// </summary>
        public void SetDefaults(IPAddress remoteIpAddress)
        {
            this.UserSession = new AnonymousSession();
            this.Ip = remoteIpAddress;
        }
    }

    public class AnonUserIdentity : System.Security.Principal.IIdentity
    {
        public string Name => "Anonymous";

        public string AuthenticationType => "None";

        public bool IsAuthenticated => false;
    }
}
