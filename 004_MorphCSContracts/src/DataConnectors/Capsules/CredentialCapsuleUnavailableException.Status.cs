namespace Morph.CSContracts.DataConnectors.Capsules;

using System;

public sealed partial class CredentialCapsuleUnavailableException : Exception
{
    /// <summary>
    /// Raised for a connector whose credential cannot be projected; the message says what to do for
    /// the status's availability.
    /// </summary>
    public CredentialCapsuleUnavailableException(RuntimeConnectorCredentialStatus status)
        : base(BuildMessage(status))
    {
        ConnectorId = status?.ConnectorId ?? Guid.Empty;
        ConnectorName = status?.ConnectorName ?? string.Empty;
        Availability = status?.Availability ?? default;
    }
}
