/*
 * Identity-management exception carrying a message, with a second constructor that also keeps an
 * inner exception so the underlying cause stays reachable through InnerException.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPNotConfiguredException : IdentityManagementException
    {
        public IdPNotConfiguredException(string message) : base(message)
        {

        }

        public IdPNotConfiguredException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
