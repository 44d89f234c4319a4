/*
 * Declares a sessionful duplex service: clients send one-way Hello greetings and must supply an
 * IHelloCallbackContract implementation that the service calls back through.
 */
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts
{
    [ServiceContract(Namespace = "http://microsoft.wcf.documentation",
        Name = "SampleDuplexHello",
        CallbackContract = typeof(IHelloCallbackContract),
        SessionMode = SessionMode.Required)]
    public interface IDuplexHello
    {
        // Define a service operation.
        [OperationContract(IsOneWay = true)]
        void Hello(string greeting);
    }
}
