using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Morph.AgentContracts.Behaviours
{
    /// <summary>
    /// Endpoint behaviour that marks each request with the process token (client side) and refuses requests that do
    /// not carry it (service side), so that only processes built with these contracts talk to each other.
    /// </summary>
    public class CProcessAuthenticationBehavior : IEndpointBehavior
    {
        /// <summary>
        /// The token both sides compare; fixed, so that every process built with these contracts holds the same one.
        /// </summary>
        internal static readonly Guid _authToken = new Guid("6A0F3C52-8E1B-4D7A-9C35-2B84E1F0D6A9");

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.ClientMessageInspectors.Add(new CProcessAuthenticationClientInspector());
        }

        /// <summary>
        /// The service side needs the dispatch runtime of a WCF service host, which the WCF client libraries of this
        /// runtime do not have; a service endpoint with this behaviour is refused rather than left unchecked.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            throw new PlatformNotSupportedException("Checking the process token needs a WCF service host, which this runtime does not provide.");
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
