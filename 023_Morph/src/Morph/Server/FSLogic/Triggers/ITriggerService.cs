/*
 * Declares factory and protection contracts for pollers, for listener and poller callbacks, and
 * for space sign-in, plus the dependency fields of two partial permission classes. Each callback
 * factory has a job variant and a service variant with identical parameters: the event bus pipe,
 * the command dispatcher, the composite source id and the controller the callback serves. Sign-in
 * protection is split across several contracts. A provider hands out a protector per space name
 * together with a stopwatch and parameters, a cleanuper removes one by name, and the space
 * protector receives the password check as an F# function along with the caller's IP address.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers
{
}

namespace Morph.Server.FSLogic.Triggers.Poller
{
  public interface IListenerStatusCallbackFactory
  {
    /// <summary>
    /// Both methods take the same arguments. The name alone tells the caller whether the callback
    /// serves a job or a service.
    /// </summary>
    IListenerStatusCallback CreateForJob(IEventBusPipe<ListenerControllerBase> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher, CompositeTriggerSourceId compositeTriggerSourceId, ListenerControllerBase controller);
    IListenerStatusCallback CreateForService(IEventBusPipe<ListenerControllerBase> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher, CompositeTriggerSourceId compositeTriggerSourceId, ListenerControllerBase controller);
  }

  public interface IPollerStateMachineFactory
  {
    IPollerStateMachine CreateStateMachine(IPollerStatusCallback feedbackChannel);
  }

  public interface IPollerStatusCallbackFactory
  {
    IPollerStatusCallback CreateForJob(IEventBusPipe<PollerControllerBase> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher, CompositeTriggerSourceId compositeTriggerSourceId, PollerControllerBase controller);
    IPollerStatusCallback CreateForService(IEventBusPipe<PollerControllerBase> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher, CompositeTriggerSourceId compositeTriggerSourceId, PollerControllerBase controller);
  }
}

namespace Morph.Server.FSLogic.UserSignIn.LegacySpacePasswordAuth
{
  public interface IBruteForceProtector
  {
    /// <summary>
    /// The password check is passed as an F# function from unit to bool, not as a finished result.
    /// The protector holds the function and can decide whether and when to call it.
    /// </summary>
    ProtectedSignInResult ProtectedSignIn(FSharpFunc<Unit, bool> checkPassword, string spaceName, IPAddress ipAddress);
  }

  public interface IBruteForceSpaceProtector
  {
    /// <summary>
    /// The per-space variant takes no space name, since the instance is already bound to one space.
    /// </summary>
    ProtectedSignInResult ProtectedSignIn(FSharpFunc<Unit, bool> checkPassword, IPAddress ipAddress);
  }

  public interface IBruteForceSpaceProtectorCleanuper
  {
    void RemoveSpaceProtector(string spaceName);
  }

  public interface IStopwatch
  {
    /// <summary>
    /// Elapsed time sits behind an interface, so the protector's timing comes from whatever
    /// implementation the provider is given.
    /// </summary>
    TimeSpan Elapsed { get; }
  }

  public interface IBruteForceSpaceProtectorProvider
  {
    IBruteForceSpaceProtector GetOrCreateSpaceProtector(string spaceName, IStopwatch stopwatch, BruteForceSpaceProtectorParams bruteForceSpaceProtectorParams);
  }
}

namespace Morph.Server.FSLogic.UserPermissions
{
  public partial class UserSessionsRecallService : IUserSessionsRecallService
  {
    /// <summary>
    /// These fields are internal rather than private, so code anywhere in the assembly can reach
    /// these dependencies.
    /// </summary>
    internal IUsersQueryService usersQueryService;
    internal IUserSessionService userSessionService;
    internal IUserIdentityFactory userIdentityFactory;
    internal IServerLogger serverLogger;
    internal IInitiatorContextFactory initiatorContextFactory;
    internal IEffectivePermissionsEvaluatorFactory effectivePermissionsEvaluatorFactory;
    internal IIdentityManagementDbContext dbContext;
  }

  public partial class DefaultEffectiveUserPermissionsComposerFactory : IEffectiveUserPermissionsComposerFactory
  {
    /// <summary>
    /// Internal dependency fields, open to the rest of the assembly in the same way.
    /// </summary>
    internal ISpacesService spaceServices;
    internal IEmailSendingSettingsResolver settingsResolver;
  }
}

