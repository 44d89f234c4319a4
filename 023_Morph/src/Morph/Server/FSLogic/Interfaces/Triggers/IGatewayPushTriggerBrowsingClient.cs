/*
 * Browses a gateway push target: it lists partitions for a configuration, and lists folders at a
 * path within an optional partition.
 */
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushTriggerBrowsingClient
{
    /// <summary>
    /// The partition is an F# option, while the path is a plain string.
    /// </summary>
    Task<FoldersListResponse> ListFoldersAsync(GatewayPushConfiguration configuration, FSharpOption<string> partition, string path, CancellationToken ct);

    Task<PartitionsListResponse> ListPartitionsAsync(GatewayPushConfiguration configuration, CancellationToken ct);
}
