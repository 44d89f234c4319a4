using System;
using System.Collections.Generic;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Request to persist a shared-connectors save in a space whose save mode is
/// Capsule writes. The caller has resolved which row (base or personal) and which
/// of <see cref="CapsuleDiffKinds"/> is being edited; this request carries the
/// XML the form persisted and the optimistic-concurrency tokens needed to perform
/// the save atomically.
/// </summary>
public sealed class CapsuleSaveRequest
{
    /// <summary>Connector id this save targets.</summary>
    public Guid ConnectorId { get; init; }

    /// <summary>
    /// The Editor's plaintext-equality token, used to wire up the soft-conflict
    /// overload flow without being injected at our XML.
    /// </summary>
    public string SharedSaveToken { get; init; }

    /// <summary>
    /// The token produced by <see cref="ICredentialCapsuleProjectionService"/> for
    /// the personal row, or <c>null</c> if the connector is not capsule-capable.
    /// </summary>
    public string? CapsuleSaveToken { get; init; }

    /// <summary>The XML the form persisted.</summary>
    public string EditedXmlValue { get; init; } = "";

    /// <summary>Write password hash from the controller's cross-operation gate (or <c>null</c> if not gated).</summary>
    public string? WritePasswordHash { get; init; }
}

/// <summary>
/// Create-only request for personal capsules. Carries the driver-typed
/// <see cref="SerializedConnectorData"/> the connector's own
/// <see cref="Morph.CSContracts.DataServices.IConnectorDataService"/> produced when
/// parsing the exact XML the form submitted. Callers must not serialize hand-built
/// connector CDATA, because connector PasswordLocation (<c>file</c> vs embedded) affects
/// the valid wire shape while both shapes can carry the same logical credentials.
/// </summary>
public sealed class CapsuleCreateRequest
{
    /// <summary>Connector id this capsule will be attached to.</summary>
    public Guid ConnectorId { get; init; }

    /// <summary>
    /// Driver-typed capsule data serialized from a known IConnectorDataService
    /// after it parses the user's form XML.
    /// </summary>
    public SerializedConnectorData ConnectorData { get; init; } = new();

    /// <summary>Write password hash from the controller's cross-operation gate (or <c>null</c> if not gated).</summary>
    public string? WritePasswordHash { get; init; }

    /// <summary>User name (for error reporting; never echoed back to the user).</summary>
    public string UserName { get; init; } = "";
}

/// <summary>
/// Structured-form save request for the "You only (capsule)" personal editor. Carries the
/// driver's profile key (echoed by
/// <see cref="Morph.CSContracts.DataConnectors.Capsules.ICapsuleBackedConnector.UiProfileKey"/>)
/// and the typed form values the user supplied. Values are delivered as a flat string map keyed
/// by <see cref="Morph.CSContracts.DataConnectors.Capsules.PersonalCredentialUiField.GetFieldKey"/>
/// which each profile derives deterministically from its concrete library capsule type — so the
/// contract carries no driver-library reference, and MorphServer never routes on a driver name.
/// </summary>
public sealed class CapsuleByFormSaveRequest
{
    /// <summary>Connector id this save targets.</summary>
    public Guid ConnectorId { get; init; }

    /// <summary>The capsule-save token echoed back from the read projection.</summary>
    public string CapsuleSaveToken { get; init; }

    /// <summary>The driver capsule's UI profile key; the orchestrator asserts it matches the connector's current driver.</summary>
    public string UiProfileKey { get; init; } = "";

    /// <summary>One value per input field unlocked for capsule writes, keyed by <c>GetFieldKey(type)</c>.</summary>
    public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>();
}

/// <summary>
/// Outcome of a capsule save attempt. Each <see cref="CapsuleSaveOutcome"/> value is
/// deliberately one-of — the API maps them to discrete 4xx/2xx responses without
/// further interpretation.
/// </summary>
public sealed class CapsuleSaveResult
{
    /// <summary>
    /// Exactly one outcome applies per result. The other properties are meaningful only for the
    /// outcomes named in their own comments.
    /// </summary>
    public CapsuleSaveOutcome Outcome { get; init; }

    /// <summary>Set only when <see cref="Outcome"/> is <see cref="CapsuleSaveOutcome.Saved"/>. The re-written shared connector row.</summary>
    public SharedConnector? UpdatedSharedConnector { get; init; }

    /// <summary>Set only when <see cref="Outcome"/> is <see cref="CapsuleSaveOutcome.Saved"/> and a capsule row was written/cleared.</summary>
    public long? UpdatedCapsuleRowVersion { get; init; }

    /// <summary>
    /// Set only when <see cref="Outcome"/> is <see cref="CapsuleSaveOutcome.Saved"/>.
    /// Carries the diff kinds the save actually applied. A capsule write with no
    /// enabled input fields (e.g. <see cref="PasswordLocation.embedded"/> with
    /// <c>{UserName, Password}</c> both suppressed) surfaces here as
    /// <see cref="CapsuleDiffKinds.None"/> — the caller should treat that as a
    /// silent no-op rather than emboldened success, since no row was actually
    /// created or updated.
    /// </summary>
    public CapsuleDiffKinds AppliedDiffKinds { get; init; }

    /// <summary>Diagnostic; populated for the two error outcomes and the rejected gate.</summary>
    public string? ErrorMessage { get; init; }
}
