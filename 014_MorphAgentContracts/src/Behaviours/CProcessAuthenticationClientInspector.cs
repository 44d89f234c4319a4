/*
 * Stamps every outgoing request with a ProcessAuth header carrying the token held by
 * CProcessAuthenticationBehavior, so the receiving dispatch inspector can compare it; replies pass
 * through untouched.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Morph.AgentContracts.Behaviours
{
    internal class CProcessAuthenticationClientInspector : IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(MessageHeader.CreateHeader("ProcessAuth", "http://schemas.YOURCOMPANY.com/YOURAPPID", CProcessAuthenticationBehavior._authToken));
            return null;
        }
    }
}
