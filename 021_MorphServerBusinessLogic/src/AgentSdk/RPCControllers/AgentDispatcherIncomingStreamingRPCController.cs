/*
 * Accepts a result pushed by an agent over a WCF streaming contract and passes its data, space
 * name and table name to the result-publishing service. It replies with an identifier taken from
 * the publish result. Each call gets its own instance and calls may run concurrently, so the
 * injected service is the only state the calls share.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers
{
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.PerCall,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		EnsureOrderedDispatch = false,
		IncludeExceptionDetailInFaults = true)]
	public class AgentDispatcherIncomingStreamingRPCController : WcfBase, IAgentDispatcherIncomingStreamingRPCController, IDisposable
	{
		private readonly IRunSessionResultPublishingService _resultPublishingService;

		public AgentDispatcherIncomingStreamingRPCController(IRunSessionResultPublishingService resultPublishingService)
		{
			_resultPublishingService = resultPublishingService;
		}

		public async Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResult(
			RunSessionResultPushDataTransferRequestDto request)
		{
			return await MapFaultsAsync(async () =>
			{
				try
				{
					// No cancellation token reaches publishing, so a slow publish runs until it
					// finishes or fails.
					var d = await _resultPublishingService.PublishAsync(request.Data, request.SpaceName, request.TableName,
						CancellationToken.None);
					return new RunSessionResultPushDataTransferResponseDto
					{
						TicketId = d.TicketContent
					};
				}
				catch (Exception)
				{
					// Aborting tears the channel down at once rather than closing it gracefully,
					// and the rethrow still hands the error to MapFaultsAsync.
					OperationContext.Current.Channel.Abort();
					throw;
				}
			});
		}

		public void Dispose()
		{
		}
	}
}
