/*
 * Hosts the agent's inbound WCF services on named pipes using two ServiceHost instances. One is a
 * streamed host for AgentIncomingStreamingRpcController. The other is a buffered host whose
 * WcfEntryPoint service exposes eight contracts, each under its own relative endpoint name. Both
 * pipe URIs come from the injected URI builder and are keyed by the AgentInstanceId in the startup
 * options. Start builds both hosts and passes each through ApplyDefaultBehaviour before opening
 * them. Stop later closes whichever hosts Start assigned.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Morph.Agent.Model;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.Helpers;
using Morph.AgentContracts.IoC;
using Morph.AgentContracts.RPCContracts;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Agent.RPCControllers;
using Morph.AgentContracts.Classes.Class;

namespace Morph.Agent
{
    public class AgentServiceHost : IAgentServiceHost
    {
        private readonly IServiceProvider serviceProvider;
        private readonly INamedPipeUriBuilder namedPipeUriBuilder;
        private readonly IOptions<AgentStartupParameters> options;

        /// <summary>
        /// Both fields stay null until Start assigns them, which is why Stop checks each one for
        /// null before closing it.
        /// </summary>
        private ServiceHost _dataStreamingHost;
        private ServiceHost _wcfHost;

        public AgentServiceHost(IServiceProvider serviceProvider, 
                                INamedPipeUriBuilder namedPipeUriBuilder, 
                                IOptions<AgentStartupParameters> options)
        {
            this.serviceProvider = serviceProvider;
            this.namedPipeUriBuilder = namedPipeUriBuilder;
            this.options = options;
        }

        /// <summary>
        /// Both hosts are fully configured before either is opened. Exceptions during configuration
        /// or opening are written to the console and then rethrown.
        /// </summary>
        public void Start()
        {
            try
            {
                // Behaviours are applied only after the Configure method has added all endpoints,
                // because ApplyDefaultBehaviour iterates the endpoint list. An endpoint added
                // after that call would lack the authentication behavior.
                var streamingHost = ConfigureStreamingHost();
                _dataStreamingHost = ApplyDefaultBehaviour(streamingHost);

                var wcfHost = ConfigureWcfHost();
                _wcfHost = ApplyDefaultBehaviour(wcfHost);

                // Open freezes the host description, so all behaviours must already be attached at
                // this point. The streaming host opens first. If the second Open throws, the
                // streaming host stays open until Stop closes it.
                _dataStreamingHost.Open();
                _wcfHost.Open();
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
                throw;
            }
        }

        private ServiceHost ApplyDefaultBehaviour(ServiceHost serviceHost)
        {
            // A null host is rejected up front, before any behavior is added.
            if (serviceHost == null) { throw new ArgumentNullException(nameof(serviceHost)); }

            // One service-level IoCBehavior per host, built from the injected service provider.
            serviceHost.Description.Behaviors.Add(new IoCBehavior(serviceProvider));

            // Every endpoint present at this moment gets its own CProcessAuthenticationBehavior
            // instance. For the WCF host that is eight endpoints; for the streaming host it is
            // one.
            for (int index = 0; index < serviceHost.Description.Endpoints.Count; index++)
            {
                serviceHost.Description.Endpoints[index].Behaviors.Add(new CProcessAuthenticationBehavior());
            }
            return serviceHost;
        }

        private ServiceHost ConfigureWcfHost()
        {
            // The second builder argument is passed as null; the pipe URI depends on the instance
            // id from the startup options.
            var serviceUri = namedPipeUriBuilder.BuidAgentWcfHostUri(options.Value.AgentInstanceId, null);
            

            // WcfEntryPoint must implement every contract added below. Otherwise
            // AddServiceEndpoint throws InvalidOperationException.
            var serviceHost = new ServiceHost(typeof(WcfEntryPoint),serviceUri);
            // One binding instance is shared by all eight endpoints. It keeps WCF's buffered
            // defaults, so incoming messages are limited to 65,536 bytes.
            var wcfBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

            // Each name is a relative address resolved against the service URI built above.
            serviceHost.AddServiceEndpoint(typeof(IFilesRPCController), wcfBinding, "Files");
            serviceHost.AddServiceEndpoint(typeof(IAgentManagementRPCController), wcfBinding, "Management");
            serviceHost.AddServiceEndpoint(typeof(IDuplexHello), wcfBinding, "Duplex");
            serviceHost.AddServiceEndpoint(typeof(IRunSessionRPCController), wcfBinding, "RunSession");
            serviceHost.AddServiceEndpoint(typeof(IMorphProjectServicesRPCController), wcfBinding, "ProjectServices");
            serviceHost.AddServiceEndpoint(typeof(IDrivesMappingRPCController), wcfBinding, "DrivesMapping");
            serviceHost.AddServiceEndpoint(typeof(IDatasetOperationsRpcController), wcfBinding, "DatasetOperations");
            serviceHost.AddServiceEndpoint(typeof(ITriggersHostRPCController), wcfBinding, "EVTriggers");

            // Removing any explicit throttling behavior leaves the host on WCF's default
            // concurrency limits. If none was registered, Find returns null and nothing changes.
            var throttlingBehavior = serviceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceThrottlingBehavior>();
            if (throttlingBehavior != null)
            {
                serviceHost.Description.Behaviors.Remove(throttlingBehavior);
            }

            return serviceHost;
        }

        private ServiceHost ConfigureStreamingHost()
        {
            var serviceUri = namedPipeUriBuilder.BuidAgentStreamingUri(options.Value.AgentInstanceId);

            var serviceHost = new ServiceHost(typeof(AgentIncomingStreamingRpcController), serviceUri);

            // Streamed transfer lets large payloads flow without being buffered whole.
            // MaxBufferSize of 65,536 then bounds only the buffered message headers, while bodies
            // may reach 200,000,000,000 bytes. The one-hour send and receive timeouts cover long
            // transfers.
            var largeTransferBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                TransferMode = TransferMode.Streamed,
                MaxConnections = 1000,
                MaxReceivedMessageSize = 200000000000,
                MaxBufferSize = 65536,
                SendTimeout = TimeSpan.FromHours(1),
                ReceiveTimeout = TimeSpan.FromHours(1)
            };

            // An empty relative address places the single endpoint exactly at the streaming base
            // URI.
            serviceHost.AddServiceEndpoint(typeof(IAgentIncomingStreamingRPCController), largeTransferBinding, "");
            
            return serviceHost;
        }

        public void Stop()
        {
            // Closes in the same order Start opened the hosts. Calling Stop before Start does
            // nothing, because both fields are still null.
            _dataStreamingHost?.Close();
            _wcfHost?.Close();
        }
    }
}
