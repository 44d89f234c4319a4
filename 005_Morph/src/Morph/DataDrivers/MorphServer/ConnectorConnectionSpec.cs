namespace Morph.DataDrivers.MorphServer;

using System;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;

/// <summary>
/// All settings needed to acquire a connection to the Server hub before listing hubs.
/// </summary>
public sealed class ConnectorConnectionSpec
{
	private ConnectorConnectionSpec(ServerSpaceIdentifier ssi, ConnectorAuthOverride? authOverride)
	{
		SpaceIdentifier = ssi;
		AuthOverride = authOverride;
	}

	public ServerSpaceIdentifier SpaceIdentifier { get; }

	public ConnectorAuthOverride? AuthOverride { get; }

	/// <summary>
	/// Extracts everything a connector needs to open a Server hub connection,
	/// picking the space identifier from the connector's auth type.
	/// </summary>
	public static ConnectorConnectionSpec From(MorphServerDataConnector connector)
	{
		var space = connector.Space ?? throw new ArgumentNullException(nameof(connector.Space));
		switch (connector.AuthenticationType)
		{
			// Password sign-in uses a persistent or anonymous space identifier, and the user name
			// and password go in the override.
			case MorphServerAuthenticationType.Legacy:
			{
				var ssi = ServerSpaceIdentifier.PersistentOrAnonymous(
					connector.ServerUrl,
					space,
					connector.AllowedIncorrectCertificateFingerprint);
				return new ConnectorConnectionSpec(ssi, ConnectorAuthOverride.FromConnector(connector));
			}

			// Space password sign-in has no user override; the identifier alone carries how to
			// sign in.
			case MorphServerAuthenticationType.SpacePassword:
			{
				var ssi = GetSpacePasswordIdentifier(connector, space);
				return new ConnectorConnectionSpec(ssi, null);
			}

			// New auth types must be added here, or building the spec throws.
			default:
				throw new ArgumentOutOfRangeException(nameof(connector.AuthenticationType),
					connector.AuthenticationType, "Unknown MorphServer auth type");
		}
	}

	/// <summary>
	/// A blank or whitespace space password means a legacy anonymous or seamless identifier;
	/// otherwise the password is kept in a per-space identifier.
	/// </summary>
	private static ServerSpaceIdentifier GetSpacePasswordIdentifier(MorphServerDataConnector connector, string space) =>
		string.IsNullOrWhiteSpace(connector.Password)
			? ServerSpaceIdentifier.LegacyAnonymousOrSeamless(
				connector.ServerUrl,
				space,
				connector.AllowedIncorrectCertificateFingerprint)
			: ServerSpaceIdentifier.PerSpacePassword(
				connector.ServerUrl,
				space,
				connector.Password!,
				connector.AllowedIncorrectCertificateFingerprint);
}
