/*
 * Identity-management exception about a missing claim, built either from a full message or by a
 * factory that composes one from the claim's name.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPExtClaimMissingException : IdentityManagementException
    {
        public IdPExtClaimMissingException(string message) : base(message)
        {

        }

        /// <summary>
        /// For example, claimName "email" produces the message: Required claim 'email' is missing.
        /// </summary>
        public static IdPExtClaimMissingException FromClaimName(string claimName)
        {
            return new IdPExtClaimMissingException(message: $"Required claim '{claimName}' is missing.");
        }
    }
}
