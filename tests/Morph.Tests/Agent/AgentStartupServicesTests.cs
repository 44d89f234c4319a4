// The agent's service container as 003 Program builds it: Startup's registrations, then the start parameters and
// the fast-line dispatcher service that Program adds.
using System;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent;
using Morph.Agent.Authentication;
using Morph.Agent.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.Agent.Model;
using Morph.Agent.RPCControllers;
using Morph.Agent.Services;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using Xunit;

namespace Morph.Tests.Agent;

public class AgentStartupServicesTests
{
    [Fact]
    public void Startup_wires_the_rpc_controller_and_one_trigger_host_behind_both_its_interfaces()
    {
        var services = new ServiceCollection().AddLogging();
        new Startup().ConfigureServices(services);
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new AgentStartupParameters { AgentInstanceId = Guid.NewGuid() }));
        services.AddSingleton<Morph.Server.FSLogic.Models.IServerInstanceId>(new ServerInstanceId(Guid.NewGuid()));
        services.AddSingleton<IFastLineClientFactory>(sp => new FastLineClientFactory(() => sp.GetRequiredService<IAgentSessionProvider>().SessionToken));
        services.AddSingleton<IDispatcherFastLineService, DispatcherFastLineService>();
        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        using var scope = provider.CreateScope();
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<AgentRpcController>());
        Assert.Same(provider.GetRequiredService<ITriggerExecutorsHostingService>(), provider.GetRequiredService<ITriggerHostCommandReceiver>());
    }
}
