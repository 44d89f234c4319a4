/*
 * Identity-management exception that records a fully qualified user name and the IdPIdDefinition
 * it was resolved against, and passes its message unchanged to the base exception.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;
using System;
using System.Net.Http;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class ExternalSystemUserIdentityNotResolved : IdentityManagementException
    {
        public string FullyQualifiedName { get; }
        public IdPIdDefinition IdPIdDefinition { get; }

        public ExternalSystemUserIdentityNotResolved(string message, string fullyQualifiedName,  IdPIdDefinition idPIdDefinition)
            : base(message)
        {
            // A null name or definition makes the constructor throw ArgumentNullException instead
            // of producing an exception with missing data, so both get-only properties are always
            // set.
            FullyQualifiedName = fullyQualifiedName ?? throw new ArgumentNullException(nameof(fullyQualifiedName));
            IdPIdDefinition = idPIdDefinition ?? throw new ArgumentNullException(nameof(idPIdDefinition));
        }
    }
}
