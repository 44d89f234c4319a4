/*
 * Bridges the untyped router interface to typed hooks for one connector type and one capsule type.
 * Each public entry point null-checks its arguments and requires every connector argument to be a
 * TConnector, throwing InvalidOperationException that names the expected and actual types
 * otherwise. It then casts the capsule with `as` and hands everything to an abstract typed method.
 * Subclasses also supply the schema version, profile key, auth-shape fingerprint and mutable-state
 * mode. The editor-field defaults are only allowed for connectors whose UI profile is not
 * form-shaped.
 */
namespace Morph.CSContracts.DataConnectors.Capsules;

using System;
using System.Collections.Generic;



/// <summary>
/// Typed adapter letting <see cref="IDataConnectorCapsuleRouter"/> work with
/// per-connector Capsule classes that capture secrets.
/// </summary>
public abstract class DataConnectorCapsuleRouter<TConnector, TCapsule> : IDataConnectorCapsuleRouter
    where TConnector : DataConnectorBase, new()
    where TCapsule : class, new()
{
    public Type ConnectorType => typeof(TConnector);
    public Type CapsuleType => typeof(TCapsule);

    public abstract string CapsuleSchemaVersion { get; }
    public abstract string GetUiProfileKey(DataConnectorBase sharedConnector);
    public abstract string ComputeAuthShapeFingerprint(DataConnectorBase sharedConnector);
    public abstract CapsuleMutableStateMode GetMutableStateMode(DataConnectorBase sharedConnector);
    public virtual bool SupportsPerUser(DataConnectorBase sharedConnector) => true;

    /// <summary>
    /// Relies on the new() constraint, so each call builds a fresh capsule.
    /// </summary>
    public object CreateEmptyCapsule() => new TCapsule();

    public CapsuleProjectionResult Project(DataConnectorBase sharedConnectorClone, object capsule, bool hasUsableCapsule)
    {
        // The capsule itself is not null-checked; a null capsule reaches ProjectTyped as null.
        ArgumentNullException.ThrowIfNull(sharedConnectorClone, nameof(sharedConnectorClone));

        if (sharedConnectorClone is not TConnector connector)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} expects a {typeof(TConnector).Name}, got {sharedConnectorClone.GetType().Name}.");
        }

        // `as` gives null both for a missing capsule and for one of another type, so the typed
        // hook cannot tell these apart; hasUsableCapsule travels separately.
        var typedCapsule = capsule as TCapsule;
        return ProjectTyped(connector, typedCapsule, hasUsableCapsule);
    }

    protected abstract CapsuleProjectionResult ProjectTyped(TConnector sharedConnectorClone, TCapsule? capsule, bool hasUsableCapsule);

    public CapsuleSplitResult SplitForSave(DataConnectorBase currentSharedConnector, object? currentCapsule, DataConnectorBase editedProjection)
    {
        ArgumentNullException.ThrowIfNull(currentSharedConnector, nameof(currentSharedConnector));
        ArgumentNullException.ThrowIfNull(editedProjection, nameof(editedProjection));

        // Both the stored connector and the edited projection must be TConnector; the stored one
        // is checked first, so its type appears in the error when both are wrong.
        if (currentSharedConnector is not TConnector shared)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} expects a {typeof(TConnector).Name}, got {currentSharedConnector.GetType().Name}.");
        }
        if (editedProjection is not TConnector edited)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} expects a {typeof(TConnector).Name}, got {editedProjection.GetType().Name}.");
        }

        var typedCapsule = currentCapsule as TCapsule;
        return SplitForSaveTyped(shared, typedCapsule, edited);
    }

    protected abstract CapsuleSplitResult SplitForSaveTyped(TConnector currentSharedConnector, TCapsule? currentCapsule, TConnector editedProjection);

    /// <summary>
    /// The returned object is whatever MaterializeFromFormTyped builds. The current capsule may be
    /// null or of another type and then arrives as null.
    /// </summary>
    public object MaterializeFromForm(DataConnectorBase sharedConnector, IReadOnlyDictionary<string, string?> submittedValues, object? currentCapsule)
    {
        ArgumentNullException.ThrowIfNull(sharedConnector, nameof(sharedConnector));
        ArgumentNullException.ThrowIfNull(submittedValues, nameof(submittedValues));

        if (sharedConnector is not TConnector connector)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} expects a {typeof(TConnector).Name}, got {sharedConnector.GetType().Name}.");
        }

        var typedCapsule = currentCapsule as TCapsule;
        return MaterializeFromFormTyped(connector, submittedValues, typedCapsule);
    }

    protected abstract TCapsule MaterializeFromFormTyped(TConnector sharedConnector, IReadOnlyDictionary<string, string?> submittedValues, TCapsule? currentCapsule);

    public IReadOnlyDictionary<string, string?> ExtractFormValues(DataConnectorBase sharedConnector)
    {
        ArgumentNullException.ThrowIfNull(sharedConnector, nameof(sharedConnector));

        if (sharedConnector is not TConnector connector)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} expects a {typeof(TConnector).Name}, got {sharedConnector.GetType().Name}.");
        }

        return ExtractFormValuesTyped(connector);
    }

    protected abstract IReadOnlyDictionary<string, string?> ExtractFormValuesTyped(TConnector sharedConnector);

    /// <summary>
    /// One shared empty dictionary, exposed only through the read-only interface, serves every
    /// default read without a new allocation per call.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string?> EmptyEditorValues =
        new Dictionary<string, string?>();

    public virtual IReadOnlyDictionary<string, string?> ReadEditorFields(DataConnectorBase connector)
    {
        // The check runs before the empty result is returned, so a form-shaped connector that
        // relies on this default throws instead of silently showing no values.
        AssertNonFormShaped(connector);
        return EmptyEditorValues;
    }

    public virtual void WriteEditorFields(DataConnectorBase connector, IReadOnlyDictionary<string, string?> values)
    {
        // After the check the submitted values are ignored; nothing is written.
        AssertNonFormShaped(connector);
    }

    private void AssertNonFormShaped(DataConnectorBase connector)
    {
        ArgumentNullException.ThrowIfNull(connector, nameof(connector));

        string profileKey = GetUiProfileKey(connector);
        // A key missing from KnownUiProfiles passes as non-form-shaped. A found profile with, for
        // example, two fields has IsFormShaped true and throws. The `!` assumes a successful
        // TryFind yields a non-null profile.
        if (KnownUiProfiles.TryFind(profileKey, out var profile) && profile!.IsFormShaped)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} handles a non-form-shaped connector but the connector reports form-shaped UI profile '{profileKey}'. Override {nameof(ReadEditorFields)}/{nameof(WriteEditorFields)} or pick a router that provides form values.");
        }
    }
}
