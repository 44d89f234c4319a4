/*
 * Identity-management exception for a provider id conflict; the parameterless constructor chains
 * to the message constructor with a default text, so both paths end in one base call.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPIdConflictException : IdentityManagementException
    {
        public IdPIdConflictException() : this("Provider with the specified id already exists.")
        {

        }

        public IdPIdConflictException(string message) : base(message)
        {

        }
    }
}
