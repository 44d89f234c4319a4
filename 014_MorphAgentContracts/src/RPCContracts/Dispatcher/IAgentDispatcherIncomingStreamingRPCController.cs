/*
 * Declares a WCF service contract that accepts a pushed run session result and returns a response
 * object asynchronously.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels;

namespace Morph.AgentContracts.RPCContracts.Dispatcher
{
    [ServiceContract(Namespace = "http://Morph.AgentContracts.RPCContracts.Dispatcher")]
    public interface IAgentDispatcherIncomingStreamingRPCController : System.IDisposable
    {
        /// <summary>
        /// Clients can catch these two declared fault kinds as typed FaultException&lt;T&gt;
        /// errors.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileOperationFault))]
        [FaultContract(typeof(GenericFault))]
        Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResult(RunSessionResultPushDataTransferRequestDto request);
    }
}
