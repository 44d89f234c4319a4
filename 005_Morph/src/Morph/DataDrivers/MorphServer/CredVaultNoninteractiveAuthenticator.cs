/*
 * Opens a server API session without user interaction, using credentials stored in a desktop
 * credential vault. The identifier-only overload loads the stored credentials for the server and
 * passes them to the credential overload. That overload fetches the server's list of auth
 * providers and picks the matching provider by credential type. If the server then answers 401 for
 * any non-anonymous credential type, the stored credentials for that server are deleted before the
 * exception is rethrown, so the next attempt has to obtain new ones.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

public class CredVaultNoninteractiveAuthenticator : IPersistentAuthenticator {

	#region Construction

	public CredVaultNoninteractiveAuthenticator(IDesktopCredentialVault vault) {
		_credentialVault = vault;
	}

	#endregion // Construction 

	#region Implementation of ISessionAuthenticator

	public async Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client, ServerIdentifier identifier, CancellationToken token) {
		// When the vault holds nothing for this server, a new container is used instead of null,
		// so the switch in the other overload can always read its Type.
		ServerCredentialsContainer credentials = _credentialVault.LoadServerCredentials<ServerCredentialsContainer>(identifier) ?? new ServerCredentialsContainer();
		return await this.OpenSession(client, credentials, identifier, token);
	}

	public async Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client, ServerCredentialsContainer credentials, ServerIdentifier identifier, CancellationToken token) {
		// The provider list is fetched before the try block, so a 401 from this call is not caught
		// below and deletes no stored credentials.
		AuthProvidersList lst = await client.GetAuthProvidersList(token);
		try {
			switch (credentials.Type) {
				case ServerCredentialsContainer.CredentialType.InternalIdP: {
					Loggers.Network.Verbose("Identity Provider supports Internal IdP authentication", identifier);
					// Only the first internal provider in the list is used; a server that lists
					// none makes this throw instead of attempting a login.
					InternalIdP idp = lst.Items.OfType<InternalIdP>().FirstOrDefault() ?? throw new InvalidOperationException("Expected Internal Idp");
					return await client.OpenSessionAsync(idp, credentials.InternalIdpUsername, credentials.InternalIdpPassword, token);
				}

				case ServerCredentialsContainer.CredentialType.AdSeamlessIdP: {
					Loggers.Network.Verbose("Identity Provider supports AD Seamless authentication", identifier);
					AdSeamlessIdP idp = lst.Items.OfType<AdSeamlessIdP>().FirstOrDefault() ?? throw new InvalidOperationException("Expected AD Seamless IdP");
					return await client.OpenSessionAsync(idp, true, token);
				}

				// Interactive external login cannot run in this authenticator, so this credential
				// type always throws.
				case ServerCredentialsContainer.CredentialType.ExternalInteractive: {
					throw new InvalidOperationException("Credentials type is not supported");
				}

				case ServerCredentialsContainer.CredentialType.None: {
					Loggers.Network.Verbose("Identity Provider supports anonymous authentication", identifier);
					// An anonymous session is opened only when the server lists an anonymous
					// provider.
					if (lst.Items.OfType<AnonymousIdP>().Any()) {
						return await client.OpenAnonymousSessionAsync(token);
					}
					throw new InvalidOperationException("Anonymous authentication is not supported");
				}

				default:
					throw new ArgumentOutOfRangeException(nameof(credentials.Type), credentials.Type, "Unknown credential type");
			}
		} catch (MorphApiUnauthorizedException e) when (credentials.Type != ServerCredentialsContainer.CredentialType.None) {
			// if API returns 401 Unauthorized, it means pre-auth failed
			// -> we need to re-entry credentials
			Loggers.Network.Error(e, "Pre-authentication failed, stored credentials are deleted", identifier);
			_credentialVault.DeleteServerCredentials(identifier);
			throw;
		}
	}

	#endregion // Implementation of ISessionAuthenticator 

	#region Private Members

	/// <summary>
	/// Source of the stored credentials and the store they are removed from after a failed
	/// pre-authentication.
	/// </summary>
	private readonly IDesktopCredentialVault _credentialVault;

	#endregion // Private Members 
}
