using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// View of a space's shared connector collection — the raw rows plus the wire-level wrapping
/// the file carries — paired with per-row capsule projection. The write-password flag is
/// space-wide and lives at the collection level so the board/connector UI can gate the whole
/// page on it without chasing it through every row.
/// </summary>
public sealed class ProjectedSharedConnectorCollection
{
    /// <summary>
    /// Whether the space itself has a write password set. The Board UI uses this to decide
    /// whether to render the unlock gate; the per-row state lives on <see cref="Items"/>.
    /// </summary>
    public bool IsWritePasswordRequired { get; init; }

    /// <summary>
    /// Per-row projected connectors in the same order the underlying collection returned them.
    /// </summary>
    public IReadOnlyList<ProjectedSharedConnector> Items { get; init; } = System.Array.Empty<ProjectedSharedConnector>();
}
