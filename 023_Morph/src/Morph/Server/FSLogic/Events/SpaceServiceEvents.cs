using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Events
{
    // Events of the space services (tasks, data catalog, web automation) and of the space features.

    /// <summary>A user asked to restart one feature of a space; the space's feature settings at the time.</summary>
    [Serializable]
    public sealed class SpaceFeatureRestartRequestedEvent : EventBaseWithInitiator
    {
        public SpaceFeatureRestartRequestedEvent(InitiatorContext initiatorContext, string spaceName, ServerSpaceFeatures spaceFeatures, SpaceFeatureType spaceFeatureType)
            : base(initiatorContext)
        {
            this.SpaceName = spaceName;
            this.SpaceFeatures = spaceFeatures;
            this.SpaceFeatureType = spaceFeatureType;
        }

        public string SpaceName { get; }

        public ServerSpaceFeatures SpaceFeatures { get; }

        public SpaceFeatureType SpaceFeatureType { get; }
    }

    /// <summary>A user dismissed the error of a failed workflow run (by its computation id).</summary>
    [Serializable]
    public sealed class WorkflowErrorDismissedEvent : EventBaseWithInitiator
    {
        public WorkflowErrorDismissedEvent(InitiatorContext initiatorContext, IServerSpace space, string workflowSessionId)
            : base(initiatorContext)
        {
            this.Space = space;
            this.WorkflowSessionId = workflowSessionId;
        }

        public IServerSpace Space { get; }

        public string WorkflowSessionId { get; }
    }

    /// <summary>The space tasks service has started.</summary>
    [Serializable]
    public sealed class TasksServiceCoreStartedEvent : EventBaseWithInitiator
    {
        public TasksServiceCoreStartedEvent(InitiatorContext initiatorContext) : base(initiatorContext) { }
    }

    /// <summary>The data catalog service has started.</summary>
    [Serializable]
    public sealed class DataCatalogServiceCoreStartedEvent : EventBaseWithInitiator
    {
        public DataCatalogServiceCoreStartedEvent(InitiatorContext initiatorContext) : base(initiatorContext) { }
    }

    /// <summary>The web automation service has started.</summary>
    [Serializable]
    public sealed class WebAutomationServiceCoreStartedEvent : EventBaseWithInitiator
    {
        public WebAutomationServiceCoreStartedEvent(InitiatorContext initiatorContext) : base(initiatorContext) { }
    }

    /// <summary>The request metrics of API endpoints of the space changed; the endpoints changed, with their metrics now.</summary>
    [Serializable]
    public sealed class CustomApiServerRequestsMetricsChangedEvent : EventBaseWithInitiator
    {
        public CustomApiServerRequestsMetricsChangedEvent(InitiatorContext initiatorContext, string spaceName,
            System.Collections.Generic.List<Models.CustomApiServer.EndpointMetricsChangedEventData> changedMetrics)
            : base(initiatorContext)
        {
            this.SpaceName = spaceName;
            this.ChangedMetrics = changedMetrics;
        }

        public string SpaceName { get; }

        public System.Collections.Generic.List<Models.CustomApiServer.EndpointMetricsChangedEventData> ChangedMetrics { get; }
    }
}
