namespace Morph.Server.BusinessLogic.Logging
{
	using System;
	using AgentContracts.RPCModels.LogEvents;
	using ComputingAgentsProviders.DtoBuilders;
	using Morph.FSContracts;
	using Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;
	using Morph.Server.BusinessLogic.Services.ComputingAgents;
	using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
	using Serilog.Core;
	using Serilog.Events;

	/// <summary>
	/// Serilog sink used in-proc computing agent events forwarding.
	/// It is attached to serilog instance, which ingests logs of all aggregated applications (i.e. Lib, CC, Agent itself).
	/// </summary>
	public class InProcAgentLogSink : ILogEventSink
	{
		private readonly IAgentSerilogLogEventRoutingService _routingService;
		private readonly IAgentsOrchestrator _agentsOrchestrator;

		/// <summary>
		/// DI constructor.
		/// </summary>
		/// <param name="routingService">Service responsible of routing serilog logevents.</param>
		/// <param name="agentsOrchestrator">An orchestrator holding state of all agents.</param>
		/// <exception cref="ArgumentNullException">Provided <paramref name="routingService"/> argument or <paramref name="agentsOrchestrator"/> argument is null.</exception>
		public InProcAgentLogSink(IAgentSerilogLogEventRoutingService routingService, IAgentsOrchestrator agentsOrchestrator)
		{
			this._routingService = routingService ?? throw new ArgumentNullException(nameof(routingService));
			this._agentsOrchestrator = agentsOrchestrator ?? throw new ArgumentNullException(nameof(agentsOrchestrator));
		}

		/// <summary>
		/// Receives every event of the shared logger. Only events tagged with the agent scope are
		/// forwarded.
		/// </summary>
		public void Emit(LogEvent logEvent)
		{
			if (!IsAgentScope(logEvent))
			{
				return;
			}

			// The second argument to the builder is passed as null.
			SerilogLogEventDto model = SerilogLogEventDtoBuilder.ToDto(logEvent, null);
			// The lookup result is ignored. When the in-proc agent is not registered, agent is
			// passed on as None rather than stopping the event.
			this._agentsOrchestrator.TryFindAgent(InProcComputingAgentBridge.InstanceId, out var agent);
			// The envelope always carries the in-proc agent's instance id, whatever component
			// logged the event.
			var envelope = new AgentMessageEnvelope<SerilogLogEventDto>(InProcComputingAgentBridge.InstanceId, model, agent.SomeIfNotNull());
			this._routingService.Enqueue(envelope);
		}

		/// <summary>
		/// Matches only a "ctx" property whose scalar value is the exact string "AGNT". Other value
		/// types or casing do not match.
		/// </summary>
		private static bool IsAgentScope(LogEvent logEvent)
		{
			return logEvent.Properties.TryGetValue("ctx", out LogEventPropertyValue raw) &&
					raw is ScalarValue { Value: "AGNT" };
		}
	}
}
