using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// Holds a single session in memory whatever the server; the server identifier is only remembered
/// so that PersistTo can pass it on.
/// </summary>
public class InMemoryPersistentSessionRepository : IPersistentSessionRepository {

	#region Implementation of IPersistentSessionRepository

	public Task<ApiSession> GetCurrentPersistedSession(ServerIdentifier serverIdentifier, CancellationToken token) {
		return Task.FromResult(_session);
	}

	public Task PersistSessionAsync(ApiSession session, ServerIdentifier serverIdentifier, CancellationToken token) {
		// Null is rejected, so a null stored here can only come from DeletePersistedSession or
		// from nothing having been stored yet.
		_session = session ?? throw new ArgumentNullException(nameof(session));
		_serverIdentifier = serverIdentifier;
		return Task.CompletedTask;
	}

	public Task PersistSessionAsync(ApiSession session, ServerCredentialsContainer credentials, ServerIdentifier serverIdentifier, CancellationToken token) {
		if (session == null) {
			throw new ArgumentNullException(nameof(session));
		}

		Loggers.Persistence.Verbose("Storing queued session to a memory", serverIdentifier);
		return this.PersistSessionAsync(session, serverIdentifier, token);
	}

	public void DeletePersistedSession(ServerIdentifier serverIdentifier) {
		_session = null;
	}

	#endregion // Implementation of IPersistentSessionRepository 

	#region Public Methods

	public void PersistTo(IPersistentSessionRepository repository) {
		if (repository == null) {
			throw new ArgumentNullException(nameof(repository));
		}

		if (_session == null) {
			return;
		}

		// The session is passed with the identifier it was stored under, and the call waits for completion.
		var session = _session;
		var serverIdentifier = _serverIdentifier;
		TaskUtil.RunSync(() => repository.PersistSessionAsync(session, serverIdentifier, CancellationToken.None));
	}

	#endregion // Public Methods

	#region Private Members

	private ApiSession _session;
	private ServerIdentifier _serverIdentifier;
	#endregion // Private Members 
}
