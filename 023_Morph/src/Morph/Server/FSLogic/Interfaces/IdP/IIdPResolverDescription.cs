/*
 * Describes what an identity provider can resolve: its enabled state, its definition, whether it
 * resolves users or groups, whether user resolution is deferred, and the form fields for each.
 */
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IIdPResolverDescription
{
    bool IsEnabled { get; }
    IdPIdDefinition IdPIdDefinition { get; }
    bool CanResolveUser { get; }
    bool CanResolveGroup { get; }
    bool DefersResolvingUser { get; }
    IdPFormFieldConfiguration[] GroupFields { get; }
    IdPFormFieldConfiguration[] UserFields { get; }
}
