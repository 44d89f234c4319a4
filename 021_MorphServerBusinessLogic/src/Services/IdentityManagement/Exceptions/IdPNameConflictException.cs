/*
 * Identity-management exception for a provider name clash; the parameterless constructor supplies
 * a default message by chaining to the message constructor, which alone calls the base.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPNameConflictException : IdentityManagementException
    {
        public IdPNameConflictException() : this("A provider with the specified name already exists.")
        {
            
        }

        public IdPNameConflictException(string message) : base(message)
        {
            
        }
    }
}
