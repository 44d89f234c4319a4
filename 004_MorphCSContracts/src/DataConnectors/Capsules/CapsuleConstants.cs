namespace Morph.CSContracts.DataConnectors.Capsules;

public static class CapsuleConstants
{
	/// <summary>
	/// The capsule schema version the database connectors declare.
	/// </summary>
	public const int SchemaVersion = 1;
}

public static class ConnectorCredentialCapsuleRecord
{
	/// <summary>
	/// The capsule schema version a route starts with when it declares none.
	/// </summary>
	public const string CurrentSchemaVersion = "1";
}
