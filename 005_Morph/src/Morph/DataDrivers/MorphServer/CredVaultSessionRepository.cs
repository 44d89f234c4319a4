/*
 * Stores and reloads API sessions per server through the credential vault, scoped by the session
 * consumer passed in. A one-entry cache holds the last persisted session with its server, so a
 * lookup for that server skips both the vault and deserialisation. Persisting serialises the
 * session into the vault and updates the cache. Deleting resets the cache and removes the vault
 * entry.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

public class CredVaultSessionRepository : IPersistentSessionRepository {

	#region Construction

	public CredVaultSessionRepository(IDesktopCredentialVault credentialVault, SessionConsumer consumer) {
		_credentialVault = credentialVault;
		_consumer = consumer;
	}

	#endregion // Construction 

	#region Implementation of ISessionRepository

	public Task<ApiSession> GetCurrentPersistedSession(ServerIdentifier serverIdentifier, CancellationToken token) {

		// The None identifier never touches the cache or the vault and always yields no session.
		if (serverIdentifier.IsNone) {
			return Task.FromResult<ApiSession>(null);
		}

		// Only one server is cached; a lookup for another server reads the vault and leaves the
		// cache unchanged.
		if (_cachedSession.Key == serverIdentifier) {
			return Task.FromResult(_cachedSession.Value);
		}
		
		string s = _credentialVault.LoadServerSession(serverIdentifier, _consumer);

		if (string.IsNullOrWhiteSpace(s)) {
			Loggers.Persistence.Verbose("No remembered sessions", serverIdentifier);
		}

		// A missing or empty vault entry yields null instead of a deserialised session.
		return Task.FromResult(string.IsNullOrEmpty(s) ? null : ApiSessionSerializationFactory.Deserialize(s));
	}

	[SuppressMessage("ReSharper", "AsyncVoidLambda")]
	public Task PersistSessionAsync(ApiSession session, ServerIdentifier serverIdentifier, CancellationToken token) {
		
		if (serverIdentifier.IsNone) {
			return Task.CompletedTask;
		}

		// Sessions of any other type are neither cached nor written, so a later lookup returns
		// whatever the vault held before.
		if (session is not PersitableApiSession) {
			Loggers.Persistence.Verbose("Session is not persistable, nothing to store", serverIdentifier);
			return Task.CompletedTask;
		}

		_cachedSession = new KeyValuePair<ServerIdentifier, ApiSession>(serverIdentifier, session);
		string s = ApiSessionSerializationFactory.Serialize(session);
		_credentialVault.SaveServerSession(serverIdentifier, s, _consumer);
		Loggers.Network.Debug("Persisted session of type {0}", session?.GetType().Name, serverIdentifier);
		return Task.CompletedTask;
	}

	public Task PersistSessionAsync(ApiSession session, ServerCredentialsContainer credentials, ServerIdentifier serverIdentifier, CancellationToken token) {
		if (serverIdentifier.IsNone) {
			return Task.CompletedTask;
		}

		// Credentials are saved even when the session is then skipped as not persistable.
		_credentialVault.SaveServerCredentials(serverIdentifier, credentials);
		return this.PersistSessionAsync(session, serverIdentifier, token);
	}

	[SuppressMessage("ReSharper", "AsyncVoidLambda")]
	public void DeletePersistedSession(ServerIdentifier serverIdentifier) {
		
		// The cache is reset to the None key whichever server is deleted, so the next lookup for
		// any server goes to the vault.
		_cachedSession = new KeyValuePair<ServerIdentifier, ApiSession>(ServerIdentifier.None, null);
		_credentialVault.DeleteServerSession(serverIdentifier, _consumer);
		Loggers.Network.Debug("Persisted session deleted", serverIdentifier);
	}

	#endregion // Implementation of ISessionRepository 

	#region Private Members

	private readonly IDesktopCredentialVault _credentialVault;
	private readonly SessionConsumer _consumer;

	/// <summary>
	/// Starts keyed to None, which never matches a lookup because None identifiers return early.
	/// </summary>
	private KeyValuePair<ServerIdentifier, ApiSession> _cachedSession = new(ServerIdentifier.None, null);

	#endregion // Private Members 
}
