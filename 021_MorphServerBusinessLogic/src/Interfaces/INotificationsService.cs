using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Live notifications to the web console's connected clients: each call tells them what
    /// changed on the server.
    /// </summary>
    public interface INotificationsService : ISignalNotifications
    {
        /// <summary>
        /// New lines of the server log.
        /// </summary>
        void ServerLogChanged(string[] newRecords);

        void ComputerRAMUsageUpdated(ComputerRAMUsage computerRAMUsage);

        void SpaceRAMUsageUpdated(string spaceName, ComputerRAMUsage ramUsage);

        void TasksCollectionChanged(string spaceName);

        void TasksGroupsChanged(string spaceName, SpaceTaskGroups spaceTaskGroups);

        void NotifyBoardSubscription(IServerSpace serverSpace, BoardListenerId listenerId, BoardEvent boardEvent);

        void TasksCreated(IServerSpace serverSpace, ServerJob task, int currentComputationsCount, TriggerDataModel[] triggerDataModels);

        void TasksUpdated(IServerSpace serverSpace, ServerJob task, int currentComputationsCount, TriggerDataModel[] triggers);

        void TasksDeleted(IServerSpace serverSpace, Guid taskId);

        void IssueCreated(string spaceName, IssueEntity issueEntity);

        void IssueUpdated(string spaceName, IssueEntity issueEntity);

        void IssueDeleted(string spaceName, Guid issueId);

        void FailedComputationAppeared(FailedComputation failedComputation);

        void FailedComputationsDisappeared(FailedComputation[] failedComputations);

        void ComputationAppeared(Computation computation);

        void ComputationStateChanged(Computation computation, ComputationState newState);

        void ComputationStatusTextChanged(Computation computation, string statusTextValue);

        void ComputationDisappeared(Computation computation);

        void CustomApiServerEndpointCreated(ApiServerModule apiServerModule, ApiServerEndpoint apiServerEndpoint);

        void CustomApiServerEndpointUpdated(ApiServerModule apiServerModule, ApiServerEndpoint apiServerEndpoint);

        void CustomApiServerEndpointDeleted(ApiServerModule apiServerModule, ApiEndpointId apiEndpointId);

        void CustomApiServerMetricsChanged(string spaceName, List<EndpointMetricsChangedEventData> changedMetrics);

        void CustomApiServerEnvironmentChanged(string spaceName);

        void RunAsAccountsDashboardChanged(RunAsAccountsDashboard updated);

        void DynamicLicensesDashboardChanged(LicensesDashboard dashboardData, string signature);

        void SpaceStateChanged<T>(SpaceFeatureStateChangedData<T> data);

        void AdminDashboardChanged(AdminDashboard dashboard);

        void ComputingAgentChanged(IComputingAgent updated);

        void SpacesDashboardChanged(SpacesDashboard updated);

        void UserSessionsListChanged();

        /// <summary>
        /// Tells one client connection that its session was closed by the server.
        /// </summary>
        void ServerForceLogout(string connectionId);

        void UserProfileChanged(UserId userId);
    }
}
