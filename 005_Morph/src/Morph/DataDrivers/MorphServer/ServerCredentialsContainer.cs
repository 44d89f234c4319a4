namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// The sign-in a user chose for a server, as the credential vault stores it per server: the kind
/// of identity provider and, for the internal one, the user name and password. A new container
/// has the type None (anonymous sign-in).
/// </summary>
public class ServerCredentialsContainer {

	public enum CredentialType {
		None,
		InternalIdP,
		AdSeamlessIdP,
		ExternalInteractive
	}

	public CredentialType Type { get; set; }

	public string InternalIdpUsername { get; set; }

	public string InternalIdpPassword { get; set; }

	// The external provider (its IdPId) of the last interactive sign-in, which the sign-in dialog selects again.
	public string ExternalIdPId { get; set; }
}
