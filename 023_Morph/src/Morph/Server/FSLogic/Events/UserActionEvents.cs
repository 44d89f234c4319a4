using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.FSLogic.Events
{
    // The user actions the journal records (021 JournalUserActionsEventHandlerHub) and the web console's
    // notification hubs pass on, of the shared connectors, the space repository, the catalog results, web
    // automation and the custom API server.

    /// <summary>A user action on a shared connector of a space, by the connector's name.</summary>
    [Serializable]
    public abstract class ConnectorUserActionEventBase : UserActionsSpaceRelatedEvent, IHasServerSpace
    {
        protected ConnectorUserActionEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, string connectorName)
            : base(eventName, initiatorContext, space)
        {
            this.ConnectorName = connectorName;
        }

        public IServerSpace Space => this.space;

        public string ConnectorName { get; }

        public override EventSourceType EventSource => EventSourceType.NewConnector(this.ConnectorName);
    }

    [Serializable] public sealed class ConnectorCreatedEvent : ConnectorUserActionEventBase { public ConnectorCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, string connectorName) : base(nameof(ConnectorCreatedEvent), initiatorContext, space, connectorName) { } }
    [Serializable] public sealed class ConnectorUpdatedEvent : ConnectorUserActionEventBase { public ConnectorUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, string connectorName) : base(nameof(ConnectorUpdatedEvent), initiatorContext, space, connectorName) { } }

    /// <summary>A password of the space repository (its project files) was changed.</summary>
    [Serializable]
    public abstract class RepositoryPasswordChangedEventBase : UserActionsSpaceRelatedEvent, IHasServerSpace
    {
        protected RepositoryPasswordChangedEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space)
            : base(eventName, initiatorContext, space)
        {
        }

        public IServerSpace Space => this.space;

        public override EventSourceType EventSource => EventSourceType.NewRepository(this.Space.Name);
    }

    [Serializable] public sealed class RepositoryWritePasswordChangedEvent : RepositoryPasswordChangedEventBase { public RepositoryWritePasswordChangedEvent(InitiatorContext initiatorContext, IServerSpace space) : base(nameof(RepositoryWritePasswordChangedEvent), initiatorContext, space) { } }
    [Serializable] public sealed class RepositoryReadPasswordChangedEvent : RepositoryPasswordChangedEventBase { public RepositoryReadPasswordChangedEvent(InitiatorContext initiatorContext, IServerSpace space) : base(nameof(RepositoryReadPasswordChangedEvent), initiatorContext, space) { } }

    /// <summary>A download of a result of a catalog entity began, by the entity path (as CatalogResultDatasetRetrievedEvent).</summary>
    [Serializable]
    public abstract class CatalogResultDownloadStartedEventBase : EventBaseWithContext, IHasServerSpaceNameOrSpaceId
    {
        protected CatalogResultDownloadStartedEventBase(string eventName, InitiatorContext initiatorContext, string spaceName, string path)
            : base(eventName, "events", initiatorContext)
        {
            this.SpaceName = spaceName;
            this.Path = path;
        }

        public string SpaceName { get; }

        string IHasServerSpaceNameOrSpaceId.SpaceId => this.SpaceName;

        public string Path { get; }

        public override EventSourceType EventSource => EventSourceType.NewCatalog(this.Path);
    }

    [Serializable] public sealed class CatalogResultDatasetDownloadStartedEvent : CatalogResultDownloadStartedEventBase { public CatalogResultDatasetDownloadStartedEvent(InitiatorContext initiatorContext, string spaceName, string path) : base(nameof(CatalogResultDatasetDownloadStartedEvent), initiatorContext, spaceName, path) { } }
    [Serializable] public sealed class CatalogResultFileDownloadStartedEvent : CatalogResultDownloadStartedEventBase { public CatalogResultFileDownloadStartedEvent(InitiatorContext initiatorContext, string spaceName, string path) : base(nameof(CatalogResultFileDownloadStartedEvent), initiatorContext, spaceName, path) { } }

    /// <summary>A change of a web task of a space's web automation, by the web task id.</summary>
    [Serializable]
    public abstract class WebAutomationWebTaskEventBase : UserActionsSpaceRelatedEvent, IHasServerSpace
    {
        protected WebAutomationWebTaskEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId)
            : base(eventName, initiatorContext, space)
        {
            this.WebTaskId = webTaskId;
        }

        public IServerSpace Space => this.space;

        public WebTaskId WebTaskId { get; }

        public override EventSourceType EventSource => EventSourceType.NewWebTask(this.WebTaskId);
    }

    [Serializable] public sealed class WebAutomationWebTaskCreated : WebAutomationWebTaskEventBase { public WebAutomationWebTaskCreated(InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId) : base(nameof(WebAutomationWebTaskCreated), initiatorContext, space, webTaskId) { } }
    [Serializable] public sealed class WebAutomationWebTaskUpdated : WebAutomationWebTaskEventBase { public WebAutomationWebTaskUpdated(InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId) : base(nameof(WebAutomationWebTaskUpdated), initiatorContext, space, webTaskId) { } }
    [Serializable] public sealed class WebAutomationWebTaskDeleted : WebAutomationWebTaskEventBase { public WebAutomationWebTaskDeleted(InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId) : base(nameof(WebAutomationWebTaskDeleted), initiatorContext, space, webTaskId) { } }
    [Serializable] public sealed class WebAutomationOrphanWebTaskDeleted : WebAutomationWebTaskEventBase { public WebAutomationOrphanWebTaskDeleted(InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId) : base(nameof(WebAutomationOrphanWebTaskDeleted), initiatorContext, space, webTaskId) { } }
    [Serializable] public sealed class WebAutomationWebTaskSynced : WebAutomationWebTaskEventBase { public WebAutomationWebTaskSynced(InitiatorContext initiatorContext, IServerSpace space, WebTaskId webTaskId) : base(nameof(WebAutomationWebTaskSynced), initiatorContext, space, webTaskId) { } }

    /// <summary>The metrics of the web tasks of a space changed (the server tells this by itself).</summary>
    [Serializable]
    public sealed class WebAutomationWebTasksMetricsUpdated : SystemEventBase
    {
        public WebAutomationWebTasksMetricsUpdated(string spaceId)
        {
            this.SpaceId = spaceId;
        }

        public string SpaceId { get; }
    }

    /// <summary>A custom API endpoint was enabled, or disabled: the endpoint and the rebuilt module (as CustomApiServerEndpointCreated).</summary>
    [Serializable] public class CustomApiServerEndpointEnabled : CustomApiServerEndpointEventBase { public CustomApiServerEndpointEnabled(InitiatorContext initiatorContext, IServerSpace space, ApiServerEndpoint endpoint, ApiServerModule apiServerModule) : base(nameof(CustomApiServerEndpointEnabled), initiatorContext, space, endpoint, apiServerModule) { } }
    [Serializable] public class CustomApiServerEndpointDisabled : CustomApiServerEndpointEventBase { public CustomApiServerEndpointDisabled(InitiatorContext initiatorContext, IServerSpace space, ApiServerEndpoint endpoint, ApiServerModule apiServerModule) : base(nameof(CustomApiServerEndpointDisabled), initiatorContext, space, endpoint, apiServerModule) { } }
}
