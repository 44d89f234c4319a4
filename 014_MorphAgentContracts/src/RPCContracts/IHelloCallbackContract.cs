/*
 * Callback side of IDuplexHello, used by the service for one-way replies.
 */
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts
{
    public interface IHelloCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        void Reply(string responseToGreeting);
    }
}
