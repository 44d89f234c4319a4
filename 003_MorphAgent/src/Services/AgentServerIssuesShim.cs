/*
 * Sends issue-board operations for a space to the dispatcher's catalog-operations RPC controller.
 * Each supported method first requires a space name, then resolves the action's text, date and
 * assignee definitions into an RPC request DTO, and sends it through a controller taken from the
 * injected proxy pool. The two list operations map the returned DTOs into a dataset with a fixed
 * set of named columns, while raise and archive return nothing or an empty transparent result. The
 * pool is the only shared state, and calls can come in any order.
 */
using Microsoft.FSharp.Core;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Agent.ServicesProxy;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

namespace Morph.Agent.Services;

internal class AgentServerIssuesShim : IIssuesServiceShim
{
    /// <summary>
    /// Proxy pool used by every operation to get the catalog-operations controller for each call;
    /// it is never replaced after construction.
    /// </summary>
    private readonly IDispatcherRPCServicesProxyPool _agentDispatcherRpcClientsPool;

    public AgentServerIssuesShim(IDispatcherRPCServicesProxyPool agentDispatcherRpcClientsPool)
    {
        _agentDispatcherRpcClientsPool = agentDispatcherRpcClientsPool;
    }

    public async Task RaiseIssueAsync(
        FSharpOption<string> spaceName,
        FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
        RaiseIssueAction action,
        ParameterCollection parameters,
        CancellationToken token)
    {
        // A missing space name throws a plain Exception before any value is resolved or any RPC is
        // made; the other operations apply the same check.
        if (!OptionExt.IsSome(spaceName))
        {
            throw new Exception("Space name is required");
        }

        var spaceNameString = spaceName.Value;

        // Subject, board, issue type and state are resolved from the action itself, so the
        // resolved text comes straight from the action definition.
        var title = action.Subject.GetTextValue(action);
        var description = action.GetIssueDescription(parameters, token);
        var boardCodeOrName = action.Board.GetTextValue(action);
        var issueTypeString = action.IssueType.GetTextValue(action);
        var issueStateString = action.IssueState.GetTextValue(action);

        var attachments = new List<IssueAttachmentRpcDto>();
        // A null Attachments collection is treated as empty, so the loop runs zero times and the
        // request carries an empty attachment list rather than null.
        foreach (var attachment in action.Attachments ?? new IssueAttachmentDefinitionCollection())
        {
            // Attachments are built one at a time with each awaited in turn, so the list keeps the
            // order of the definitions.
            attachments.Add(await IssuesAgentDtoBuilder.AttachmentRpcDtoFromDefinition(attachment, action));
        }

        // Assignee fields are left unset here and filled in by the switch below. AutoArchiveDate
        // is always null and CustomProperties always empty. DueDateLocal is set only when
        // UseDueDate is true and DueDate is not null; otherwise it is null. The initiator
        // descriptor is serialized when present and sent as null when absent.
        var rpcRequest = new CreateIssueRpcRequestDto
        {
            SpaceName = spaceNameString,
            Title = title,
            Description = description,
            BoardCodeOrName = boardCodeOrName,
            IssueTypeId = issueTypeString,
            IssueStateId = issueStateString,
            DueDateLocal = action.UseDueDate ? action.DueDate?.GetDateValue(parameters, action.FirstInput) : null,
            AutoArchiveDate = null,
            Attachments = attachments,
            IdempotencyKey = action.GetEffectiveIdempotencyKey(),
            CustomProperties = [],
            InitiatorContextDescriptor =
                OptionExt.OptionMapWithDefault(initiatorContextDescriptor, x => x.Serialize(), null)
        };

        // The assignee is materialized against the parameters and the action's first input, so it
        // can depend on run-time values.
        var assigneeDefinition = action.Assignee.Materialize(parameters, action.FirstInput);

        // Each materialized kind sets AssigneeType plus at most one identifying field. A username
        // sets AssigneeName, an explicit user sets AssigneeId, and Nobody sets only the type.
        switch (assigneeDefinition)
        {
            case ServerUserDefinition.MaterializedServerUser.AsUsername asUsername:
                rpcRequest.AssigneeType = AssigneeTypeDto.Username;
                rpcRequest.AssigneeName = asUsername.UserName;
                break;
            case ServerUserDefinition.MaterializedServerUser.Explicit explicitUser:
                rpcRequest.AssigneeType = AssigneeTypeDto.UserId;
                rpcRequest.AssigneeId = explicitUser.UserId;
                break;
            case ServerUserDefinition.MaterializedServerUser.Nobody _: 
                rpcRequest.AssigneeType = AssigneeTypeDto.Nobody;
                break;
            default:
                // Any other materialized kind throws before the RPC call, so no issue is created.
                throw new ArgumentOutOfRangeException("assignee");
        }

        // The whole request is sent in one call; the method finishes when the dispatcher call
        // completes and gives back nothing.
        await _agentDispatcherRpcClientsPool
            .Get<IAgentCatalogOperationsRPCController>()
            .CreateIssue(rpcRequest)
            .ConfigureAwait(false);
    }

    public async Task<RetrievalResult> ListBoardsAsync(
        FSharpOption<string> spaceName,
        FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
        IssueCommandListBoards action,
        ParameterCollection parameters,
        CancellationToken token)
    {
        if (!OptionExt.IsSome(spaceName))
        {
            throw new Exception("Space name is required");
        }

        var spaceNameString = spaceName.Value;

        var boards = await _agentDispatcherRpcClientsPool
            .Get<IAgentCatalogOperationsRPCController>()
            .ListBoards(new BoardsListRpcRequestDto
            {
                SpaceName = spaceNameString,
                InitiatorContextDescriptor =
                    OptionExt.OptionMapWithDefault(initiatorContextDescriptor, x => x.Serialize(), null)
            })
            .ConfigureAwait(false);

        // Each board becomes a row with three columns in this order: ID from BoardCode, Name from
        // DisplayName and Active issues from ActiveIssuesCount. None of them has a column format.
        return RetrievalResult.NewDataset(new MorphServerDatasetMapper<BoardsItemDto>([
            ("ID", new Func<BoardsItemDto, object>(item => item.BoardCode), null),
            ("Name", new Func<BoardsItemDto, object>(item => item.DisplayName), null),
            ("Active issues", new Func<BoardsItemDto, object>(item => item.ActiveIssuesCount), null),
        ]).Map(boards), []);
    }

    public async Task<RetrievalResult> ListIssuesAsync(
        FSharpOption<string> spaceName,
        FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
        IssueCommandListIssues action,
        ParameterCollection parameters,
        CancellationToken token)
    {
        if (!OptionExt.IsSome(spaceName))
        {
            throw new Exception("Space name is required");
        }

        var spaceNameString = spaceName.Value;

        var issues = await _agentDispatcherRpcClientsPool
            .Get<IAgentCatalogOperationsRPCController>()
            .ListIssues(new IssuesListRpcRequestDto
            {
                SpaceName = spaceNameString,
                BoardCodeOrName = action.Board.GetTextValue(action.Action),
                IncludeActive = action.IncludeActive,
                IncludeArchived = action.IncludeArchived,
                IncludeSnoozed = action.IncludeSnoozed,
                InitiatorContextDescriptor =
                    OptionExt.OptionMapWithDefault(initiatorContextDescriptor, x => x.Serialize(), null)
            })
            .ConfigureAwait(false);

        // State and Status both read IssueStateLabel, so the two columns always hold the same
        // value. Deadline and Last updated are the only columns with a date format.
        return RetrievalResult.NewDataset(new MorphServerDatasetMapper<IssueItemDto>([
            ("ID", new Func<IssueItemDto, object>(item => item.Slug), null),
            ("Type", new Func<IssueItemDto, object>(item => item.IssueTypeLabel), null),
            ("State", new Func<IssueItemDto, object>(item => item.IssueStateLabel), null),
            ("Status", new Func<IssueItemDto, object>(item => item.IssueStateLabel), null),
            ("Title", new Func<IssueItemDto, object>(item => item.Title), null),
            ("Description", new Func<IssueItemDto, object>(item => item.Description), null),
            ("Assigned to", new Func<IssueItemDto, object>(item => item.AssigneeName), null),
            ("Deadline", new Func<IssueItemDto, object>(item => item.DueDateLocal), ColumnFormat.DateDDMMMYYYYHHMMSS),
            ("Last updated", new Func<IssueItemDto, object>(item => item.UpdatedUtc), ColumnFormat.DateDDMMMYYYYHHMMSS),
        ]).Map(issues), []);
    }

    public Task<RetrievalResult> UpdateIssueAsync(
        FSharpOption<string> spaceName,
        FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
        IssueCommandUpdateIssue action,
        ParameterCollection parameters,
        CancellationToken token)
    {
        throw new NotImplementedException("Update issue is not implemented");
    }
    
    public async Task<RetrievalResult> ArchiveIssueAsync(
        FSharpOption<string> spaceName,
        FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
        IssueCommandArchiveIssue action,
        ParameterCollection parameters,
        CancellationToken cancellationToken)
    {
        if (!OptionExt.IsSome(spaceName))
        {
            throw new Exception("Space name is required");
        }

        var spaceNameString = spaceName.Value;

        // Board and issue id are resolved from the parameters and the action's first input, not
        // from the action alone as in RaiseIssueAsync.
        var boardCodeOrName = action.Board.GetTextValue(
            parameters,
            action.FirstInput);
        var issueId = action.IssueId.GetTextValue(parameters, action.FirstInput, false);

        await _agentDispatcherRpcClientsPool
            .Get<IAgentCatalogOperationsRPCController>()
            .ArchiveIssue(
                new ArchiveIssueRpcRequestDto
                {
                    SpaceName = spaceNameString,
                    BoardCodeOrName = boardCodeOrName,
                    IssueId = issueId,
                    InitiatorContextDescriptor = OptionExt.OptionMapWithDefault(
                        initiatorContextDescriptor,
                        x => x.Serialize(),
                        null)
                })
            .ConfigureAwait(false);

        // Archiving yields no data, so an empty transparent result is returned once the RPC
        // completes.
        return RetrievalResult.NewTransparent([]);
    }
}
