/*
 * Opens a session as the server's administrator when the server lists an OpenID provider with the
 * id "administrator". Otherwise it falls back to anonymous access, unless OnlyAdminAuth forbids
 * the fallback. Stored credentials play no part: the credential overload forwards straight to the
 * identifier-only one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

public class DebugAdminNoninteractiveAuthenticator : IPersistentAuthenticator {

	#region Construction

	public DebugAdminNoninteractiveAuthenticator(bool onlyAdminAuth = false) {
		OnlyAdminAuth = onlyAdminAuth;
	}

	#endregion // Construction 
	
	#region Public Properties

	/// <summary>
	/// Read on each OpenSession call, so changing it after construction affects later sessions.
	/// </summary>
	public bool OnlyAdminAuth {
		get => _onlyAdminAuth;
		set => _onlyAdminAuth = value;
	}

	#endregion // Public Properties
	
	#region Implementation of ISessionAuthenticator

	/// <summary>
	/// The credentials container is not read.
	/// </summary>
	public Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client, ServerCredentialsContainer credentialsContainer, ServerIdentifier identifier, CancellationToken token) {
		return this.OpenSession(client, identifier, token);
	}

	public async Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client, ServerIdentifier identifier, CancellationToken token) {

		AuthProvidersList lst = await client.GetAuthProvidersList(token);

		Loggers.Network.Verbose("Identity Provider supports (Admin) OpenIdP authentication", identifier);
		// The id must match exactly, case included, because the comparison is ordinal.
		OpenIdP openId = lst.Items.OfType<OpenIdP>()
			.FirstOrDefault(static a => string.Equals(a.IdPId, "administrator", StringComparison.Ordinal));

		if (openId is null) {

			// With OnlyAdminAuth set, a missing admin provider is an error instead of a reason to
			// fall back to anonymous access.
			if (OnlyAdminAuth) {
				Loggers.Network.Error("Admin account is missing, can not use OpenIdP auth!", identifier);
				throw new InvalidOperationException("Server does not support OpenIdP Admin authentication");
			}
			
			if (lst.Items.OfType<AnonymousIdP>().Any()) {
				return await client.OpenAnonymousSessionAsync(token);
			}
			throw new InvalidOperationException("Anonymous authentication is not supported");
		}
		
		// The session is opened through an AD Seamless provider built here with the admin
		// provider's id, not through the OpenID provider itself.
		AdSeamlessIdP ad = new("Admin Seamless Auth", openId.IdPId, true);
		Loggers.Network.Verbose("Switching to Administrator account impersonation", identifier);
		return await client.OpenSessionAsync(ad, true, token);
	}
	#endregion // Implementation of ISessionAuthenticator 

	#region Private Members

	private bool _onlyAdminAuth;
	#endregion // Private Members 
}
