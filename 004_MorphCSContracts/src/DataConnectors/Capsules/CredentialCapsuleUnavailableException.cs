/*
 * Exception that carries a connector's id, name and credential availability, and whose message is
 * chosen from that availability. Each listed failing state gets a sentence naming the connector
 * and the step that restores the credential.
 */
namespace Morph.CSContracts.DataConnectors.Capsules;

using System;

public sealed partial class CredentialCapsuleUnavailableException : Exception
{
    public System.Guid ConnectorId { get; }
    public string ConnectorName { get; }
    public RuntimeConnectorCredentialAvailability Availability { get; }

    /// <summary>
    /// A null status makes the switched value null, so it falls to the discard arm and gives an
    /// empty message, as does any availability without an arm. The {id} route text sits in plain,
    /// non-interpolated literals, so it stays literal braces rather than being filled in.
    /// </summary>
    private static string BuildMessage(RuntimeConnectorCredentialStatus? status) => status?.Availability switch
    {
        RuntimeConnectorCredentialAvailability.AuthorizationRequired =>
            $"Connector '{status.ConnectorName}' requires per-user authentication; cannot project a Capsule without a signed-in identity. Authorize the connector first " +
            "(POST /api/connectors/{id}/credential/initiate).",
        RuntimeConnectorCredentialAvailability.Stale =>
            $"Connector '{status.ConnectorName}' credential is stale (envelope written by a different machine, or KeyStore was wiped); cannot project a Capsule. Reauthorize the connector " +
            "(POST /api/connectors/{id}/credential/initiate) to rebind the OAuth grant to this host.",
        RuntimeConnectorCredentialAvailability.UnavailableInSharedOnlyScope =>
            $"Connector '{status.ConnectorName}' is in shared_only scope but the shared row has no usable credential; cannot project a Capsule. Provision a shared credential for this connector, " +
            $"or switch its Scope to per_user_only and authorize per-user.",
        RuntimeConnectorCredentialAvailability.InvalidPerUserConfiguration =>
            $"Connector '{status.ConnectorName}' has an invalid per-user configuration (e.g. shared-credential scope + per_user_only); cannot project a Capsule.",
        _ => string.Empty,
    };
}
