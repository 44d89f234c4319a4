/*
 * Immutable record reporting whether a connector's runtime credentials are available. Shared
 * builds an Available status from the connector's own Id and Name.
 */
namespace Morph.CSContracts.DataConnectors.Capsules;

public sealed record RuntimeConnectorCredentialStatus
{
	public RuntimeConnectorCredentialStatus()
	{
		this.ConnectorName = string.Empty;
	}

	public Guid ConnectorId { get; init; }

	public string ConnectorName { get; init; }

	public RuntimeConnectorCredentialAvailability Availability { get; init; }

	/// <summary>
	/// True only for Available; every other availability value reads as unavailable.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			return this.Availability == RuntimeConnectorCredentialAvailability.Available;
		}
	}

	public static RuntimeConnectorCredentialStatus Shared( DataConnectorBase connector )
	{
		return new RuntimeConnectorCredentialStatus
		{
			ConnectorId = connector.Id,
			ConnectorName = connector.Name,
			Availability = RuntimeConnectorCredentialAvailability.Available
		};
	}
}
