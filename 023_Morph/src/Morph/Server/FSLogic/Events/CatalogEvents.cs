using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // The events of the data catalog of a space (its items, directories, result datasets and boards), of
    // the SQL query results and of the shared memory, as the catalog, boards, result manager and shared
    // memory services raise them; the journal records them.

    /// <summary>An item of the space's data catalog, by its id and full path.</summary>
    [Serializable]
    public abstract class CatalogItemEventBase : UserActionsSpaceRelatedEvent, IHasProjectDetails
    {
        protected CatalogItemEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath,
            FSharpOption<ProjectDetails> projectDetails)
            : base(eventName, initiatorContext, space)
        {
            this.CatalogItemId = catalogItemId;
            this.EntityFullPath = entityFullPath;
            this.ProjectDetails = projectDetails;
        }

        public IServerSpace Space => this.space;

        public Guid CatalogItemId { get; }

        public string EntityFullPath { get; }

        public FSharpOption<ProjectDetails> ProjectDetails { get; }

        public override EventSourceType EventSource => EventSourceType.NewCatalog(this.EntityFullPath);
    }

    [Serializable]
    public sealed class CatalogItemCreatedEvent : CatalogItemEventBase
    {
        public CatalogItemCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(CatalogItemCreatedEvent), initiatorContext, space, catalogItemId, entityFullPath, projectDetails) { }
    }

    [Serializable]
    public sealed class CatalogItemUpdatedEvent : CatalogItemEventBase
    {
        public CatalogItemUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(CatalogItemUpdatedEvent), initiatorContext, space, catalogItemId, entityFullPath, projectDetails) { }
    }

    [Serializable]
    public sealed class CatalogItemDeletedEvent : CatalogItemEventBase
    {
        public CatalogItemDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(CatalogItemDeletedEvent), initiatorContext, space, catalogItemId, entityFullPath, projectDetails) { }
    }

    /// <summary>A computation of the catalog item was started.</summary>
    [Serializable]
    public sealed class CatalogItemTriggeredEvent : CatalogItemEventBase
    {
        public CatalogItemTriggeredEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(CatalogItemTriggeredEvent), initiatorContext, space, catalogItemId, entityFullPath, projectDetails) { }
    }

    [Serializable]
    public sealed class CatalogDirectoryCreatedEvent : CatalogItemEventBase
    {
        public CatalogDirectoryCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath)
            : base(nameof(CatalogDirectoryCreatedEvent), initiatorContext, space, catalogItemId, entityFullPath, FSharpOption<ProjectDetails>.None) { }
    }

    [Serializable]
    public sealed class CatalogDirectoryUpdatedEvent : CatalogItemEventBase
    {
        public CatalogDirectoryUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath)
            : base(nameof(CatalogDirectoryUpdatedEvent), initiatorContext, space, catalogItemId, entityFullPath, FSharpOption<ProjectDetails>.None) { }
    }

    [Serializable]
    public sealed class CatalogDirectoryDeletedEvent : CatalogItemEventBase
    {
        public CatalogDirectoryDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, string entityFullPath)
            : base(nameof(CatalogDirectoryDeletedEvent), initiatorContext, space, catalogItemId, entityFullPath, FSharpOption<ProjectDetails>.None) { }
    }

    /// <summary>A running computation of a catalog item was cancelled; the source is the computation's.</summary>
    [Serializable]
    public sealed class CatalogItemCanceledEvent : UserActionsSpaceRelatedEvent, IHasProjectDetails
    {
        private readonly EventSourceType eventSource;

        public CatalogItemCanceledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId, EventSourceType eventSource,
            FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(CatalogItemCanceledEvent), initiatorContext, space)
        {
            this.CatalogItemId = catalogItemId;
            this.eventSource = eventSource;
            this.ProjectDetails = projectDetails;
        }

        public IServerSpace Space => this.space;

        public Guid CatalogItemId { get; }

        public FSharpOption<ProjectDetails> ProjectDetails { get; }

        public override EventSourceType EventSource => this.eventSource;
    }

    /// <summary>The result dataset of a catalog entity was read.</summary>
    [Serializable]
    public sealed class CatalogResultDatasetRetrievedEvent : EventBaseWithContext, IHasServerSpaceNameOrSpaceId
    {
        public CatalogResultDatasetRetrievedEvent(InitiatorContext initiatorContext, string spaceName, string path)
            : base(nameof(CatalogResultDatasetRetrievedEvent), "events", initiatorContext)
        {
            this.SpaceName = spaceName;
            this.Path = path;
        }

        public string SpaceName { get; }

        string IHasServerSpaceNameOrSpaceId.SpaceId => this.SpaceName;

        public string Path { get; }

        public override EventSourceType EventSource => EventSourceType.NewCatalog(this.Path);
    }

    /// <summary>The result dataset of a query of a querybook was read.</summary>
    [Serializable]
    public sealed class SqlQueryResultDatasetRetrievedEvent : EventBaseWithContext, IHasServerSpaceNameOrSpaceId
    {
        public SqlQueryResultDatasetRetrievedEvent(InitiatorContext initiatorContext, string spaceName, string queryBookPath, string queryName)
            : base(nameof(SqlQueryResultDatasetRetrievedEvent), "events", initiatorContext)
        {
            this.SpaceName = spaceName;
            this.QueryBookPath = queryBookPath;
            this.QueryName = queryName;
        }

        public string SpaceName { get; }

        string IHasServerSpaceNameOrSpaceId.SpaceId => this.SpaceName;

        public string QueryBookPath { get; }

        public string QueryName { get; }

        public override EventSourceType EventSource => EventSourceType.NewSqlQuery(this.QueryBookPath, this.QueryName);
    }

    /// <summary>A value was put in the shared memory of the space under the key.</summary>
    [Serializable]
    public sealed class SharedMemorySetEvent : EventBaseWithInitiator
    {
        public SharedMemorySetEvent(InitiatorContext initiatorContext, IServerSpace space, string key)
            : base(initiatorContext)
        {
            this.Space = space;
            this.Key = key;
        }

        public IServerSpace Space { get; }

        public string Key { get; }
    }

    /// <summary>A board of the space, by its display name and id.</summary>
    [Serializable]
    public abstract class BoardEventBase : EventBaseWithContext, IHasServerSpaceNameOrSpaceId
    {
        protected BoardEventBase(string eventName, InitiatorContext initiatorContext, string spaceName, string boardName, Guid boardId)
            : base(eventName, "events", initiatorContext)
        {
            this.SpaceName = spaceName;
            this.BoardName = boardName;
            this.BoardId = boardId;
        }

        public string SpaceName { get; }

        public string BoardName { get; }

        public Guid BoardId { get; }

        string IHasServerSpaceNameOrSpaceId.SpaceId => this.SpaceName;

        public override EventSourceType EventSource => EventSourceType.NewBoard(this.BoardName);
    }

    /// <summary>A user opened the board.</summary>
    [Serializable]
    public sealed class BoardOpenedEvent : BoardEventBase
    {
        public BoardOpenedEvent(InitiatorContext initiatorContext, string spaceName, string boardName, Guid boardId)
            : base(nameof(BoardOpenedEvent), initiatorContext, spaceName, boardName, boardId) { }
    }

    /// <summary>A section of the board changed; the subscriptions on the board are rebuilt.</summary>
    [Serializable]
    public sealed class BoardUpdatedEvent : BoardEventBase
    {
        public BoardUpdatedEvent(InitiatorContext initiatorContext, string spaceName, string boardName, Guid boardId)
            : base(nameof(BoardUpdatedEvent), initiatorContext, spaceName, boardName, boardId) { }
    }
}

