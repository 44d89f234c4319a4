/*
 * Identity-management exception that pairs a message with an inner exception; unlike most
 * exceptions here, this class is not sealed.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public class IdPConnectionException : IdentityManagementException
    {
        public IdPConnectionException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
