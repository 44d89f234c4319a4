using System;
using System.Reflection;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// A deleted user account reaches the capsule clean-up hub through the event bus, and the hub removes that
// user's capsules.
public class CapsuleCleanupEventHubTests
{
    static readonly TaskCompletionSource<string> Deleted = new();

    public class Fake : DispatchProxy
    {
        protected override object Invoke(MethodInfo m, object[] args)
        {
            if (m.Name == "DeleteAllCapsulesForUser") Deleted.TrySetResult((string)args[0]);
            return m.ReturnType.IsValueType && m.ReturnType != typeof(void) ? Activator.CreateInstance(m.ReturnType) : null;
        }
    }

    static T Make<T>() => DispatchProxy.Create<T, Fake>();

    [Fact]
    public async Task Deleted_user_has_its_capsules_removed()
    {
        var log = Make<IServerLogger>();
        var pipeBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var holder = new IEventBusHandler[1];
        var bus = new EventBusService(holder, log, new EventIdSequenceGenerator());
        holder[0] = new CapsuleCleanupEventHub(new MailboxServiceGeneric<EventBase>(new EventBusPipe<MailboxServiceBase<EventBase>>(pipeBus)),
            log, bus, Make<ICapsuleHousekeepingService>(), Make<ISpacesManager>(), Make<ISpaceSharedConnectorsService>());

        var userId = Guid.NewGuid().ToString();
        bus.EnqueueEvent(new UserAccountDeletedEvent(null, new UserAccountEntity(UserId.FromString(userId),
            null, null, null, null, null, DateTime.UtcNow, null, null, null, null, default)));

        Assert.Equal(userId, await Deleted.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
