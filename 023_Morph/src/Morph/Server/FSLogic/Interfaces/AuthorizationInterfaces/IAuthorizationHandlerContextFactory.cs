/*
 * Builds an authorization handler context from the requirements to check, the initiator's context
 * and an optional resource.
 */
using System.Collections.Generic;
using Ply;
using Morph.Engine;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IAuthorizationHandlerContextFactory
{
    /// <summary>
    /// The resource is wrapped in an F# option, so it may be absent.
    /// </summary>
    AuthorizationHandlerContext CreateContext
        (IEnumerable<IAuthorizationRequirement> requirements,
        InitiatorContext initiatorContext,
        FSharpOption<object> resource);
}
