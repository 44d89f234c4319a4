using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization
{
    /// <summary>
    /// Builds what the handlers see from the initiator of a request: its identity, initiator type and
    /// effective permissions, beside the requirements and the resource to check.
    /// </summary>
    public class DefaultAuthorizationHandlerContextFactory : IAuthorizationHandlerContextFactory
    {
        public AuthorizationHandlerContext CreateContext(IEnumerable<IAuthorizationRequirement> requirements, InitiatorContext initiatorContext, FSharpOption<object> resource) =>
            new AuthorizationHandlerContext
            {
                user = initiatorContext.userIdentity,
                resource = resource,
                initiator = initiatorContext.initiator,
                effectivePermissions = initiatorContext.effectivePermissions,
                requirements = requirements.ToArray()
            };
    }
}
