using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// Keeps server sessions between runs, one per server, so a later connection can reuse a session
/// instead of signing in again.
/// </summary>
public interface IPersistentSessionRepository {

	/// <summary>The session remembered for the server, or null when there is none.</summary>
	Task<ApiSession> GetCurrentPersistedSession(ServerIdentifier serverIdentifier, CancellationToken token);

	Task PersistSessionAsync(ApiSession session, ServerIdentifier serverIdentifier, CancellationToken token);

	/// <summary>Stores the session together with the credentials it was opened with.</summary>
	Task PersistSessionAsync(ApiSession session, ServerCredentialsContainer credentials, ServerIdentifier serverIdentifier, CancellationToken token);

	void DeletePersistedSession(ServerIdentifier serverIdentifier);
}
