/*
 * Declares the authorization entry points, each taking the initiator's context, the requirements
 * and a cancellation token. Two overloads return an AuthorizationResult, one with a resource and
 * one without. EnsurePermissionAsync also takes a resource and a message.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IAuthorizationService
{
    Task<AuthorizationResult> AuthorizeAsync(InitiatorContext initiatorContext, IEnumerable<IAuthorizationRequirement> requirements, CancellationToken cancellationToken);
    Task<AuthorizationResult> AuthorizeAsync(InitiatorContext initiatorContext, object resource, IEnumerable<IAuthorizationRequirement> requirements, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the two overloads, this returns no AuthorizationResult; the caller only awaits the
    /// task.
    /// </summary>
    Task EnsurePermissionAsync(InitiatorContext initiatorContext, object resource, IEnumerable<IAuthorizationRequirement> requirements, string message, CancellationToken cancellationToken);
}
