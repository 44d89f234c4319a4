/*
 * Runs a one-time switch of saved sign-ins to an AD seamless session. Callers pass through a
 * process-wide semaphore, re-check the completion flag, ask the server for its auth providers,
 * open a seamless session and confirm it belongs to a real authenticated user, then persist it and
 * record success. The normal exits and general errors mark the migration completed with false.
 * Cancellation and HTTP connection failures leave it unmarked, so a later call tries again.
 */
namespace Morph.DataDrivers.MorphServer;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Factories;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

/// <summary>
/// Migrates previously signed in sessions to an AD seamless session if AD seamless authentication is configured at the Server
/// </summary>
public class AutoSignInMigrator : IAutoSignInMigrator
{
	/// <summary>
	/// Static, so all instances share one gate, and a count of 1 lets only one migration run at a
	/// time.
	/// </summary>
	private static readonly SemaphoreSlim _migrationLock = new SemaphoreSlim(1,1);

	private readonly IServerConnectionProvider serverConnectionProvider;
	private readonly IPersistentSessionRepository sessionRepository;
	private readonly IAutoSignInMigrationRepository migrationRepository;

	public AutoSignInMigrator(IServerConnectionProvider serverConnectionProvider, IPersistentSessionRepository sessionRepository, IAutoSignInMigrationRepository migrationRepository)
	{
		this.serverConnectionProvider = serverConnectionProvider;
		this.sessionRepository = sessionRepository;
		this.migrationRepository = migrationRepository;
	}

	/// <inheritdoc />
	public async Task Migrate(ServerIdentifier serverIdentifier, CancellationToken token)
	{
		// Lock-free early exit, so callers skip the semaphore once the migration is recorded.
		if (migrationRepository.IsCompleted())
		{
			return;
		}

		// If the token cancels here, the exception is raised before the try block, so Release is
		// correctly not called for a lock that was never taken.
		await _migrationLock.WaitAsync(token);
		try
		{
			try
			{
				// Checked again under the lock because another caller may have finished the
				// migration while this one waited.
				if (migrationRepository.IsCompleted())
				{
					// We already checked for existing sessions, no need to do it again
					return;
				}

				Loggers.App.Information($"Checking if previously signed in sessions should be migrated");
				if (serverIdentifier.IsNone)
				{
					Loggers.App.Information($"There is no server identifier available, possibly no saved session exists, skipping migration completely");
					await migrationRepository.MarkCompleted(false);
					return;
				}

				// The using declaration disposes the client on every exit path below, including
				// exceptions.
				using var client = serverConnectionProvider.CreateStandaloneClient(serverIdentifier);

				// Retrieve current authentication configuration and check if any seamless aka ADSeamless provider present
				Loggers.App.Debug($"Getting AuthProvidersList");
				AuthProvidersList providersList = await client.GetAuthProvidersList(token);
				var adSeamlessIdP = GetADSeamlessIdP(providersList);
				if (adSeamlessIdP is null)
				{
					Loggers.App.Information($"There is no AD Seamless authentication configured at the Server Hub, exiting migration");
					await migrationRepository.MarkCompleted(false);
					return;
				}

				// Try opening a session with AD seamless authentication
				Loggers.App.Debug($"Calling OpenSessionAsync");
				ApiSession? session = await client.OpenSessionAsync(adSeamlessIdP, true, token);
				const string migrationSessionName = "AD seamless";
				if (session is null)
				{
					Loggers.App.Information($"Could not establish {migrationSessionName} session, exiting migration");
					await migrationRepository.MarkCompleted(false);
					return;
				}

				// Check AD seamless session has been really established and user is seamlessly authenticated
				Loggers.App.Debug($"Calling GetCurrentAuthenticatedUserAsync");
				var user = await client.GetCurrentAuthenticatedUserAsync(session, token);
				// A null user also fails this pattern, and the logged type name is then null.
				if (user is not RealAuthenticatedUser adSeamlessUser)
				{
					Loggers.App.Information($"{migrationSessionName} session has been established with unexpected user {{UserType}}, exiting migration", user?.GetType().Name);
					await migrationRepository.MarkCompleted(false);
					return;
				}

				// Save AD seamless session
				Loggers.App.Debug($"AD seamless session is successfully been created, saving it");
				// The container carries only the credential type, with no user name or password.
				await sessionRepository.PersistSessionAsync(session, new ServerCredentialsContainer() { Type = ServerCredentialsContainer.CredentialType.AdSeamlessIdP }, serverIdentifier, token);

				Loggers.App.Information($"Migrated previously signed in sessions to {migrationSessionName} session, as user {{UserName}} is authenticated via AD seamless authentication and AD seamless authentication is configured at the Server hub", adSeamlessUser.UserName);
				await migrationRepository.MarkCompleted(true);
			}
			catch (OperationCanceledException)
			{
				// We were cancelled, let it go
				Loggers.App.Information($"Canceled migration");
			}
			catch (HttpRequestException e)
			{
				// This path does not mark the migration completed, so the check is repeated on the
				// next call.
				Loggers.App.Verbose(e, $"Connection failed during migration check - likely means Server doesn't support AD seamless authentication or endpoint is not available");
			}
			catch (Exception e)
			{
				Loggers.App.Error(e, $"Error during AD seamless session migration");
				await migrationRepository.MarkCompleted(false);
			}
		}
		finally
		{
			_migrationLock.Release();
		}
	}

	/// <summary>
	/// Returns null when Items is null or holds no AdSeamlessIdP; otherwise it returns the first
	/// one found.
	/// </summary>
	private static AdSeamlessIdP? GetADSeamlessIdP(AuthProvidersList providersList) =>
		providersList.Items?.OfType<AdSeamlessIdP>().FirstOrDefault();
}
