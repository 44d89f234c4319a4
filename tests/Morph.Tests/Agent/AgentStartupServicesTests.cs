// The agent's service container as 003 Program builds it: Startup's registrations, then the start parameters and
// the fast-line dispatcher service that Program adds.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Agent;
using Morph.Agent.Authentication;
using Morph.Agent.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.Agent.Model;
using Morph.Agent.RPCControllers;
using Morph.Agent.Services;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using Xunit;
using ServerInstanceId = Morph.Agent.Services.ServerInstanceId;

namespace Morph.Tests.Agent;

public class AgentStartupServicesTests
{
    private static ServiceCollection AgentServices()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        new Startup().ConfigureServices(services);
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new AgentStartupParameters { AgentInstanceId = Guid.NewGuid() }));
        services.AddSingleton<IServerInstanceId>(new ServerInstanceId(Guid.NewGuid()));
        services.AddSingleton<IFastLineClientFactory>(sp => new FastLineClientFactory(() => sp.GetRequiredService<IAgentSessionProvider>().SessionToken));
        services.AddSingleton<IDispatcherFastLineService, DispatcherFastLineService>();
        return services;
    }

    [Fact]
    public void Startup_wires_the_rpc_controller_and_one_trigger_host_behind_both_its_interfaces()
    {
        using var provider = AgentServices().BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        using var scope = provider.CreateScope();
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<AgentRpcController>());
        Assert.Same(provider.GetRequiredService<ITriggerExecutorsHostingService>(), provider.GetRequiredService<ITriggerHostCommandReceiver>());
    }

    // The server's command (021 TriggerHostCommandDataDtoBuilder, the configuration in its XML form) reaches the
    // trigger host through the controller's SendCommand; what the executor reports goes to the host's response sender,
    // here one that keeps the messages in place of the dispatcher.
    [Fact]
    public async Task A_listener_registered_through_the_rpc_controller_fires_in_the_agent()
    {
        var folder = Directory.CreateTempSubdirectory("morph-agent-trigger").FullName;
        var messages = new BlockingCollection<HostedExecutorMessage>();
        var services = AgentServices();
        services.AddSingleton<IHostedExecutorResponseSender>(new Sender(messages));
        using var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<ITriggerExecutorsHostingService>().StartAsync(CancellationToken.None);
        try
        {
            var none = new FilterOptionalStringValue(FSharpOption<string>.None, false);
            var noSize = new FilterOptionalUInt64Value(FSharpOption<ulong>.None, false);
            var config = new FileSystemListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())), TriggerSwitch.Enabled,
                FSharpOption<string>.None, TaskTimeSpan.NewSeconds(0.1), new FileSystemListenerFilter(none, FilterStringArrayValue.None(), noSize, noSize),
                DocumentVersion.GenerateNew(), FileEventsNotifySource.FileAppears, folder);
            var command = TriggerHostCommand.NewListenerCommand(new TriggerExecutorInstanceKey("space", config.Id),
                ListenerHostCommand.NewRegisterListener(config, new RepositoryCachingDetails(DateTime.UtcNow, folder, "space", RepositoryCachingScopeKind.SharedOnly,
                    FSharpOption<string>.None), TriggerExecutionId.FromString("listening")));
            using (var scope = provider.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<AgentRpcController>().SendCommand(
                    TriggerHostCommandDataDtoBuilder.ToDto(new TriggerHostCommandData(TriggerCommandId.NewTriggerCommandId(Guid.NewGuid()), command)));
            }

            Assert.True(messages.TryTake(out var ready, TimeSpan.FromSeconds(20)) && ready.IsReady);
            File.WriteAllText(Path.Combine(folder, "new.txt"), "x");
            Assert.True(messages.TryTake(out var fired, TimeSpan.FromSeconds(20)));
            var executed = Assert.IsType<HostedExecutorMessage.Executed>(fired);
            Assert.Equal("listening", executed.executionId.AsString());
            Assert.True(executed.executionResult.IsChangesDetected);
        }
        finally
        {
            await provider.GetRequiredService<ITriggerExecutorsHostingService>().StopAsync();
            Directory.Delete(folder, true);
        }
    }

    private sealed class Sender(BlockingCollection<HostedExecutorMessage> messages) : IHostedExecutorResponseSender
    {
        public Task SendMessageAsync(HostedExecutorMessageEnvelope message)
        {
            messages.Add(message.Payload);
            return Task.CompletedTask;
        }
    }
}
