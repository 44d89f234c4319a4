using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// A worker that fails while running gets its run-as account restarted by the watchdog hub once the restart
// delay after the failure has passed (here the failure is dated 120 s back, so the restart falls due at once).
public class AgentsWatchdogTests
{
    static readonly Guid Account = Guid.NewGuid(), Instance = Guid.NewGuid();
    static readonly TaskCompletionSource<RunAsAccountRef> Restarted = new();

    public class Fake : DispatchProxy
    {
        protected override object Invoke(MethodInfo m, object[] args)
        {
            switch (m.Name)
            {
                case "get_RunAsAccountId": return Account;
                case "get_AgentInstanceId": return Instance;
                case "get_DisplayName": return "worker";
                case "TryGetById": args[1] = new RunAsAccount(null, Instance); return true;
                case "RestartFailedAccountAsync": Restarted.TrySetResult((RunAsAccountRef)args[1]); return Task.CompletedTask;
            }
            return m.ReturnType.IsValueType && m.ReturnType != typeof(void) ? Activator.CreateInstance(m.ReturnType) : null;
        }
    }

    static T Make<T>() => DispatchProxy.Create<T, Fake>();

    [Fact]
    public async Task Failed_running_worker_is_restarted_after_the_delay()
    {
        var log = Make<IServerLogger>();
        var pipeBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var holder = new IEventBusHandler[1];
        var bus = new EventBusService(holder, log, new EventIdSequenceGenerator());
        holder[0] = new AgentsWatchdogEventHub(new MailboxServiceGeneric<EventBase>(new EventBusPipe<MailboxServiceBase<EventBase>>(pipeBus)),
            log, bus, Make<IEmailSender>(), Make<IEmailSendingSettingsResolver>(), Make<IRunAsAccountsManager>(), Make<IInitiatorContextFactory>());

        var failure = new AgentStatusChangedEvent(Make<IComputingAgent>(),
            new AgentStatus.Running(Process.GetCurrentProcess(), new AgentProcessMetrics(Process.GetCurrentProcess())),
            new AgentStatus.Failed(new Exception("crash")));
        failure._timestamp = DateTime.UtcNow.AddSeconds(-120);
        bus.EnqueueEvent(failure);

        Assert.Equal(Account, (await Restarted.Task.WaitAsync(TimeSpan.FromSeconds(10))).Id);
    }
}
