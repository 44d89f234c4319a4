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
  public sealed partial class TriggersRuntimeService : ITriggersRuntimeService
  {
    internal ISystemScopedConnectorsService systemScopedConnectorsService;
    internal IServerSpace _serverSpace;
    internal bool _initialized;
  }
}

namespace Morph.Server.FSLogic.Triggers.Executors
{
  public interface IListenerExecutorFactory
  {
    /// <summary>
    /// ValueTask lets creation complete synchronously; await the result only once.
    /// </summary>
    ValueTask<Morph.Server.FSLogic.Triggers.ListenerHost.IListenerExecutor> CreateExecutorAsync(ListenerSpecification listenerSpecification);
  }

  public interface IPollerExecutorFactory
  {
    ValueTask<Morph.Server.FSLogic.Triggers.PollerHost.IPollerExecutor> CreateExecutorAsync(Models.Triggers.HostedExecution.PollerSpecification item);
  }
}

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
  public abstract class WebResponseChangedBodyPartStrategy : WebResponseChangedStrategy
  {
    internal MissingBehavior missingBehavior;
    internal ChangeType changeType;

    /// <summary>
    /// The result is an option: None, a null reference from C#, means no part was extracted.
    /// </summary>
    public abstract Task<FSharpOption<string>> TryExtractPartAsync(Stream stream, CancellationToken cancellationToken);
  }

  [Serializable()]
  public partial class WebResponseChangedStatusStrategy : WebResponseChangedStrategy
  {
    internal ResponseStatus condition;
  }

  public partial class WebResponseChangedJsonBodyStrategy : WebResponseChangedBodyPartStrategy
  {
    internal string jsonPath;
  }

  public abstract class WebResponseChangedStrategy
  {
    /// <summary>
    /// lastResult may be None, which from C# is a null reference; test it with a null check or the
    /// static FSharpOption&lt;string&gt;.get_IsNone, never through an instance member.
    /// </summary>
    public abstract Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken);
  }

  public partial class WebResponseChangedTextStrategy : WebResponseChangedStrategy
  {
    internal string text;
    internal TextPresence condition;
  }
}

namespace Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller
{
  /// <summary>
  /// GetInitialState builds the first state from the trigger condition; each later state comes from
  /// GetNewState applied to the current one.
  /// </summary>
  public interface IDbTriggerStateProvider
  {
    Task<DbTriggerState> GetInitialState(DbRowsAddedTriggerCondition triggerCondition, CancellationToken cancellationToken);
    Task<DbTriggerState> GetNewState(DbTriggerState currentState, CancellationToken cancellationToken);
    Task<FSharpResult<CSContracts.Database.DbColumn, Exception>> TryResolveColumn(string columnName, CSContracts.DbColumnType expectedColumnType, CancellationToken cancellationToken);
  }

  public interface IDbTriggerStateProviderFactory
  {
    /// <summary>
    /// One provider serves a single connector and table pair.
    /// </summary>
    IDbTriggerStateProvider Create(CSContracts.DataConnectors.DataConnectorBase connector, string tableName);
  }
}

namespace Morph.Server.FSLogic.Triggers.ListenerHost
{
  public interface IListenerCallback
  {
    void NotifyChanges(string[] changes);
    void NotifySomethingChanged();
    void NotifyError(Exception error);
  }

  public partial class ListeningSession : IDisposable
  {
    internal TriggerExecutionId executionId;
    internal CancellationTokenSource _cts;
  }

  public interface IListenerExecutor
  {
    ValueTask RegisterAsync(ListenerRunExecuteContext context);
    ValueTask UnregisterAsync();
    ValueTask ReconfigureAsync(ListenerConfiguration item);
  }

  public interface IListenerStatusNotifier
  {
    Task Report(HostedExecutorMessage message);
  }

  public interface IListenerStatusNotifierFactory
  {
    IListenerStatusNotifier CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId);
  }
}

namespace Morph.Server.FSLogic.Triggers.Poller
{
  public interface IListenerStatusCallbackFactory
  {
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

namespace Morph.Server.FSLogic.Triggers.PollerHost
{
  public partial class ExecutionSession : IDisposable
  {
    internal TriggerExecutionId executionId;
    internal CancellationTokenSource _cts;
  }

  public interface IManageablePollerDataStoreClient : IPollerDataStoreClient
  {
    /// <summary>
    /// The data methods take no execution id, so it has to be set here before they are called for a
    /// given execution.
    /// </summary>
    void SetExecutionId(TriggerExecutionId triggerExecutionId);
  }

  public interface IPollerDataStoreClientFactory
  {
    IPollerDataStoreClient CreateDataStoreClient(TriggerExecutorInstanceKey triggerInstanceId);
  }

  /// <summary>
  /// None of these members take a key, so their scope comes from the instance key given to the
  /// factory and, for the manageable client, the execution id set through SetExecutionId.
  /// </summary>
  public interface IPollerDataStoreClient
  {
    ValueTask<FSharpOption<string>> GetRawStringDataAsync(CancellationToken cancellationToken);
    ValueTask SetRawStringDataAsync(string state, CancellationToken cancellationToken);
    ValueTask ForgetAsync(CancellationToken cancellationToken);
  }

  public interface IPollerExecutor
  {
    /// <summary>
    /// Only this member returns Task; the ValueTask results of the others must be awaited only
    /// once, while this Task may be stored and awaited again.
    /// </summary>
    Task RunExecuteAsync(PollerRunExecuteContext context);
    ValueTask UnregisterAsync();
    ValueTask RegisterAsync();
    ValueTask CancelPollingAsync();
    ValueTask ReconfigureAsync(PollerConfiguration item);
  }

  public interface IPollerStatusNotifierFactory
  {
    IPollerStatusNotifier CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId);
  }

  public interface IPollerStatusNotifier
  {
    ValueTask Report(HostedExecutorMessage message);
  }
}

namespace Morph.Server.FSLogic.UserSignIn.LegacySpacePasswordAuth
{
  public interface IBruteForceProtector
  {
    /// <summary>
    /// The password check is passed as a function, so the protector decides whether to run it; from
    /// C# call checkPassword.Invoke(null), since F# unit is a null reference.
    /// </summary>
    ProtectedSignInResult ProtectedSignIn(FSharpFunc<Unit, bool> checkPassword, string spaceName, IPAddress ipAddress);
  }

  public interface IBruteForceSpaceProtector
  {
    /// <summary>
    /// There is no space name here: each instance serves one space, handed out per space name by
    /// IBruteForceSpaceProtectorProvider.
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
    /// Only elapsed time is read, so any clock source exposing it can be supplied in place of a
    /// real stopwatch.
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
    internal ISpacesService spaceServices;
    internal IEmailSendingSettingsResolver settingsResolver;
  }
}

namespace Morph.Server.FSLogic.WebHooks
{
  public interface IWebTaskExecutionFeedbackChannel
  {
    void RequestFinalization(GatewayWebTaskExecutionFqn request);
  }
}

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
  public interface IWebAutomationConfigurationRetriever
  {
    WebAutomationEnvironment RetrieveEnvironment(IServerSpace space, CancellationToken cancellationToken);

    /// <summary>
    /// Lookup failure for the space name comes back in the Error case rather than as an exception.
    /// </summary>
    Task<FSharpResult<WebSpaceLink, Exception>> RetrieveWebSpaceLinkAsync(string spaceName,
      CancellationToken cancellationToken);
  }

  public interface ISpaceGatewayCloudService
  {
    IWebAutomationFeature GetCloudServices(IServerSpace space);

    /// <summary>
    /// Unlike GetCloudServices, this form wraps the feature in an option, which is null from C#
    /// when empty.
    /// </summary>
    FSharpOption<IWebAutomationFeature> TryGetCloudServices(IServerSpace space);

    SpaceFeatureState<IWebAutomationFeature> GetFeatureState(IServerSpace space);
  }
}
