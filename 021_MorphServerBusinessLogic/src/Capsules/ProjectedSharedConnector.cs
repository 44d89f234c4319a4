using System.Collections.Generic;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Server.BusinessLogic.Model;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Read-side DTO that pairs a shared connector record with everything the UI needs to render
/// the right editor, the right inline warning, and — when the capsule owns the eligible
/// fields — a projected connector whose credential slots are filled from the capsule.
/// <para>
/// Built by <see cref="ICredentialCapsuleProjectionService"/>. Role C's resolver builds its
/// driver-shaped input by reading <see cref="ProjectedConnector"/> and firing
/// <c>IDataConnectorCapsuleRouter.ApplyRuntimeCapsule</c>.
/// </para>
/// </summary>
public sealed class ProjectedSharedConnector
{
    /// <summary>The original on-disk shared connector. Untouched — never mutated by the projection layer.</summary>
    public SharedConnector Original { get; init; }

    /// <summary>
    /// Driver-shaped connector with the capsule applied. <c>null</c> when the connector is not
    /// capsule-capable or when the capsule payload could not be applied (the latter also sets
    /// <see cref="CapsuleStatus"/>). Always <c>null</c> when <see cref="CapsuleStatus"/> is
    /// <see cref="Capsules.CapsuleStatus.Missing"/>.
    /// </summary>
    public DataConnectorBase? ProjectedConnector { get; init; }

    /// <summary>The connector's raw XML, suitable for the generic edit form.</summary>
    public required string ProjectedConnectorXml { get; init; }

    /// <summary>The driver's chosen credential scope. <c>SharedPayload</c> is the default for any driver that does not override.</summary>
    public ConnectorCredentialScope CredentialScope { get; init; }

    /// <summary>Three-way capsule status for this target. <see cref="Capsules.CapsuleStatus.None"/> on any non-UserCapsule driver.</summary>
    public CapsuleStatus CapsuleStatus { get; init; }

    /// <summary>Editor mode the UI should render — generic, capsule personal, or WritePasswordGate.</summary>
    public ConnectorEditorMode EditorMode { get; init; }

    /// <summary>UI profile key declared by the driver, or <c>null</c> when the driver does not declare one.</summary>
    public string? CapsuleUiProfileKey { get; init; }

    /// <summary>Whether the caller is allowed to edit non-credential base fields under this connector.</summary>
    public bool CanEditBase { get; init; }

    /// <summary>Whether the caller is allowed to save under the "this space only" alternative (Admin).</summary>
    public bool CanAuthorizePerSpace { get; init; }

    /// <summary>Whether the caller is allowed to save under the "everyone in this space" alternative (Space Administrator).</summary>
    public bool CanAuthorizePerUser { get; init; }

    /// <summary>
    /// Stable opaque token the caller must echo on base-setting saves. Empty when the space has
    /// no encryption key → falls back to today's plaintext-equality optimistic matcher (Role A1).
    /// </summary>
    public string SharedSaveToken { get; init; }

    /// <summary>
    /// Stable opaque token the caller must echo on personal-menu saves. <c>null</c> when the
    /// connector is not capsule-capable.
    /// </summary>
    public string? CapsuleSaveToken { get; init; }

    /// <summary>
    /// Capsule database mutable-state behavior declared by the runtime router. <see cref="CapsuleMutableStateMode.NoProvider"/>
    /// is the default for every non-migrated capsule driver; the legacy shared-payload behavior is
    /// preserved bit-for-bit unless the driver explicitly opts in.
    /// </summary>
    public CapsuleMutableStateMode MutableStateMode { get; init; }

    /// <summary>
    /// Read-only runtime connectivity for UI and Test Connection D/U diagnostics. <c>null</c> when
    /// the connector is not capsule-capable. Recomputed on read and never persisted; do NOT treat
    /// this as part of <see cref="CapsuleStatus"/>.
    /// </summary>
    public RuntimeConnectorCredentialStatus? RuntimeCredentialStatus { get; init; }

    /// <summary>
    /// Driver-typed capsule values in the order declared by the decorator's
    /// <see cref="Morph.CSContracts.DataConnectors.Capsules.PersonalCredentialUiProfileMember"/>
    /// set. Populated only when <see cref="EditorMode"/> is the personal capsule editor
    /// (i.e. the capsule exists) so the
    /// UI's capsule-by-form editor can prefill its existing fields. The capsule fields on
    /// <see cref="ProjectedConnector"/> may be empty or partial when the capsule mix
    /// doesn't cover every member — <see cref="CapsuleFormValues"/> is the canonical source
    /// the form prefills from. <c>null</c> on every other editor mode.
    /// </summary>
    public IReadOnlyDictionary<string, string>? CapsuleFormValues { get; init; }
}
