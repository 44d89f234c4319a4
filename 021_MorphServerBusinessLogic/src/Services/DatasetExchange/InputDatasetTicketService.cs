/*
 * Puts a step's input into a dataset-exchange store and returns the resulting ticket with a size.
 * Uploaded bytes are copied into the web-console store. A space file is resolved to a physical
 * path and sized through the computing agent chosen for the space. It is then stored in the
 * agent-local store when that agent is the default one; any other agent creates the ticket itself
 * over RPC. Tickets made here get DatasetExchangeDefaults.TicketTtl.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Stages server-provided step input into a dataset-exchange ticket in the store of the agent host
/// that will execute the step (or the requesting console's store for uploaded bytes).
/// </summary>
public sealed class InputDatasetTicketService : IInputDatasetTicketService
{
	private readonly IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore;
	private readonly IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore;
	private readonly IServerFileRetrieverService serverFileRetrieverService;
	private readonly IComputingAgentResolvingService computingAgentResolvingService;

	public InputDatasetTicketService(
		IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore,
		IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore,
		IServerFileRetrieverService serverFileRetrieverService,
		IComputingAgentResolvingService computingAgentResolvingService)
	{
		this.webConsoleDatasetExchangeStore = webConsoleDatasetExchangeStore;
		this.agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
		this.serverFileRetrieverService = serverFileRetrieverService;
		this.computingAgentResolvingService = computingAgentResolvingService;
	}

	public async Task<InputDatasetTicketInfo> CreateFromUploadAsync(IServerSpace space, Stream uploadedStream, long? fileSize, CancellationToken token)
	{
		ArgumentNullException.ThrowIfNull(space);
		ArgumentNullException.ThrowIfNull(uploadedStream);
		// The copy callback reports the caller-supplied fileSize, possibly null, as the stored
		// length, and the same value is returned as the estimate without measuring the stream.
		string ticket = await webConsoleDatasetExchangeStore.PutStreamAsync(
			async target => { await uploadedStream.CopyToAsync(target, 81920, token).ConfigureAwait(false); return fileSize; },
			space.NameNormalized,
			DatasetExchangeDefaults.TicketTtl,
			token).ConfigureAwait(false);
		return new InputDatasetTicketInfo(ticket, fileSize);
	}

	public async Task<InputDatasetTicketInfo> CreateFromSpaceFileAsync(IServerSpace space, string relativeServerFilePath, CancellationToken token)
	{
		ArgumentNullException.ThrowIfNull(space);
		if (string.IsNullOrWhiteSpace(relativeServerFilePath))
			throw new ArgumentException("Space file path is required.", nameof(relativeServerFilePath));
		string localPhysicalPath = await serverFileRetrieverService.GetServerFilePhysicalPathAsync(space, relativeServerFilePath, token);
		// Fails when no agent can serve the space, before any file access through an agent.
		var agent = computingAgentResolvingService.ResolveAgent(space)
			?? throw new InvalidOperationException($"No computing agent is available for space {space.NameNormalized}.");
		var info = await agent.FileSystem.GetFileInfoAsync(localPhysicalPath, token);
		// A missing file info leaves the estimate null rather than failing.
		long? estimatedSize = info?.Length;
		// Agents are matched by AgentInstanceId. When the resolved agent is the default one, the
		// file goes into the agent-local store by its path; otherwise the remote agent must create
		// the ticket.
		if (agent.AgentInstanceId == computingAgentResolvingService.ResolveDefaultAgent().AgentInstanceId)
		{
			string ticket = await agentLocalDatasetExchangeStore.PutLocalFileAsync(localPhysicalPath, estimatedSize, space.NameNormalized, DatasetExchangeDefaults.TicketTtl, token).ConfigureAwait(false);
			return new InputDatasetTicketInfo(ticket, estimatedSize);
		}
		// For a remote agent, the ticket and size come back from the RPC call, so the returned
		// size can differ from the local estimate.
		var (remoteTicket, remoteSize) = await agent.RpcServices.CreateInputDatasetTicketFromLocalFileAsync(space.NameNormalized, localPhysicalPath, estimatedSize, token).ConfigureAwait(false);
		return new InputDatasetTicketInfo(remoteTicket, remoteSize);
	}
}
