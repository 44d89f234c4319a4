/*
 * Serves the agent-facing RPC calls for a space's issue boards and data catalog, and most public
 * methods start the same way: validate the request, resolve the named space, check that its data
 * catalog is enabled, then delegate to the issue, board, catalog, metric, state or computation
 * services. Catalog targets arrive as designators carrying an Id or a Path. GetEntityAndSpace
 * turns a designator into an entity plus its space, and GetDirectoryOrRoot narrows that to a
 * directory, or to null for the root. Metadata edits load an item with metadata, change it in
 * memory and write it back with overwrite on collision. Retrieval starts computable items through
 * the computations service and polls the shared computations collection once a second until a
 * final state; static items are answered from their stored path or URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;
using Morph.CSContracts.Logging;
using Morph.FSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Model;
using static Morph.Server.BusinessLogic.Model.ComputationState;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Scheduler;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

/// <inheritdoc />
public class AgentCatalogOperationsRpcController(
    ISpaceIssuesService issuesService,
    ISpacesManager spacesManager,
    ISpaceCatalogService catalogService,
    ISpaceBoardsService boardsService,
    IInitiatorContextFactory initiatorContextFactory,
    ISpaceCatalogMetricService metricService,
    ISpaceCatalogStateService stateService,
    IComputationsManagementService computationsManagementService,
    IComputationsCollection computationsCollection,
    IComputingAgentResolvingService computingAgentResolvingService,
    IInitiatorContextResolver initiatorContextResolver) : IAgentCatalogOperationsRPCController {
    // issue
    /// <inheritdoc />
    public async Task CreateIssue(CreateIssueRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        // A null request is logged to the web console at debug level and rejected before any
        // service is touched; the required-field checks further down throw without logging.
        if (request == null) {
            Loggers.WebConsole.Debug("CreateIssue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("CreateIssue - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        // Issue operations are gated on the space's data catalog feature too, so a space with the
        // catalog disabled refuses them as well as catalog operations.
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }
        // Title, issue type, state and board are checked in this order, so a request missing
        // several reports only the first; description, due date, attachments and assignee may be
        // absent.
        if (request.Title == null) {
            throw new Exception("Issue must have a name specified.");
        }
        if (request.IssueTypeId == null) {
            throw new Exception("Issue must have an issue type specified.");
        }
        if (request.IssueStateId == null) {
            throw new Exception("Issue must have an issue state specified.");
        }
        if (request.BoardCodeOrName == null) {
            throw new Exception("Issue must have a board name specified.");
        }

        // The caller's identity travels as a serialized descriptor, which is deserialized and
        // resolved into the initiator context used for both the board lookup and the issue
        // creation.
        InitiatorContext initiatorContext = initiatorContextResolver.Resolve(InitiatorContextDescriptor.Deserialize(request.InitiatorContextDescriptor));

        // The board may be addressed by its code or its name; a miss is logged and turned into an
        // exception that names what was asked for.
        BoardEntity? board = await boardsService.GetBoardByCodeOrName(space, request.BoardCodeOrName, initiatorContext, context.CancellationToken);
        if (board == null) {
            Loggers.WebConsole.Debug("CreateIssue - requested board {BoardName} not found", request.BoardCodeOrName);
            throw new Exception($"Failed to find board: {request.BoardCodeOrName}");
        }

        // Assignee stays null, leaving the issue unassigned, for any AssigneeType other than
        // Username or UserId; for UserId the AssigneeId string is converted with
        // UserId.FromString.
        ResolvableUser? assignee = null;
        if (request.AssigneeType == AssigneeTypeDto.Username) {
            assignee = ResolvableUser.NewUserName(request.AssigneeName);
        } else if (request.AssigneeType == AssigneeTypeDto.UserId) {
            assignee = ResolvableUser.NewId(UserId.FromString(request.AssigneeId));
        }

        // Omitted attachments become an empty list before each is converted by
        // IssuesAgentDtoBuilder; AutoArchiveDate is always null here, and IdempotencyKey is passed
        // to the service as received.
        var createIssueRequest = new CreateIssueRequest {
            Title = request.Title,
            Description = request.Description,
            BoardId = board.Id,
            IssueTypeCode = request.IssueTypeId,
            StateId = request.IssueStateId,
            DueDateLocal = request.DueDateLocal,
            Attachments = (request.Attachments ?? new List<IssueAttachmentRpcDto>()).Select(IssuesAgentDtoBuilder.AttachmentFromDto).ToList(),
            IdempotencyKey = request.IdempotencyKey,
            Assignee = assignee,
            AutoArchiveDate = null,
            InitiatorContext = initiatorContext,
        };

        // Whatever the service returns is not sent back; the RPC completes with no payload once
        // creation finishes.
        await issuesService.CreateIssue(space, createIssueRequest, context.CancellationToken);
    }

    // issue
    /// <inheritdoc />
    public async Task<List<IssueItemDto>> ListIssues(IssuesListRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("ListIssues - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("ListIssues - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }
        // The board is the only required field for listing; the three include flags decide which
        // of active, archived and snoozed issues come back.
        if (request.BoardCodeOrName == null) {
            throw new Exception("Issue must have a board name specified.");
        }

        InitiatorContext initiatorContext = initiatorContextResolver.Resolve(InitiatorContextDescriptor.Deserialize(request.InitiatorContextDescriptor));

        BoardEntity? board = await boardsService.GetBoardByCodeOrName(space, request.BoardCodeOrName, initiatorContext, context.CancellationToken);
        if (board == null) {
            Loggers.WebConsole.Debug("ListIssues - requested board {BoardName} not found", request.BoardCodeOrName);
            throw new Exception($"Failed to find board: {request.BoardCodeOrName}");
        }

        // A null cursor with Limit set to int.MaxValue asks for the whole board in one call
        // instead of paging, so the response grows with the board.
        ListIssueResult result = await issuesService.GetIssuesForBoard(initiatorContext, space, board.Id, null, request.IncludeActive, request.IncludeArchived, request.IncludeSnoozed, new CursorPaginationParams { Cursor = null, Limit = int.MaxValue }, context.CancellationToken);
        // Null title, description, idempotency key and assignee name become empty strings;
        // BoardCodeOrName is filled with the board's code even when the caller addressed the board
        // by name.
        return result.Issues.Select(i => new IssueItemDto {
            Slug = i.Slug,
            Title = i.Title ?? string.Empty,
            Description = i.Description ?? string.Empty,
            BoardCodeOrName = board.Code,
            IssueStateLabel = i.State.Label,
            IssueTypeLabel = i.IssueType.Label,
            IdempotencyKey = i.IdempotencyKey ?? string.Empty,
            DueDateLocal = i.DueDateLocal,
            AssigneeName = i.AssignedTo.UserName ?? string.Empty,
            UpdatedUtc = i.UpdatedUTC
        }).ToList();
    }

    // issue
    /// <inheritdoc />
    public async Task<List<BoardsItemDto>> ListBoards(BoardsListRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("ListIssues - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("ListIssues - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }

        InitiatorContext initiatorContext = initiatorContextResolver.Resolve(InitiatorContextDescriptor.Deserialize(request.InitiatorContextDescriptor));

        //
        //  Do the listing
        //
        var boardsList = new List<BoardEntity>();

        // Boards are fetched 2048 at a time, with the offset advanced by however many came back,
        // and the loop stops only at an empty page; for 2100 boards this makes three calls
        // returning 2048, 52 and 0.
        const int pageSizeLimit = 2048;
        var offset = 0;
        ListBoardResult boardsGetResult;

        do {
            boardsGetResult = await boardsService.ListBoards(space, offset, pageSizeLimit, initiatorContext, context.CancellationToken);
            boardsList.AddRange(boardsGetResult.Boards);
            offset += boardsGetResult.Boards.Count;
        } while (boardsGetResult.Boards.Count > 0);

        // OpenIssueCount may be null and is reported as 0 in ActiveIssuesCount.
        return boardsList.Select(b => new BoardsItemDto {
            Id = b.Id,
            BoardCode = b.Code,
            DisplayName = b.DisplayName,
            ActiveIssuesCount = b.OpenIssueCount ?? 0
        }).ToList();
    }

    // issue
    /// <inheritdoc />
    public async Task ArchiveIssue(ArchiveIssueRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("CreateIssue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("CreateIssue - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }
        // Archiving needs both the issue id and a board that resolves; either check failing throws
        // before any state is changed.
        if (request.IssueId == null) {
            throw new Exception("Issue Id must be specified.");
        }
        if (request.BoardCodeOrName == null) {
            throw new Exception("Issue must have a board name specified.");
        }

        InitiatorContext initiatorContext = initiatorContextResolver.Resolve(InitiatorContextDescriptor.Deserialize(request.InitiatorContextDescriptor));

        BoardEntity? board = await boardsService.GetBoardByCodeOrName(space, request.BoardCodeOrName, initiatorContext, context.CancellationToken);
        if (board == null) {
            Loggers.WebConsole.Debug("CreateIssue - requested board {BoardName} not found", request.BoardCodeOrName);
            throw new Exception($"Failed to find board: {request.BoardCodeOrName}");
        }
        // GetIssue returns a non-nullable entity looked up by IssueId within the space under the
        // caller's initiator context, so no null check follows before its Id is used.
        IssueEntity issue = await issuesService.GetIssue(initiatorContext, space, request.IssueId, context.CancellationToken);

        // Archiving is a system-state change applied to a one-element id list, not a deletion, and
        // runs under the same initiator context.
        var setStateRequest = new SetIssueSystemStateRequest {
            IssueIds = new[] { issue.Id },
            SystemState = new IssueSystemState.ArchivedState(),
            InitiatorContext = initiatorContext,
        };
        await issuesService.SetSystemState(space, setStateRequest, context.CancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<CatalogItemDto>> ListItems(CatalogListItemsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("ListItems - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("ListItems - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }

        // GetDirectoryOrRoot yields null for the catalog root, and that null id is passed on so
        // the listing covers the root directory.
        CatalogEntity? directoryItem = await GetDirectoryOrRoot(space.Name, request.MaterializedAssetDesignator, context.CancellationToken);
        var items = await ListAllEntities(space, directoryItem?.Id, context.CancellationToken);
        // Directories are filtered out only after the full listing is fetched. ParameterNames are
        // joined with commas, Type uses the enum's description text, and Connector is set only for
        // database query items, from their data connector definition's name when one is present.
        return items.Where(item => item.Type != CatalogEntityType.Directory).Select(i => new CatalogItemDto {
            FullPath = i.FullPath,
            ParentDirectoryPath = i.ParentDirectoryPathTrimmed,
            DisplayName = i.DisplayName,
            Type = EnumUtil.GetEnumDescription(i.Type),
            UpdatedUtc = i.UpdatedUTC,
            Definition = GetDefinitionValue(i),
            ParameterNames = string.Join(",", i.ParameterNames),
            Connector = i.ResultDetail is CatalogDatabaseQueryResult queryResult ? queryResult.AsQuery().DataConnectorDefinition?.Name : null,
            ShortDescription = i.ShortDescription,
            LongDescription = i.LongDescription,
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<List<CatalogDirectoryDto>> ListDirectories(CatalogListItemsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("ListDirectories - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        IServerSpace? space = spacesManager.GetSpace(request.SpaceName);
        if (space == null) {
            Loggers.WebConsole.Debug("ListDirectories - requested space {SpaceName} not found", request.SpaceName);
            throw new Exception("Space not found");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{request.SpaceName}'");
        }

        CatalogEntity? directoryItem = await GetDirectoryOrRoot(space.Name, request.MaterializedAssetDesignator, context.CancellationToken);
        var items = await ListAllEntities(space, directoryItem?.Id, context.CancellationToken);
        // Path.GetDirectoryName drops everything after the last separator, so a directory FullPath
        // ending in a separator comes back without it; for instance Reports/Q1/ becomes
        // Reports/Q1, written with the platform's separator.
        return items.Where(e => e.Type == CatalogEntityType.Directory).Select(i => new CatalogDirectoryDto {
            FullPath = Path.GetDirectoryName(i.FullPath)
        }).ToList();
    }

    /// <summary>
    /// Returns the metadata fields of a single non-directory item. The item is loaded with
    /// ItemWithMetadata, the same option the metadata edits below use, and a missing item throws
    /// inside GetEntityAndSpace because failIfNotFound is true.
    /// </summary>
    public async Task<List<CatalogFieldDto>> ListFields(CatalogListItemsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("ListFields - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, _) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (item.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot list fields for directory '{item.DisplayName}'");
        }

        return item.Metadata.Select(i => new CatalogFieldDto {
            Name = i.Name, Description = i.Description, IsOptional = i.IsOptional, DataType = i.DataType, DataRole = i.DataRole
        }).ToList();
    }

    /// <summary>
    /// Merges (name, description, isOptional) tuples into the item's metadata and saves it,
    /// matching names case-insensitively. Example: with existing fields A and B, incoming a and C,
    /// and DeleteNotMatchedFields set, B is removed, A is matched by a and updated, and C is
    /// appended with DataRole and DataType "Unspecified".
    /// </summary>
    public async Task AddOrUpdateFields(CatalogAddOrUpdateFieldsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("AddOrUpdateFields - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (item.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot update fields for directory '{item.DisplayName}'");
        }

        // existingMetadata is captured before the null-coalescing assignment. An item that had no
        // metadata therefore yields no removals even when DeleteNotMatchedFields is set, while the
        // steps below can still add to the new empty list.
        var existingMetadata = item.Metadata;
        item.Metadata ??= new List<CatalogMetadataEntity>();
        var descriptionColumn = request.DescriptionColumn;
        var isOptionalColumn = request.IsOptionalColumn;
        var deleteNotMatchedFields = request.DeleteNotMatchedFields;
        var fields = request.Fields;

        // Except compares names ignoring case and collapses duplicate existing names into one
        // entry, so the loop below deletes only the first field that matches each name.
        var propertiesToRemove = deleteNotMatchedFields ? existingMetadata?.Select(f => f.Name).Except(fields.Select(s => s.Item1), StringComparer.OrdinalIgnoreCase).ToList() ?? new List<string>() : new List<string>();
        foreach (var fieldName in propertiesToRemove) {
            var field = item.Metadata.FirstOrDefault(f => string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase));
            if (field != null) {
                item.Metadata.Remove(field);
            }
        }
        // Fields are processed in request order, so a name repeated in the request finds and
        // updates the field that its first occurrence added or matched.
        foreach (var (name, description, isOptional) in fields) {
            var field = item.Metadata.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (field == null) {
                field = new CatalogMetadataEntity {
                    Name = name, Description = description, IsOptional = isOptional, DataRole = "Unspecified", DataType = "Unspecified"
                };
                item.Metadata.Add(field);
            } else {
                // For an existing field, Description and IsOptional are overwritten only when the
                // request names the matching column; the column values serve only as this
                // emptiness test, while new fields always take the supplied values.
                if (!string.IsNullOrEmpty(descriptionColumn)) {
                    field.Description = description;
                }
                if (!string.IsNullOrEmpty(isOptionalColumn)) {
                    field.IsOptional = isOptional;
                }
            }
        }

        // The edited item is written back with Overwrite on collision and default validation,
        // under the system-module initiator context for this controller.
        await catalogService.UpdateItem(space, item, CatalogSetItemOptions.OnCollision.Overwrite, CatalogSetItemOptions.ValidationBehavior.Default, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task UpdateDescriptions(CatalogUpdateDescriptionsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("UpdateDescriptions - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (item.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot update descriptions for directory '{item.DisplayName}'");
        }

        // A null description leaves the stored text unchanged, while an empty string is written
        // and so clears it; the same holds for LongDescription.
        if (request.Description != null) {
            item.ShortDescription = request.Description;
        }

        if (request.LongDescription != null) {
            item.LongDescription = request.LongDescription;
        }

        await catalogService.UpdateItem(space, item, CatalogSetItemOptions.OnCollision.Overwrite, CatalogSetItemOptions.ValidationBehavior.Default, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task DeleteFields(CatalogDeleteFieldsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("DeleteFields - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }
        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (item.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot delete fields for directory '{item.DisplayName}'");
        }

        var fields = request.Fields;
        // An empty Fields array removes every metadata field, not none. Otherwise each name is
        // removed case-insensitively, unknown names are ignored, and a null Metadata ends the loop
        // at once; the item is saved in every case that reaches the update.
        if (fields.Length == 0) {
            item.Metadata?.Clear();
        } else {
            foreach (var field in fields) {
                if (item.Metadata == null) {
                    break;
                }
                var fieldToRemove = item.Metadata.FirstOrDefault(f => string.Equals(f.Name, field, StringComparison.OrdinalIgnoreCase));
                if (fieldToRemove != null) {
                    item.Metadata.Remove(fieldToRemove);
                }
            }
        }

        await catalogService.UpdateItem(space, item, CatalogSetItemOptions.OnCollision.Overwrite, CatalogSetItemOptions.ValidationBehavior.Default, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task SetMetricValue(CatalogSetMetricValueRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("SetMetricValue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        // Metric operations check the result kind rather than the entity Type, so any item whose
        // ResultDetail is a CatalogMetricResult qualifies.
        if (item.ResultDetail is not CatalogMetricResult) {
            throw new Exception($"Item '{item.DisplayName}' is not a metric");
        }

        await metricService.SetMetricValue(space, item.Id, request.Value, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task<CatalogMetricValueDto> GetMetricValue(CatalogListItemsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("GetMetricValue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (entity, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (entity.ResultDetail is not CatalogMetricResult) {
            throw new Exception($"Item '{entity.DisplayName}' is not a metric");
        }

        // The current value is read through the metric service and returned alongside the entity's
        // display name, with the value text and zone copied as returned.
        var metric = await metricService.GetMetricValue(space, entity.Id, context.CancellationToken);
        return new CatalogMetricValueDto {
            EntityDisplayName = entity.DisplayName,
            MainValue = metric.MainValue,
            MainValueText = metric.MainValueText,
            Zone = metric.Zone,
        };
    }

    /// <summary>
    /// Uses the same lookup and metric check as SetMetricValue, but passes the request value to
    /// IncrementMetricValue instead.
    /// </summary>
    public async Task IncrementMetric(CatalogSetMetricValueRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("IncrementMetric - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (item.ResultDetail is not CatalogMetricResult) {
            throw new Exception($"Item '{item.DisplayName}' is not a metric");
        }

        await metricService.IncrementMetricValue(space, item.Id, request.Value, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task SetStateValue(CatalogSetStateValueRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("SetStateValue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (item, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        // State items are recognised the same way, by a CatalogStateResult detail rather than by
        // entity Type.
        if (item.ResultDetail is not CatalogStateResult) {
            throw new Exception($"Item '{item.DisplayName}' is not a state");
        }

        await stateService.SetStateValue(space, item.Id, request.Value, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task<CatalogStateValueDto> GetStateValue(CatalogListItemsRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("GetStateValue - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var (entity, space) = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.ItemWithMetadata, true, false, context.CancellationToken);
        if (entity.ResultDetail is not CatalogStateResult) {
            throw new Exception($"Item '{entity.DisplayName}' is not a state");
        }

        // The state's text and meaning name are copied as returned, paired with the entity's
        // display name.
        var state = await stateService.GetStateValue(space, entity.Id, context.CancellationToken);
        return new CatalogStateValueDto {
            EntityDisplayName = entity.DisplayName,
            ValueText = state.ValueText,
            MeaningDisplayName = state.MeaningDisplayName,
        };
    }

    public async Task CreateDirectory(CatalogCreateRenameDirectoryRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("CreateDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var spaceName = request.SpaceName;
        var space = spacesManager.GetSpace(spaceName);
        if (space == null) {
            throw new Exception($"Space '{spaceName}' not found.");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
        }

        // The parent directory is resolved first; a root designator gives a null parent id, which
        // is what CreateDirectory receives in that case.
        var directoryItem = await GetDirectoryOrRoot(spaceName, request.MaterializedAssetDesignator, context.CancellationToken);

        // A ConstraintException from creation is swallowed unless FailIfExists is set, and in that
        // case it is rethrown without logging; any other exception is logged at debug level and
        // rethrown. The specific catch must come before the general one, because C# rejects a
        // catch clause already covered by an earlier one.
        try {
            await catalogService.CreateDirectory(space, request.DesiredName, directoryItem?.Id, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
        } catch (System.Data.ConstraintException) {
            if (request.FailIfExists) {
                throw;
            }
        } catch (Exception e) {
            Loggers.WebConsole.Debug(e, "CreateDirectory - unexpected exception");
            throw;
        }
    }

    public async Task RenameDirectory(CatalogCreateRenameDirectoryRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("RenameDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        // isDirectoryTarget is true, so a path designator gets a trailing separator before lookup;
        // the type check still guards against an id that names a non-directory.
        var getResult = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.None, true, true, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type != CatalogEntityType.Directory) {
            throw new InvalidOperationException($"{catalogItem.DisplayName} is not a directory");
        }

        // FailIfExists is forwarded so the catalog service decides what happens when the desired
        // name is already taken.
        await catalogService.RenameDirectory(space, catalogItem.Id, request.DesiredName, request.FailIfExists, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task MoveDirectory(CatalogMoveDirectoryRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("MoveDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        // The directory to move comes from DirectoryPath and the destination from
        // TargetDirectoryPath; a root destination turns into a null target id.
        var getResult = await GetEntityAndSpace(request.SpaceName, request.DirectoryPath, CatalogRetrievalOptions.None, true, true, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type != CatalogEntityType.Directory) {
            throw new InvalidOperationException($"{catalogItem.DisplayName} is not a directory");
        }

        var targetDirectoryItem = await GetDirectoryOrRoot(request.SpaceName, request.TargetDirectoryPath, context.CancellationToken);
        // Here the FailIfExist flag is passed after the initiator context, a different position
        // from the other catalog calls, so keep that argument order when editing.
        await catalogService.MoveDirectory(space, catalogItem.Id, targetDirectoryItem?.Id, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), request.FailIfExist, context.CancellationToken);
    }

    public async Task DeleteDirectory(CatalogDeleteItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("RenameDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }
        var getResult = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.None, true, true, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type != CatalogEntityType.Directory) {
            throw new InvalidOperationException($"{catalogItem.DisplayName} is not a directory");
        }

        // The directory was already resolved with failIfNotFound true, so a missing directory
        // throws before this point whatever FailIfNotFound says. The flag only matters when
        // DeleteDirectory itself returns false; otherwise that false result is ignored.
        if (!await catalogService.DeleteDirectory(space, catalogItem.Id, false, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken) && request.FailIfNotFound) {
            throw new Exception($"Catalog entity '{catalogItem.DisplayName}' not found");
        }
    }

    public async Task DeleteItem(CatalogDeleteItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("RenameDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }
        // Items are looked up without the directory trailing separator, and a directory reached by
        // id or path is refused, so directories are removed only through DeleteDirectory.
        var getResult = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.None, true, false, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot delete directory '{catalogItem.DisplayName}' as item");
        }

        if (!await catalogService.DeleteItem(space, catalogItem.Id, false, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken) && request.FailIfNotFound) {
            throw new Exception($"Catalog entity '{catalogItem.DisplayName}' not found");
        }
    }

    public async Task MoveItem(CatalogMoveItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("RenameDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }
        // The item to move is designated by TargetAssetPath, and its new parent by
        // TargetDirectoryPath.
        var getResult = await GetEntityAndSpace(request.SpaceName, request.TargetAssetPath, CatalogRetrievalOptions.None, true, false, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot move directory '{catalogItem.DisplayName}' as item");
        }

        var targetDirectoryItem = await GetDirectoryOrRoot(request.SpaceName, request.TargetDirectoryPath, context.CancellationToken);
        // ConflictBehavior is converted by a numeric cast, so the RPC enum's values must stay
        // aligned with CatalogSetItemOptions.OnCollision.
        await catalogService.MoveItem(space, catalogItem.Id, targetDirectoryItem?.Id, (CatalogSetItemOptions.OnCollision)request.ConflictBehavior, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    public async Task RenameItem(CatalogRenameItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            Loggers.WebConsole.Debug("RenameDirectory - got unexpected null request");
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        var getResult = await GetEntityAndSpace(request.SpaceName, request.MaterializedAssetDesignator, CatalogRetrievalOptions.None, true, false, context.CancellationToken);
        var (catalogItem, space) = getResult;
        if (catalogItem.Type == CatalogEntityType.Directory) {
            throw new Exception($"Cannot rename directory '{catalogItem.DisplayName}' as item");
        }

        // Collision handling for the new name comes from the same numeric cast of
        // ConflictBehavior.
        await catalogService.RenameItem(space, catalogItem.Id, request.DesiredName, (CatalogSetItemOptions.OnCollision)request.ConflictBehavior, string.Empty, initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), context.CancellationToken);
    }

    /// <inheritdoc />
    public async Task<RetrieveItemResultDto> RetrieveUrlItem(CatalogRetrieveUrlItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        // URL retrieval accepts computed and static links. It sends no input dataset ticket, and
        // the empty callback discards status updates.
        return await ObtainResultFromEntity(request.SpaceName, request.ItemPath, new[] { CatalogEntityType.ComputedLink, CatalogEntityType.StaticLink }, request.Parameters, Microsoft.FSharp.Core.FSharpOption<string>.None, _ => { }, context.CancellationToken);
    }

    /// <inheritdoc />
    public async Task<RetrieveItemResultDto> RetrieveFileItem(CatalogRetrieveFileItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        // File retrieval accepts computed and static files, with the same no-op status callback
        // and no input dataset ticket.
        return await ObtainResultFromEntity(request.SpaceName, request.ItemPath, new[] { CatalogEntityType.ComputedFile, CatalogEntityType.StaticFile }, request.Parameters, Microsoft.FSharp.Core.FSharpOption<string>.None, _ => { }, context.CancellationToken);
    }

    /// <inheritdoc />
    public async Task<RetrieveItemResultDto> RetrieveDatasetItem(CatalogRetrieveDatasetItemRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        // Dataset retrieval accepts the widest set of types and is the only retrieval that
        // forwards an input dataset ticket, which becomes None when the request carries null.
        return await ObtainResultFromEntity(request.SpaceName, request.ItemPath, new[] { CatalogEntityType.ComputedDataset, CatalogEntityType.Transformer, CatalogEntityType.StaticDataset, CatalogEntityType.DatabaseQuery, CatalogEntityType.Workflow, CatalogEntityType.Exporter }, request.Parameters, request.InputDatasetTicket.SomeIfNotNull(), _ => { }, context.CancellationToken);
    }

    /// <summary>
    /// Looks up an asset by id, path or both, in the order the strategy sets, and reports which key
    /// matched; only a null request is rejected up front.
    /// </summary>
    public async Task<CatalogResolveAssetRpcResponseDto> ResolveAsset(CatalogResolveAssetRpcRequestDto request, ProtoBuf.Grpc.CallContext context = default) {
        if (request == null) {
            throw new ArgumentNullException(nameof(request), "Unexpected null request");
        }

        // An unknown strategy throws in MapAssetResolveStrategy, so the last branch below is
        // reached only for PreferIdThenPath.
        var strategy = MapAssetResolveStrategy(request.Strategy);
        var token = context.CancellationToken;
        // Each Try method returns null when its key is absent or nothing matches, which lets the
        // null-coalescing operator fall through to the other key. Example: PreferIdThenPath with
        // no AssetId and AssetPath Reports/Sales resolves by path and reports ResolvedBy Path.
        var result = strategy.IsPreferPathThenId
            ? await TryResolveByPath(request, token) ?? await TryResolveById(request, token)
            : strategy.IsIdOnly
                 ? await TryResolveById(request, token)
                 : strategy.IsPathOnly
                     ? await TryResolveByPath(request, token)
                     : await TryResolveById(request, token) ?? await TryResolveByPath(request, token);

        // When nothing resolves, the response is IsFound false with every other field left unset.
        return result ?? new CatalogResolveAssetRpcResponseDto { IsFound = false };
    }

    /// <summary>
    /// Builds the human-readable definition string for a catalog entity, depending on
    /// its result kind.
    /// </summary>
    private static string? GetDefinitionValue(CatalogEntity entity) {
        // Computable entities report their project path before any result-kind check, so a
        // computable database query shows its project path rather than its table name.
        if (CatalogItemHelper.CanBeComputed(entity)) {
            return entity.ProjectPath;
        }

        if (entity.ResultDetail is CatalogDatabaseQueryResult queryResult) {
            // A null anywhere along the query, model or table-name chain gives a null definition;
            // the table name is rendered by its own ToString with fixed formatting arguments.
            return queryResult.AsQuery()?.Model?.TableName?.ToString("", "specified by the first value in ", false, "");
        }

        // Static datasets and server files show their server file path, static URIs show their
        // URL, and every other result kind has no definition.
        return entity.ResultDetail switch {
            CatalogStaticDatasetResult staticDataset => staticDataset.ServerFilePath,
            CatalogStaticServerFileResult serverFile => serverFile.ServerFilePath,
            CatalogStaticUriResult staticUri => staticUri.URL,
            _ => null,
        };
    }

    /// <summary>
    /// Resolves the directory a catalog operation refers to. Returns null when the
    /// designator asks for the catalog root or its path consists only of separators;
    /// throws if the designator points to a non-directory entity.
    /// </summary>
    private async Task<CatalogEntity?> GetDirectoryOrRoot(string spaceName, MaterializedAssetDesignatorDto materializedAssetDesignatorDto, CancellationToken token) {
        // A root designator returns null before any lookup, so this path neither resolves the
        // space nor checks that the catalog is enabled.
        if (materializedAssetDesignatorDto.IsCatalogRootDirectory) {
            return null;
        }

        // A path made only of backslashes, such as a single backslash, also counts as the root. An
        // empty path skips this test and reaches GetEntityAndSpace, which rejects a designator
        // with neither Id nor Path.
        if (!string.IsNullOrEmpty(materializedAssetDesignatorDto.Path) && string.IsNullOrEmpty(materializedAssetDesignatorDto.Path.TrimEnd('\\'))) {
            return null;
        }

        // The lookup treats the designator as a directory target and throws when nothing is found;
        // the type check then catches an id or path that names an item.
        var resolveDirectoryResult = await GetEntityAndSpace(spaceName, materializedAssetDesignatorDto, CatalogRetrievalOptions.None, true, true, token);
        var catalogItem = resolveDirectoryResult.Item1;
        if (catalogItem.Type != CatalogEntityType.Directory) {
            throw new Exception($"Item '{materializedAssetDesignatorDto}' is not a directory");
        }

        return catalogItem;
    }

    private async Task<(CatalogEntity, IServerSpace)> GetEntityAndSpace(
        string spaceName,
        MaterializedAssetDesignatorDto materializedAssetDesignatorDto,
        CatalogRetrievalOptions options,
        bool failIfNotFound,
        bool isDirectoryTarget,
        CancellationToken token
        ) {
        // Space existence and catalog enablement are checked on every resolution before the root
        // shortcut, so even root designators fail for an unknown space or a disabled catalog.
        var space = spacesManager.GetSpace(spaceName);
        if (space == null) {
            throw new Exception($"Space '{spaceName}' not found.");
        }
        if (!space.SpaceFeatures.DataCatalog.IsEnabled) {
            throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
        }
        if (materializedAssetDesignatorDto.IsCatalogRootDirectory) {
            // For the root, the entity slot is null; the null-forgiving operator only silences the
            // compiler, so callers must treat a null entity as the root.
            return (null, space)!;
        }

        CatalogEntity? catalogItem = null;
        // Id wins over Path when both are set; Path is consulted only when Id is null.
        if (materializedAssetDesignatorDto.Id != null) {
            catalogItem = await catalogService.GetItem(space, materializedAssetDesignatorDto.Id.Value, options, token);
        } else if (!string.IsNullOrEmpty(materializedAssetDesignatorDto.Path)) {
            var path = materializedAssetDesignatorDto.Path;
            // For directory targets, the platform separator is appended when it is missing, so
            // Reports gains one trailing separator and an already terminated path is left alone; a
            // whitespace-only path is passed on unchanged.
            if (isDirectoryTarget && !string.IsNullOrWhiteSpace(path)) {
                path = path.EndsWith(Path.DirectorySeparatorChar) ? path : $"{path}{Path.DirectorySeparatorChar}";
            }
            catalogItem = await catalogService.GetItem(space, path, options, token);
        } else {
            throw new ArgumentOutOfRangeException(nameof(materializedAssetDesignatorDto), "Invalid designator: no Id or Path set.");
        }

        // With failIfNotFound false, a miss returns a null entity together with the space, which
        // is how the Try resolvers fall through to their alternative.
        if (catalogItem == null) {
            if (failIfNotFound) {
                throw new Exception($"Catalog entity '{materializedAssetDesignatorDto}' not found");
            }
            return (null, space)!;
        }

        return (catalogItem, space);
    }

    /// <summary>
    /// Lists every entity (file or directory) inside a catalog directory by paginating
    /// with a fixed page size. One extra entity is requested per page to detect whether
    /// another page follows.
    /// </summary>
    private async Task<List<CatalogEntity>> ListAllEntities(IServerSpace space, Guid? directoryId, CancellationToken token) {
        // Example with 2000 entities: the first call asks for 1025 from offset 0, gets 1025 and
        // keeps 1024; the second asks from offset 1024, gets 976, keeps them all and stops with
        // 2000 collected. A directory of exactly 1024 entities needs one call.
        const int pageSizeLimit = 1024;
        var result = new List<CatalogEntity>();

        int offset = 0;
        List<CatalogEntity> itemsBlock;
        do {
            (itemsBlock, _) = await catalogService.List(space, directoryId, pageSizeLimit + 1, offset, token);
            result.AddRange(itemsBlock.Take(pageSizeLimit));
            // The offset advances by the page size rather than by the returned count; this stays
            // correct because the loop continues only after a full page.
            offset += pageSizeLimit;
        } while (itemsBlock.Count > pageSizeLimit);

        return result;
    }

    /// <summary>
    /// Resolves a catalog item (which must be one of <paramref name="expectedTypes"/>),
    /// runs it (or, for static items, maps the static path to a server-absolute one),
    /// waits for termination, and packages the result as the per-kind DTO. Shared by the
    /// URL/file/dataset retrieval RPCs.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "MA0051:Method is too long", Justification = "End-to-end catalog item retrieval pipeline")]
    private async Task<RetrieveItemResultDto> ObtainResultFromEntity(string spaceName, string itemPath, CatalogEntityType[] expectedTypes, KeyValuePair<string, string>[] parameters, Microsoft.FSharp.Core.FSharpOption<string> inputDatasetTicket, Action<string> statusBroadcast, CancellationToken token) {
        var materializedAssetDesignatorDto = new MaterializedAssetDesignatorDto { Path = itemPath };
        var getResult = await GetEntityAndSpace(spaceName, materializedAssetDesignatorDto, CatalogRetrievalOptions.None, true, false, token);
        var (entity, space) = getResult;
        // The type check runs before anything is computed, and the error lists the accepted types
        // by their enum descriptions.
        if (!expectedTypes.Contains(entity.Type)) {
            var expected = string.Join(" or ", expectedTypes.Select(t => EnumUtil.GetEnumDescription(t)));
            throw new Exception($"Can't retrieve item of type {EnumUtil.GetEnumDescription(entity.Type)}, expected {expected}");
        }

        // Static entities skip computation entirely and are answered from their stored location.
        if (!CatalogItemHelper.CanBeComputed(entity)) {
            return await HandleStaticEntityAsync(space, entity);
        }

        // Each parameter becomes a JobParameter with an empty third value, and null parameters
        // give an empty list. The computation starts under the system-module initiator context,
        // with the other start options set to None or their not-set values apart from the input
        // dataset ticket.
        var parameterList = parameters?.Select(p => new JobParameter(p.Key, p.Value, string.Empty)).ToList() ?? [];
        var computation = await computationsManagementService.StartDataCatalogItemAsync(
            initiatorContextFactory.ForSystemModule<AgentCatalogOperationsRpcController>(), space,
            new CatalogStartOptions.StartItem(
                entity,
                parameterList,
                Microsoft.FSharp.Core.FSharpOption<CatalogQuery>.None,
                Microsoft.FSharp.Core.FSharpOption<string>.None,
                inputDatasetTicket,
                CausalityId.None,
                UploadContextId.NotSet
                )
            );

        // broadcastCount holds how many statuses have been forwarded, measured against
        // TotalStatusesCount, which can exceed the number of entries GetRecentStatuses returns.
        var broadcastCount = 0;
        do {
            // The computation is re-read from the shared collection on each pass to get its latest
            // state; if it has disappeared, the retrieval ends with OperationCanceledException.
            if (!computationsCollection.TryGet(computation.ComputationId, out computation)) {
                throw new OperationCanceledException();
            }

            if (broadcastCount < computation.TotalStatusesCount) {
                var statuses = computation.GetRecentStatuses();
                // The skip keeps only the unseen tail of the recent statuses. Example: total 12,
                // forwarded 9, five recent entries: skip max(0, 5 - 3) = 2, forwarding the last 3.
                // If more statuses arrived than are held, the skip clamps to 0 and all recent
                // entries go out; blank texts are dropped but still count as forwarded.
                foreach (var status in statuses.Skip(Math.Max(0, statuses.Length - (computation.TotalStatusesCount - broadcastCount))).Where(s => !string.IsNullOrWhiteSpace(s.StatusText))) {
                    statusBroadcast?.Invoke(status.StatusText);
                }
                broadcastCount = computation.TotalStatusesCount;
            }

            // The one-second delay observes the RPC cancellation token, so a cancelled call ends
            // the wait with a cancellation exception; since the state is tested after the delay,
            // even a finished computation costs at least one second.
            await Task.Delay(1000, token);
        } while (!IsFinalState(computation.ComputationState));

        // Warnings with null or blank messages are dropped; the null-forgiving operator only
        // serves the compiler.
        string[] warningMessages = computation.GetRecentWarnings()
            .Select(w => w.Warning?.Message)
            .Where(msg => !string.IsNullOrWhiteSpace(msg))!
            .ToArray();

        // Canceled, Failure and TimedOut become exceptions, with Failure carrying its first error
        // message or a generic text. Success is split by payload: a dataset reference returns its
        // result id, a scalar returns its value, and an empty payload returns a transparent
        // result. Any other state or payload, TaskFinished included, reaches the last arm and
        // throws with the state's type name.
        return computation.ComputationState switch {
            Canceled => throw new OperationCanceledException(),
            Failure f => throw new Exception(f.Errors.FirstOrDefault()?.Message ?? "Computation failed"),
            TimedOut => throw new Exception("Computation timed out"),
            Success { Payload: ComputationResultSuccessPayload.DatasetRef dr } => new RetrieveItemDatasetResultDto {
                ResultId = dr.resultId,
                Warnings = warningMessages,
                Entity = new CatalogEntityDto {
                    CanBeComputed = CatalogItemHelper.CanBeComputed(entity),
                },
                Space = new CatalogServerSpaceDto {
                    Name = space.Name,
                    PublicFolder = space.SpaceSettings.PublicFolder,
                },
            },
            Success { Payload: ComputationResultSuccessPayload.Scalar s } => new RetrieveItemScalarResultDto {
                Value = s.value,
                Warnings = warningMessages,
                Entity = new CatalogEntityDto {
                    CanBeComputed = CatalogItemHelper.CanBeComputed(entity),
                },
                Space = new CatalogServerSpaceDto {
                    Name = space.Name,
                    PublicFolder = space.SpaceSettings.PublicFolder,
                },
            },
            Success { Payload.IsNothing: true } => new RetrieveItemTransparentResultDto {
                Warnings = warningMessages,
                Entity = new CatalogEntityDto {
                    CanBeComputed = CatalogItemHelper.CanBeComputed(entity),
                },
                Space = new CatalogServerSpaceDto {
                    Name = space.Name,
                    PublicFolder = space.SpaceSettings.PublicFolder,
                },
            },
            _ => throw new Exception("Unexpected computation state " + computation.ComputationState?.GetType().Name),
        };
    }

    private async Task<RetrieveItemResultDto> HandleStaticEntityAsync(IServerSpace serverSpace, CatalogEntity entity) {
        // The result value is chosen by result kind, and an unexpected kind throws before any
        // agent is resolved.
        string resultValue = entity.ResultDetail switch {
            CatalogStaticDatasetResult staticResult => staticResult.ServerFilePath,
            CatalogStaticServerFileResult staticResult => staticResult.ServerFilePath,
            CatalogStaticUriResult staticResult => staticResult.URL,
            _ => throw new Exception($"Entity {entity.DisplayName} had unexpected result type {entity.ResultDetail?.GetType().Name}")
        };

        // The agent is resolved for every static entity, but only dataset and server-file paths
        // are mapped through its file system relative to the space's public folder; a URI is
        // returned as stored. Mapping uses CancellationToken.None, so RPC cancellation does not
        // interrupt it.
        var agent = computingAgentResolvingService.ResolveAgent(serverSpace);
        if (entity.ResultDetail is CatalogStaticDatasetResult or CatalogStaticServerFileResult) {
            resultValue = await agent.FileSystem.MapPathAsync(serverSpace.SpaceSettings.PublicFolder, resultValue, CancellationToken.None);
        }

        // Static results are always scalar results with an empty warnings array.
        return new RetrieveItemScalarResultDto {
            Value = resultValue,
            Warnings = [],
            Entity = new CatalogEntityDto {
                CanBeComputed = CatalogItemHelper.CanBeComputed(entity),
            },
            Space = new CatalogServerSpaceDto {
                Name = serverSpace.Name,
                PublicFolder = serverSpace.SpaceSettings.PublicFolder,
            },
        };
    }

    /// <summary>
    /// Null path, name, description and icon become empty strings, and the Description field is
    /// filled from LongDescription, not ShortDescription.
    /// </summary>
    private static CatalogResolveAssetRpcResponseDto BuildResolvedAssetResponse(CatalogEntity entity, AssetResolvedBy resolvedBy) {
        return new CatalogResolveAssetRpcResponseDto {
            IsFound = true,
            ResolvedId = entity.Id,
            ResolvedPath = entity.FullPath ?? string.Empty,
            Name = entity.DisplayName ?? string.Empty,
            Description = entity.LongDescription ?? string.Empty,
            IconName = entity.Icon ?? string.Empty,
            ResolvedBy = ToRpcResolvedBy(resolvedBy),
            CanBeComputed = CatalogItemHelper.CanBeComputed(entity),
            AcceptsInputDataset = CatalogItemHelper.AcceptsInputDataset(entity),
        };
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3060:is/as should not be used with C# pattern matching", Justification = "")]
    private static CatalogResolveAssetResolvedByRpcDto ToRpcResolvedBy(AssetResolvedBy resolvedBy) {
        // Only the Id and Path cases map; any other AssetResolvedBy case throws
        // ArgumentOutOfRangeException.
        if (resolvedBy.IsId) return CatalogResolveAssetResolvedByRpcDto.Id;
        if (resolvedBy.IsPath) return CatalogResolveAssetResolvedByRpcDto.Path;
        throw new ArgumentOutOfRangeException(nameof(resolvedBy));
    }

    private static AssetResolveStrategy MapAssetResolveStrategy(CatalogResolveAssetStrategyRpcDto strategy) {
        return strategy switch {
            CatalogResolveAssetStrategyRpcDto.PreferIdThenPath => AssetResolveStrategy.PreferIdThenPath,
            CatalogResolveAssetStrategyRpcDto.PreferPathThenId => AssetResolveStrategy.PreferPathThenId,
            CatalogResolveAssetStrategyRpcDto.IdOnly => AssetResolveStrategy.IdOnly,
            CatalogResolveAssetStrategyRpcDto.PathOnly => AssetResolveStrategy.PathOnly,
            _ => throw new ArgumentOutOfRangeException(nameof(strategy), strategy, "Unknown asset resolve strategy")
        };
    }

    /// <summary>
    /// A missing AssetId means no attempt and a null result. Otherwise the lookup runs with
    /// failIfNotFound false, so an unknown id also gives null, though an unknown space or a
    /// disabled catalog still throws.
    /// </summary>
    private async Task<CatalogResolveAssetRpcResponseDto?> TryResolveById(CatalogResolveAssetRpcRequestDto request, CancellationToken token) {
        if (!request.AssetId.HasValue) {
            return null;
        }

        var resolved = await GetEntityAndSpace(
            request.SpaceName,
            new MaterializedAssetDesignatorDto { Id = request.AssetId.Value },
            CatalogRetrievalOptions.None,
            false,
            false,
            token);

        return resolved.Item1 == null ? null : BuildResolvedAssetResponse(resolved.Item1, AssetResolvedBy.Id);
    }

    private async Task<CatalogResolveAssetRpcResponseDto?> TryResolveByPath(CatalogResolveAssetRpcRequestDto request, CancellationToken token) {
        // Whitespace-only paths count as absent here, and the path is not treated as a directory
        // target, so no trailing separator is added before lookup.
        if (string.IsNullOrWhiteSpace(request.AssetPath)) {
            return null;
        }

        var resolved = await GetEntityAndSpace(
            request.SpaceName,
            new MaterializedAssetDesignatorDto { Path = request.AssetPath },
            CatalogRetrievalOptions.None,
            false,
            false,
            token);

        return resolved.Item1 == null ? null : BuildResolvedAssetResponse(resolved.Item1, AssetResolvedBy.Path);
    }

    private static bool IsFinalState(ComputationState state) {
        // A running state is never final; otherwise only the five listed states end polling, and
        // any other state keeps the loop going.
        if (state.IsRunning) {
            return false;
        }
        return state is Canceled or Failure or Success or TaskFinished or TimedOut;
    }
}
