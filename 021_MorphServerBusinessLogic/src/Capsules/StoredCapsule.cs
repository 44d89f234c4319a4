using System;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Typed payload delivered by a <see cref="ICapsuleRepository"/> read. The repository hands the
/// configured driver's deserialized <see cref="Morph.CSContracts.DataConnectors.Capsules.ICredentialCapsule"/>
/// back untouched — the store carries no driver names and does not parse the inner payload.
/// Codec-level envelope decode still lives on <see cref="ICapsulePayloadCodec"/>; the
/// capability-bound <see cref="Morph.CSContracts.DataConnectors.Capsules.IDataConnectorCapsuleRouter"/>
/// runs the driver's deserializer afterwards.
/// </summary>
public sealed class StoredCapsule
{
    /// <summary>
    /// The driver-typed capsule, already run through the driver's
    /// <see cref="Morph.CSContracts.DataConnectors.Capsules.ICredentialCapsuleSerializer"/> by
    /// <see cref="ICapsulePayloadCodec.TryDeserializeEnvelope"/>. Always implements
    /// <see cref="Morph.CSContracts.DataConnectors.Capsules.ICredentialCapsule"/>.
    /// </summary>
    public object TypedCapsule { get; init; }

    /// <summary>
    /// The row version is the optimistic-concurrency value. It is reported back as
    /// UpdatedCapsuleRowVersion after a save.
    /// </summary>
    public long RowVersion { get; init; }

    /// <summary>
    /// Kept alongside UpdatedUtc; the two separate the first write from later rewrites of the same
    /// row.
    /// </summary>
    public DateTime CreatedUtc { get; init; }

    /// <summary>
    /// Both timestamps are DateTime with a Utc suffix; the shown code applies no Kind or
    /// conversion.
    /// </summary>
    public DateTime UpdatedUtc { get; init; }

    /// <summary>
    /// Envelope schema version stamped by the driver at write time (e.g. <c>"1"</c>). Empty string
    /// for capsules saved before the standard was introduced.
    /// </summary>
    public string CapsuleSchemaVersion { get; init; } = "";

    /// <summary>
    /// SHA-256 hex of the driver's <see cref="Morph.CSContracts.DataConnectors.Capsules.ICredentialCapsuleSerializer.AuthShapeIdentifier"/>,
    /// stamped at write time. A non-empty mismatch with the current driver is the transport-boundary
    /// signal that the capsule was saved against an older <c>AuthenticationType</c> — the row is
    /// surfaced through <c>GetCapsuleAuthShapeMismatch</c> / <c>PurgeCapsulesForAuthShape</c>.
    /// </summary>
    public string AuthShapeFingerprint { get; init; } = "";
}
