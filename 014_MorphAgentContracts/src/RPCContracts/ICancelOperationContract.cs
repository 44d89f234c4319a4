/*
 * Declares a one-way Cancel call, so the caller does not wait for a reply.
 */
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts
{
    public interface ICancelOperationContract
    {
        [OperationContract(IsOneWay = true)]
        void Cancel(string err);
    }
}
