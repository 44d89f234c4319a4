/*
 * Lists every server-to-browser push the hubs can send, one method per event kind, covering tasks,
 * issues, computations, dashboards, sessions, memory usage, custom API endpoints, web automation
 * and account events. Most methods take a single notification object, so adding a field means
 * changing that notification type rather than this signature. With SignalR typed clients the
 * method name itself travels as the client-side handler name, which is why names are
 * lowerCamelCase; renaming one breaks the browser listener without any compile error.
 */
using Morph.Server.Dto.SignalR.Notifications;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;

namespace Morph.Server.WebConsole.Hubs;

public interface IClientMethodsContract
{
    /// <summary>
    /// Task lifecycle events; collection-changed covers bulk changes that single add, update or
    /// delete events do not.
    /// </summary>
    Task tasksCollectionChanged(TasksCollectionChangedNotification notification);

    Task taskUpdated(TaskUpdatedNotification notification);

    Task taskAdded(TaskAddedNotification notification);

    Task taskDeleted(TaskDeletedNotification notification);

    Task taskGroupsChanged(TaskGroupsChangedNotification notification);

    /// <summary>
    /// Issue events follow the same create, update, delete pattern as tasks.
    /// </summary>
    Task issueCreated(IssueCreatedNotification notification);

    Task issueUpdated(IssueUpdatedNotification notification);

    Task issueDeleted(IssueDeletedNotification notification);
    
    /// <summary>
    /// Failed computations use appeared for one item, disappeared for removals, and
    /// collection-changed for wholesale resets.
    /// </summary>
    Task failedComputationAppeared(FailedComputationAppearedNotification notification);

    Task failedComputationsDisappeared(FailedComputationsDisappearedNotification notification);

    Task failedComputationsCollectionChanged(FailedComputationsCollectionChangedNotification notification);
    
    /// <summary>
    /// Running computations: state and status text are separate events, so a text-only change does
    /// not resend the state.
    /// </summary>
    Task computationAppeared(ComputationAppearedNotification notification);
    
    Task computationStateChanged(ComputationStateChangedNotification notification);
    
    Task computationStatusTextChanged(ComputationStatusTextChangedNotification notification);
    
    Task computationDisappeared(ComputationDisappearedNotification notification);

    Task serverLogChanged(ServerLogChangedNotification notification);
    
    /// <summary>
    /// Dashboard-changed events tell clients to refresh a whole view rather than carrying
    /// single-item deltas.
    /// </summary>
    Task runAsAccountsDashboardChanged(RunAsAccountsDashboardChangedNotification notification);
    
    Task computingAgentChanged(ComputingAgentChangedNotification notification);

    Task dynamicLicensesDashboardChanged(DynamicLicensesDashboardChangedNotification notification);

    Task spacesDashboardChanged(SpacesDashboardChangedNotification notification);
    
    Task spaceStateChanged(SpaceStateChangedNotification notification);

    Task userSessionsListChanged(UserSessionsListChangedNotification notification);
    
    /// <summary>
    /// Memory usage updates, at computer level and per space.
    /// </summary>
    Task computerRamUsageUpdated(ComputerRamUsageUpdatedNotification notification);
    
    Task spaceRamUsageUpdated(SpaceRamUsageUpdatedNotification notification);
    
    /// <summary>
    /// Custom API server endpoint events; mass-patched carries many endpoint changes in one
    /// message.
    /// </summary>
    Task apiServerEndpointAdded(ApiServerEndpointAddedNotification notification);

    Task apiServerEndpointUpdated(ApiServerEndpointUpdatedNotification notification);

    Task apiServerEndpointsMassPatched(ApiServerEndpointsMassPatchedNotification notification);

    Task apiServerEndpointDeleted(ApiServerEndpointDeletedNotification notification);

    Task apiServerEnvironmentChanged(ApiServerEnvironmentChangedNotification notification);
    
    /// <summary>
    /// Web automation methods take the space name and raw dto or id directly, unlike the wrapped
    /// notifications above.
    /// </summary>
    Task waWebTaskAdded(string spaceName, WebTaskDto dto);

    Task waWebTaskUpdated(string spaceName, WebTaskDto dto);

    /// <summary>
    /// Sends patches for several web tasks in one call instead of one update per task.
    /// </summary>
    Task waWebTasksMassPatched(string spaceName, DocumentPatch[] items);

    Task waWebTaskDeleted(string spaceName, string webTaskId);

    Task waWebTasksCollectionChanged(WebTasksCollectionChangedNotification notification);

    Task waEnvironmentChanged(WebAutomationEnvironmentChangedNotification notification);
    
    Task waWebExecutionAppeared(WebExecutionAppearedNotification notification);

    Task waWebExecutionStateChanged(WebExecutionStateChangedNotification notification);

    Task waWebExecutionStatusTextChanged(WebExecutionStatusTextChangedNotification notification);

    Task waWebExecutionDisappeared(WebExecutionDisappearedNotification notification);
    
    Task boardEvent(BoardEventNotification notification);

    Task adminDashboardChanged(AdminDashboardChangedNotification notification);
    
    /// <summary>
    /// Forces the receiving client to sign out.
    /// </summary>
    Task serverForceLogout(ServerForceLogoutNotification notification);
    
    Task userProfileChanged(UserProfileChangedNotification notification);
}
