/*
 * Routes dataset-exchange ticket reads and dismissals to one of two stores by the ticket's prefix,
 * so callers need not know which store issued a ticket.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Local web-console dataset-ticket resolver: <c>wcx.*</c> tickets against the web-console
/// store, <c>agt.*</c> tickets against the agent-local store.
/// </summary>
public sealed class LocalDatasetExchangeTicketResolver : IDatasetExchangeTicketResolver
{
	private readonly IWebConsoleDatasetExchangeStore webConsoleStore;
	private readonly IAgentLocalDatasetExchangeStore agentLocalStore;

	public LocalDatasetExchangeTicketResolver(IWebConsoleDatasetExchangeStore webConsoleStore, IAgentLocalDatasetExchangeStore agentLocalStore)
	{
		this.webConsoleStore = webConsoleStore;
		this.agentLocalStore = agentLocalStore;
	}

	public Task<IDatasetExchangeContainer> OpenReadAsync(string ticket, string spaceNameNormalized, CancellationToken token)
	{ return SelectStore(ticket).OpenReadAsync(ticket, spaceNameNormalized, token); }

	public async Task DismissAsync(string ticket, string spaceNameNormalized, CancellationToken token)
	{
		// The store's DismissAsync takes no token, so cancellation is checked once here, before
		// the call starts.
		token.ThrowIfCancellationRequested();
		await SelectStore(ticket).DismissAsync(ticket, spaceNameNormalized).ConfigureAwait(false);
	}

	private IDatasetExchangeStore SelectStore(string ticket)
	{
		// Null, empty or blank tickets are rejected before any prefix check.
		if (string.IsNullOrWhiteSpace(ticket))
			throw new ArgumentException("Dataset ticket is required.", nameof(ticket));
		// Prefixes are matched ordinally and case-sensitively, so "WCX.1" or any other prefix
		// falls through to the unsupported-format exception.
		if (ticket.StartsWith("wcx.", StringComparison.Ordinal)) return webConsoleStore;
		if (ticket.StartsWith("agt.", StringComparison.Ordinal)) return agentLocalStore;
		throw new InvalidOperationException($"Unsupported dataset ticket format '{ticket}'.");
	}
}
