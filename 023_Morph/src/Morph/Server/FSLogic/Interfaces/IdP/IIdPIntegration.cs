/*
 * An identity provider integration that extends the resolver description. It looks up external
 * users and groups by fully qualified name, asynchronously and with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using Morph.Engine;
using Microsoft.FSharp.Core;
using IcedTasks;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IIdPIntegration : IIdPResolverDescription
{
    /// <summary>
    /// Both lookups wrap their result in an F# option.
    /// </summary>
    Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);
    Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken);
}
