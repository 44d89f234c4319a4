/*
 * Identity-management exception whose only content is a caller-supplied message, passed unchanged
 * to the base exception; it adds no properties of its own.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPMultipleEntitiesFoundException : IdentityManagementException
    {
        public IdPMultipleEntitiesFoundException(string message)
            : base(message)
        {
        }
    }
}
