/*
 * Hosts nine WCF services over unsecured named pipes for one agent dispatcher, each at its own
 * address built from the dispatcher id in the configuration. Start first builds every host: each
 * Configure method sets the address, binding and contract endpoint. ApplyDefaultBehaviour then
 * adds the dependency-injection behaviour and a per-endpoint authentication behaviour, and only
 * after that are the hosts opened. Two of the hosts are streaming hosts with large message limits
 * and hour-long timeouts, and these skip the throttling step the others perform. The host fields
 * are shared between Start and Stop, which closes whichever of them have been assigned.
 */
namespace Morph.Server.BusinessLogic.AgentSdk;
using System;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using AgentContracts.Behaviours;
using AgentContracts.Helpers;
using AgentContracts.IoC;
using AgentContracts.RPCContracts.Dispatcher;
using Morph.FSContracts.RunEnvironments;
using Microsoft.Extensions.DependencyInjection;
using Model;
using System.Security.AccessControl;
using RPCControllers;
public interface IAgentDispatcherServiceHost
{
  void Start();
  void Stop();
}
public class AgentDispatcherServiceHost : IAgentDispatcherServiceHost
{
  /// <summary>
  /// Connection cap for each of the two streamed bindings.
  /// </summary>
  private const int MaxConnections = 1000;
  /// <summary>
  /// 200,000,000,000 bytes, about 200 GB: the largest single streamed message the two streaming
  /// hosts will accept.
  /// </summary>
  private const long MaxRecievedMessageSize = 200000000000L;
  /// <summary>
  /// 65,536 bytes (64 KiB). In streamed transfer mode the message body is not buffered, so this
  /// mainly bounds the buffered headers.
  /// </summary>
  private const int MaxBufferSize = 65536;

  private readonly IServiceProvider serviceProvider;
  private readonly AgentDispatcherConfiguration _agentDispatcherConfiguration;
  private readonly INamedPipeUriBuilder namedPipeUriBuilder;
  private ServiceHost? _dispatcherWcfHost;
  private ServiceHost? _dataStreamingHost;
  private ServiceHost? _fetchStreamingHost;
  private ServiceHost? _runSessionsReporingServiceHost;
  private ServiceHost? _agentLogEventReportingWcfHost;
  private ServiceHost? _mutableStateWcfHost;
  private ServiceHost? _sharedMemoryWcfHost;
  private ServiceHost? _catalogServiceWcfHost;
  private ServiceHost? _triggersServiceWcfHost;

  public AgentDispatcherServiceHost(IServiceProvider serviceProvider,
    AgentDispatcherConfiguration agentDispatcherConfiguration, INamedPipeUriBuilder namedPipeUriBuilder)
  {
    this.serviceProvider = serviceProvider;
    _agentDispatcherConfiguration = agentDispatcherConfiguration;
    this.namedPipeUriBuilder = namedPipeUriBuilder;
  }

  /// <summary>
  /// Every host is built and given its default behaviours before any is opened, because behaviours
  /// added to a description after Open have no effect. Open runs in a different order from
  /// construction. If an Open throws, the hosts opened before it stay open, and their fields are
  /// already set, so Stop can still close them.
  /// </summary>
  public void Start()
  {
    _dispatcherWcfHost = ApplyDefaultBehaviour(ConfigureDispatcherWcfHost());
    _dataStreamingHost = ApplyDefaultBehaviour(ConfigureStreamingHost());
    _fetchStreamingHost = ApplyDefaultBehaviour(ConfigureFetchStreamHost());
    _runSessionsReporingServiceHost = ApplyDefaultBehaviour(ConfigureRunSessionsReportingWcfHost());
    _agentLogEventReportingWcfHost = ApplyDefaultBehaviour(ConfigureAgentLogEventReportingWcfHost());
    _mutableStateWcfHost = ApplyDefaultBehaviour(ConfigureMutableStateWcfHost());
    _sharedMemoryWcfHost = ApplyDefaultBehaviour(ConfigureSharedMemoryWcfHost());
    _catalogServiceWcfHost = ApplyDefaultBehaviour(ConfigureCatalogWcfHost());
    _triggersServiceWcfHost = ApplyDefaultBehaviour(ConfigureTriggersWcfHost());
    _dispatcherWcfHost.Open();
    _runSessionsReporingServiceHost.Open();
    _dataStreamingHost.Open();
    _fetchStreamingHost.Open();
    _agentLogEventReportingWcfHost.Open();
    _sharedMemoryWcfHost.Open();
    _mutableStateWcfHost.Open();
    _catalogServiceWcfHost.Open();
    _triggersServiceWcfHost.Open();
  }

  private ServiceHost ConfigureSharedMemoryWcfHost()
  {
    // The base address is keyed by the dispatcher id, so each dispatcher gets its own set of pipe
    // addresses. The endpoint uses the empty relative address, so it listens at the base address
    // itself.
    var baseAddress = namedPipeUriBuilder.BuildDispatcherSharedMemoryUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(SharedMemoryRPCController), baseAddress);
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(ISharedMemoryRPCController), binding, "");   
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }

  private ServiceHost ConfigureMutableStateWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildDispatcherMutableStateUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(MutableStateRPCController), baseAddress);
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(IMutableStateRPCController),binding, ""); 
    
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }

  private ServiceHost ConfigureTriggersWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildDispatcherTriggersUri(_agentDispatcherConfiguration.AgentDispathcherId);
    // Unlike the other hosts, which are given a service type, this host is given a single object
    // resolved from the service provider, so all calls on this host go to that one instance.
    var serviceHost = new ServiceHost(serviceProvider.GetRequiredService<TriggersRPCController>(), baseAddress);
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(ITriggersRPCController),binding, ""); 
    // Caps incoming trigger messages at 5,000,000 bytes. The limit is set on the same binding
    // object that was passed to the endpoint.
    const int maxRecievedMessageSize = 5000000;
    binding.MaxReceivedMessageSize = maxRecievedMessageSize;
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }
  
  private ServiceHost ConfigureCatalogWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildDispatcherCatalogUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentCatalogOperationsRpcController), baseAddress);
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(IAgentCatalogOperationsRPCController),binding, ""); 
    
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }
  
  /// <summary>
  /// Must be called after the endpoints are added: the loop only attaches the authentication
  /// behaviour to endpoints that already exist, so an endpoint added later would get none.
  /// IoCBehavior is given the service provider so the hosted controllers can be built from it. The
  /// null check only guards the parameter, because every Configure method returns a new host.
  /// </summary>
  private ServiceHost ApplyDefaultBehaviour(ServiceHost? serviceHost)
  {
    if (serviceHost == null)
    {
      throw new ArgumentNullException(nameof(serviceHost));
    }
    serviceHost.Description.Behaviors.Add(new IoCBehavior(serviceProvider));

    // Count() is re-evaluated on each pass, and the loop never changes the endpoint collection, so
    // each endpoint present at entry gets exactly one behaviour.
    for (var i = 0; i < serviceHost.Description.Endpoints.Count(); i++)
    {
      serviceHost.Description.Endpoints[i].Behaviors.Add(new CProcessAuthenticationBehavior());
    }

    return serviceHost;
  }

  /// <summary>
  /// Streamed transfer lets large payloads move through the pipe without buffering the whole
  /// message. The hour-long send and receive timeouts allow long transfers to finish.
  /// </summary>
  private ServiceHost ConfigureStreamingHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildDispatcherStreamingUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentDispatcherStreamingRpcController), baseAddress);

    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    binding.TransferMode = TransferMode.Streamed;
    binding.MaxConnections = MaxConnections;
    binding.MaxReceivedMessageSize = MaxRecievedMessageSize;
    binding.MaxBufferSize = MaxBufferSize;
    binding.SendTimeout = TimeSpan.FromHours(1);
    binding.ReceiveTimeout = TimeSpan.FromHours(1);
    serviceHost.AddServiceEndpoint(typeof(IAgentDispatcherStreamingRPCController),binding, ""); 
    return serviceHost;
  }
  
  
  private ServiceHost ConfigureFetchStreamHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildDispatcherFetchStreamingUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentDispatcherFetchStreamRPCController), baseAddress);

    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    binding.TransferMode = TransferMode.Streamed;
    binding.MaxConnections = MaxConnections;
    binding.MaxReceivedMessageSize = MaxRecievedMessageSize;
    binding.MaxBufferSize = MaxBufferSize;
    binding.SendTimeout = TimeSpan.FromHours(1);
    binding.ReceiveTimeout = TimeSpan.FromHours(1);
    // This is the only host that sets an explicit 60-second OpenTimeout. It is otherwise
    // configured the same as the data streaming host.
    binding.OpenTimeout = TimeSpan.FromSeconds(60);
    serviceHost.AddServiceEndpoint(typeof(IAgentDispatcherFetchStreamRPCController),binding, ""); 
    return serviceHost;
  }
  private ServiceHost ConfigureRunSessionsReportingWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildRunSessionReportingUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentDispatcherRunSessionReporting), baseAddress);
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(IAgentDispatcherRunSessionReportingRPCController),binding, ""); 
    
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }
  
  private ServiceHost ConfigureAgentLogEventReportingWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuildAgentToDispatcherLogEventReportingUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentLoggingRPCController), baseAddress);
    
    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(IAgentLogEventReceiverRPCController),binding, ""); 
    
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }

  private ServiceHost ConfigureDispatcherWcfHost()
  {
    var baseAddress = namedPipeUriBuilder.BuidDispatherWcfHostUri(_agentDispatcherConfiguration.AgentDispathcherId);
    var serviceHost = new ServiceHost(typeof(AgentDispatcherEntryPoint), baseAddress);

    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
    serviceHost.AddServiceEndpoint(typeof(IAgentDispatcherRPCController),binding, ""); 
    
    // reset throttling
    var serviceThrottlingBehaviorInitial = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();

    if (serviceThrottlingBehaviorInitial != null)
    {
      serviceHost.Description.Behaviors.Remove(serviceThrottlingBehaviorInitial);
    }
    return serviceHost;
  }

  /// <summary>
  /// Null checks let Stop run before Start or after a partial Start. A host whose Close throws is
  /// aborted, and the hosts after it are still closed.
  /// </summary>
  public void Stop()
  {
    // The two streaming hosts are closed first, then the dispatcher entry host, then the rest.
    CloseHost(_fetchStreamingHost);
    CloseHost(_dataStreamingHost);
    CloseHost(_dispatcherWcfHost);
    CloseHost(_runSessionsReporingServiceHost);
    CloseHost(_agentLogEventReportingWcfHost);
    CloseHost(_mutableStateWcfHost);
    CloseHost(_sharedMemoryWcfHost);
    CloseHost(_catalogServiceWcfHost);
    CloseHost(_triggersServiceWcfHost);
  }

  /// <summary>
  /// Close shuts down gracefully. If it fails with a CommunicationException or a TimeoutException,
  /// Abort tears the host down at once. Exceptions of any other type propagate out of Stop and skip
  /// the hosts after it.
  /// </summary>
  private static void CloseHost(ServiceHost? host)
  {
    if (host == null)
    {
      return;
    }
    try
    {
      host.Close();
    }
    catch (CommunicationException)
    {
      host.Abort();
    }
    catch (TimeoutException)
    {
      host.Abort();
    }
  }

  
  
}
