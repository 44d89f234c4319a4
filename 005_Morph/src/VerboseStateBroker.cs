/*
 * Overrides the Azure state broker so nothing is read from or written to stored state: each call
 * writes a verbose log line and returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Morph.CSContracts;


internal sealed class VerboseStateBroker: Morph.DataDrivers.Common.Azure.AzureMutableStateBrokerBase {
	public VerboseStateBroker()
	{
	}
	#region Partial Overrides implementing test-mode
	/// <summary>
	/// Hands back the caller's own cache bytes, null included, and ignores forceRefresh.
	/// </summary>
	public override Task<byte[]?> GetRecentMsal(
		byte[]? msalCacheSerialized,
		bool forceRefresh,
		CancellationToken cancellationToken) {
		Morph.CSContracts.Logging.Loggers.MutableState.Verbose(
			"Test-mode operating, always obtaining fresh MSAL authentication");
		return Task.FromResult(msalCacheSerialized);
	}

	public override Task SetRecentMsalAsync(
		byte[] msalCacheSerialized,
		CancellationToken cancellationToken) {
		Morph.CSContracts.Logging.Loggers.MutableState.Verbose(
			"Test-mode operating, state mutation skipped");
		return Task.CompletedTask;
	}


	/// <summary>
	/// Always yields null whatever forceRefresh or notExpiringBefore are, so callers never see a
	/// stored token.
	/// </summary>
	public override Task<string?> GetAccessTokenAsync(
		bool forceRefresh,
		DateTime? notExpiringBefore,
		CancellationToken cancellationToken) {
		Morph.CSContracts.Logging.Loggers.MutableState.Verbose(
			"Test-mode operating, always obtaining fresh access token");
		return Task.FromResult((string?)null);
	}

	/// <summary>
	/// The token and shouldRemember are discarded.
	/// </summary>
	public override Task SetAccessTokenAsync(
		string? accessToken,
		bool shouldRemember,
		CancellationToken cancellationToken) {
		Morph.CSContracts.Logging.Loggers.MutableState.Verbose(
			"Test-mode operating, state mutation skipped");
		return Task.CompletedTask;
	}

	/// <summary>
	/// Nothing is stored, so there is nothing to remove.
	/// </summary>
	public override Task RemoveAccessTokenAsync(
		CancellationToken cancellationToken) {
		Morph.CSContracts.Logging.Loggers.MutableState.Verbose(
			"Test-mode operating, state mutation skipped");
		return Task.CompletedTask;
	}
	#endregion Partial Overrides implementing test-mode
}
