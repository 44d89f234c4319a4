/*
 * Identity-management exception with a fixed message stating that no provider exists for the
 * specified id; it takes no arguments and carries no extra data.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPMissingException : IdentityManagementException
    {
        public IdPMissingException() : base("Provider with the specified id does not exist.")
        {

        }
    }
}
