using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.MorphServer;

namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Factory class for creating <see cref="FileManagerEngine"/> instances with specified configurations.
/// </summary>
public class FileManagerEngineFactory : IFileManagerEngineFactory
{
	/// <summary>
	/// Asynchronously builds and initializes a new instance of <see cref="FileManagerEngine"/> using the specified connector provider, and storage.
	/// </summary>
	/// <param name="resolver">A delegate that provides a connector instance for a given file location. This resolver is responsible for
	/// supplying the appropriate connectors required by the file manager engine.</param>
	/// <param name="serverLinkProvider">An optional delegate for resolving relative URLs to server-specific download links.
	/// If <see langword="null"/>, <see cref="FileManagerEngine.ILocationInfo.GetServerLink"/> will return <see langword="null"/>.</param>
	/// <param name="fileSessionPool">The shared file session pool that owns connector lifetimes and pooling.</param>
	/// <param name="locationRepository">An optional external location repository. If <see langword="null"/>, location lookup operations will throw a not supported exception.</param>
	/// <param name="connectionProvider">An optional server connection provider. If <see langword="null"/>, a default instance is created internally.</param>
	/// <param name="licenseFilter">An optional license filter. If <see langword="null"/>, a permissive no-op filter is used.</param>
	/// <param name="token">A cancellation token that can be used to cancel the asynchronous initialization operation.</param>
	/// <returns>A task that represents the asynchronous operation. The task result contains the initialized <see
	/// cref="FileManagerEngine"/> instance, ready for use.</returns>
	/// <exception cref="ArgumentNullException">Thrown when <paramref name="resolver"/> is <see langword="null"/>.</exception>
	public async Task<FileManagerEngine> BuildEngineAsync(FileManagerEngine.ConnectorProvider resolver,
		FileManagerEngine.ServerLinkProvider serverLinkProvider, IFileSessionPool fileSessionPool,
		LocationRepository locationRepository = null, IServerConnectionProvider connectionProvider = null,
		IFileManagerLicenseFilter? licenseFilter = null, CancellationToken token = default)
	{
		// A null filter is replaced before anything else so the engine never has to check for one;
		// the replacement places no restriction.
		licenseFilter ??= new NoOpLicenseFilter();
		// Only the resolver is required; every other dependency has a fallback below.
		if (resolver is null) throw new ArgumentNullException($"'{nameof(resolver)}' is not initialized yet.");
		// The shared empty repository stands in so location lookups reach a defined object instead
		// of a null reference.
		locationRepository ??= NoLocationRepository.Instance;
		// The assignment inside the argument list gives a missing connection provider an in-memory
		// session store with no persistent authenticator and no sign-in migration.
		var engine = new FileManagerEngine(resolver, locationRepository, serverLinkProvider,
			connectionProvider ??= new ServerConnectionProvider(new InMemoryPersistentSessionRepository(),
				NoPersistentAuthenticator.Instance, NoAutoSignInMigrationRepository.Instance), fileSessionPool,
			locationFactory: null,
			licenseFilter: licenseFilter);
		// Saved locations are restored before the engine is handed out, so callers never see an
		// engine with its locations not yet loaded; cancelling the token here leaves no engine
		// returned.
		await engine.RestoreLocations(token);
		return engine;
	}
}
