/*
 * Sends trigger-host commands to computing agents and leases agents for spaces. TryAcquireWorker
 * turns a lease attempt into an F# Result. SendCommandAsync unwraps the leased worker to reach the
 * agent's RPC services.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;

public class TriggerHostCommandDispatcher : ITriggerHostCommandDispatcher
{
	private IComputingAgentResolvingService computingAgentResolvingService;

	public TriggerHostCommandDispatcher(IComputingAgentResolvingService computingAgentResolvingService)
	{
		this.computingAgentResolvingService = computingAgentResolvingService;
	}

	public async Task SendCommandAsync(TriggerHostCommandEnvelope triggerHostCommandEnvelope)
	{
		try
		{
			if (triggerHostCommandEnvelope == null)
			{
				throw new ArgumentNullException("triggerHostCommandEnvelope");
			}
			// Worker must be an ILongLease<IComputingAgent>, or the cast throws. That failure,
			// like every other one in this block including the null check, is caught below, so the
			// returned task completes normally.
			await ((ILongLease<IComputingAgent>)triggerHostCommandEnvelope.Worker).Resource.RpcServices.SendTriggerHostCommand(triggerHostCommandEnvelope.CommandData).ConfigureAwait(continueOnCapturedContext: false);
		}
		catch (Exception)
		{
		}
	}

	public FSharpResult<ILeasedTriggerWorker, Exception> TryAcquireWorker(IServerSpace space)
	{
		if (space == null)
		{
			throw new ArgumentNullException("space");
		}
		try
		{
			// Lease failures come back as an Error value instead of an exception. Only a null
			// space throws.
			return FSharpResult<ILeasedTriggerWorker, Exception>.NewOk(computingAgentResolvingService.AcquireAgentLease(space));
		}
		catch (Exception arg)
		{
			return FSharpResult<ILeasedTriggerWorker, Exception>.NewError(arg);
		}
	}
}
