/*
 * Extension methods that narrow an IIdentity to one of the Morph identity types, accepting it only
 * when IsAuthenticated is true; they differ in what happens otherwise: the IP text, an exception,
 * or null.
 */
using System.Net;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Model
{
    public static class IdentityHelper
    {
        /// <summary>
        /// Any unauthenticated or non-Morph identity yields the IP's text form, so iPAddress must
        /// be non-null in that case.
        /// </summary>
        public static string GetUserName(this IIdentity identity, IPAddress iPAddress)
        {
            if (identity is MorphUserIdentityBase morphUserIdentityBase && morphUserIdentityBase.IsAuthenticated)
            {
                return morphUserIdentityBase.Name;
            }
            else return iPAddress.ToString();
        }

        /// <summary>
        /// Throws NotSupportedException for any other or unauthenticated identity, so callers such
        /// as CloseSessionsByUser depend on every stored principal carrying an authenticated Morph
        /// identity.
        /// </summary>
        public static MorphUserIdentityBase AsUserIdentityBase(this IIdentity identity)
        {
            if (identity is MorphUserIdentityBase morphUserIdentityBase && morphUserIdentityBase.IsAuthenticated)
                return morphUserIdentityBase;
            else throw new System.NotSupportedException();
        }

        public static PasswordProtectedSpaceIdentity AsPasswordProtectedSpaceOrDefault(this IIdentity identity)
        {
            if ((identity is PasswordProtectedSpaceIdentity psi) && psi.IsAuthenticated)
                return psi;
            else return null;
        }

        public static DomainUserIdentity AsDomainUserIdentityOrDefault(this IIdentity identity)
        {
            if ((identity is DomainUserIdentity dui) && dui.IsAuthenticated)
                return dui;
            else return null;
        }
    }
}
