using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.LogEvents;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Defines the service contract for receiving log events, enabling communication with an agent that
	/// processes and logs incoming messages. This contract carries gRPC operations for reporting log events and
	/// is designed to facilitate interactions within a distributed logging system.
	/// Involved components are:
	/// Agent and Dispatcher. See sequence diagram for more info on how Agent and Dispatcher integrate.
	/// </summary>
	[Service ("grpc/log")]
	[ServiceContract]
	public interface IAgentLogEventReceiverRPCController {
		/// <summary>
		/// Each call carries one log event and gets no reply payload. A faulted Task is the only
		/// sign the event was not delivered.
		/// </summary>
		[OperationContract]
		Task ReportLogEvent (SerilogLogEventDto logEventDto, CallContext context = default);
	}
}
