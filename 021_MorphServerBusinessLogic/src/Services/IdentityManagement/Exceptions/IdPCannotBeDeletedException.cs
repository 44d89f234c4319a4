/*
 * Identity-management exception with a fixed message saying that a provider with the specified id
 * cannot be deleted; it takes no arguments and carries no extra data.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPCannotBeDeletedException : IdentityManagementException
    {
        public IdPCannotBeDeletedException() : base("Provider with the specified id cannot be deleted.")
        {

        }
    }
}
