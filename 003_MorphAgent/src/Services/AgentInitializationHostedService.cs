/*
 * Runs the agent's one-time startup when the host starts. It sets up networking, the data drivers,
 * the legacy CSV parser flag, the SDK server client and logging. It then starts the trigger
 * executors if they are registered, and finally tells the state management service that the agent
 * is ready to initialize. Any failure is logged and rethrown, so host startup fails. Stopping only
 * logs a message.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Morph.Agent.Logging;
using Morph.Agent.Model;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Engine;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

public class AgentInitializationHostedService : IHostedService
{
  private readonly IServiceProvider _serviceProvider;
  private readonly AgentStartupParameters _startupParameters;

  public AgentInitializationHostedService(
    IServiceProvider                      serviceProvider,
    IOptions<AgentStartupParameters>      startupParameters)
  {
    // Both dependencies are checked eagerly, so a missing options value fails at construction
    // rather than during startup.
    _serviceProvider  = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

    var paramsValue = startupParameters?.Value;
    if (paramsValue == null)
      throw new ArgumentNullException(nameof(startupParameters));

    _startupParameters = paramsValue;
  }


  public async Task StartAsync(CancellationToken cancellationToken)
  {
    try
    {
      NetworkUtil.ConfigureNetwork();
      DataDriversBootstrap.Initialize();
      // This sets a process-wide static flag, so it affects every CSV parse in the agent process.
      FeatureFlags.UseLegacyCsvParser = true;
      ExtendedMorphSdkGlobalConfigurator.ConfigureServerClient();

      LoggingSettings.Configure(_serviceProvider,  _startupParameters.LoggingParameters);

      // GetService returns null when nothing is registered, so the trigger executors are optional;
      // when they are present, startup waits for them with the host's cancellation token.
      var triggerExecutorsHostingService = _serviceProvider.GetService<ITriggerExecutorsHostingService>();
      if (triggerExecutorsHostingService is not null)
        await triggerExecutorsHostingService.StartAsync(cancellationToken);

      // The readiness signal comes last, after every earlier step has succeeded; if the state
      // service is not registered, it is skipped, but "ready" is still logged.
      var agentStateManagementService = _serviceProvider.GetService<IAgentInternalStateManagementService>();
      agentStateManagementService?.ReadyToInitialization();
      Loggers.Agent.Information("The worker is ready for initialization.");
    }
    catch (Exception ex)
    {
      Loggers.Agent.Error(ex, "The worker initialization failed.");
      // Rethrowing after logging makes the host treat the startup as failed.
      throw;
    }
  }


  public Task StopAsync(CancellationToken cancellationToken)
  {
    // No services are stopped here; the trigger executors started above are not stopped by this
    // method.
    Loggers.Agent.Information("The worker is shutting down.");
    return Task.CompletedTask;
  }
}
