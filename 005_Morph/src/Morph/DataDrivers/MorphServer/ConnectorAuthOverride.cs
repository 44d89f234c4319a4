namespace Morph.DataDrivers.MorphServer;

using System;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;

/// <summary>
/// Resolved per-call authentication override for the shared Server-hub pool.
/// Null when the connector does not sign in with a user name and password.
/// </summary>
public sealed class ConnectorAuthOverride
{
	private ConnectorAuthOverride(ConnectorAuthOverrideType type, string? username, string? password)
	{
		Type = type;
		Username = username;
		Password = password;
	}

	public ConnectorAuthOverrideType Type { get; }

	public string? Username { get; }

	public string? Password { get; }

	/// <summary>
	/// Derives an override from the connector's Username and UserPassword.
	/// Returns null for other auth types.
	/// </summary>
	public static ConnectorAuthOverride? FromConnector(MorphServerDataConnector connector)
	{
		if (connector.AuthenticationType == MorphServerAuthenticationType.Legacy)
		{
			return new ConnectorAuthOverride(ConnectorAuthOverrideType.HubUser, connector.Username, connector.UserPassword);
		}
		return null;
	}

	/// <summary>
	/// Pool key discriminator: type + normalised username (case-insensitive).
	/// </summary>
	public string PoolKeyDiscriminator => $"{Type}:{(Username ?? string.Empty).ToUpperInvariant()}";
}
