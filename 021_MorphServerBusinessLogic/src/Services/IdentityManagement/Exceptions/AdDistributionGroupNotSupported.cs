/*
 * Identity-management exception that carries the name of the group it concerns. A null group name
 * is rejected with ArgumentNullException, so a thrown instance always has a GroupName.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;
using System;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class AdDistributionGroupNotSupported : IdentityManagementException
    {
        public string GroupName { get; }
        public AdDistributionGroupNotSupported(string message, string groupName)
            : base(message)
        {
            GroupName = groupName ?? throw new ArgumentNullException(nameof(groupName));
        }
    }
}
