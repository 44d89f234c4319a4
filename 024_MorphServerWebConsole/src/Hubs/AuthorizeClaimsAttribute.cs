using System;
using System.Security.Claims;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Morph.Server.WebConsole.Hubs
{
    /// <summary>
    /// SignalR authorization that admits a caller whose principal is a ClaimsPrincipal and passes the base checks. The two
    /// overrides below only defer to the base class, so all of the decision sits in UserAuthorized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class AuthorizeClaimsAttribute : AuthorizeAttribute
    {
        public override bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request)
        {
            return base.AuthorizeHubConnection(hubDescriptor, request);
        }

        public override bool AuthorizeHubMethodInvocation(
            IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod)
        {
            return base.AuthorizeHubMethodInvocation(hubIncomingInvokerContext, appliesToMethod);
        }

        /// <summary>
        /// A null principal throws rather than being refused. Any principal that is not a
        /// ClaimsPrincipal is refused.
        /// </summary>
        protected override bool UserAuthorized(System.Security.Principal.IPrincipal user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            var baClaim = user as ClaimsPrincipal;

            if (baClaim != null) return base.UserAuthorized(user);
            return false;
        }
    }
}
