/*
 * Identity-management exception that records a group name and the IdPIdDefinition it was looked up
 * against, and passes its message straight to the base exception.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;
using System;
using System.Security;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class ExternalSystemGroupIdentityNotResolved : IdentityManagementException
    {
        public string GroupName { get; }
        public IdPIdDefinition IdPIdDefinition { get; }

        public ExternalSystemGroupIdentityNotResolved(string message, string groupName, IdPIdDefinition idPIdDefinition)
            : base(message)
        {
            // Both values are required: a null for either makes the constructor throw
            // ArgumentNullException, so handlers can read these get-only properties without null
            // checks.
            GroupName = groupName ?? throw new ArgumentNullException(nameof(groupName));
            IdPIdDefinition = idPIdDefinition ?? throw new ArgumentNullException(nameof(idPIdDefinition));
        }
    }
}
