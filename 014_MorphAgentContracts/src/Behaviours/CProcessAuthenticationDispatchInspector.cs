/*
 * Checks each incoming request for a ProcessAuth header and rejects the call unless its Guid
 * equals the token the client inspector sends; replies are left unchanged.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Morph.AgentContracts.Behaviours
{
    internal class CProcessAuthenticationDispatchInspector : IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // GetHeader throws when the header is absent, so a request without it fails here
            // before the comparison runs.
            var authTokenGuid = OperationContext.Current.IncomingMessageHeaders.GetHeader<Guid>("ProcessAuth", "http://schemas.YOURCOMPANY.com/YOURAPPID");
            if (authTokenGuid != CProcessAuthenticationBehavior._authToken)
            {
                throw new Exception("Invalid process");
            }

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }
}
