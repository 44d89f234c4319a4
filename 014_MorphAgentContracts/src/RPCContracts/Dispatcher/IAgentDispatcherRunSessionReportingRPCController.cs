using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.RunSessions;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Contract for Agent reporting events for an active run session (ongoing run session)
	/// which are pushed to the Dispatcher
	/// for later storage &amp; distribution.
	/// <para>
	/// See sequence diagram for more details about how Agent integrates with the Dispatcher.
	/// </para>
	/// </summary>
	[Service ("grpc/dispatcher-run")]
	[ServiceContract]
	public interface IAgentDispatcherRunSessionReportingRPCController {
		/// <summary>
		/// This call returns no payload. A failed report shows up only as a faulted Task, so
		/// callers must await it rather than discard it.
		/// </summary>
		[OperationContract]
		Task Report (RunSessionEventDto runSessionEventDto, CallContext context = default);


		/// <summary>
		/// Dispatcher must enqueue this to be stored as it contains data
		/// related to Prompt Mode stats regression metrics.
		/// </summary>
		[OperationContract]
		Task ReportProviderEvent (RunSessionProviderEventDto runSessionProviderEventDto,
			CallContext context = default);
	}
}
