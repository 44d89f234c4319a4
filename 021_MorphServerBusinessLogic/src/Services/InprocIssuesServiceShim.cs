/*
 * Turns issue actions into direct calls on the space's board and issues services, covering raising
 * an issue, listing boards, listing a board's issues and archiving an issue. Every implemented
 * operation follows the same path. It resolves the space through GetSpace, turns the optional
 * initiator descriptor into a context, reads text values from the action and validates them. It
 * then looks the board up by code or name before calling the issues service. Listing operations
 * return a dataset built by MorphServerDatasetMapper, and archiving returns an empty transparent
 * result. The class holds only the injected services in readonly fields, so calls share no mutable
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using static Morph.CSContracts.Actions.ServerUserDefinition;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Interfaces;
using Morph.DataDrivers.MorphServer;
using IssueAttachmentParameterValue = Morph.Server.BusinessLogic.Boards.Issues.IssueAttachmentParameterValue;
using IssuesSection = Morph.Server.BusinessLogic.Boards.Issues.IssuesSection;
using IssueSystemState = Morph.Server.BusinessLogic.Boards.Issues.IssueSystemState;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Server-side <see cref="IIssuesServiceShim"/> that invokes the issues services directly
    /// instead of round-tripping through the agent gRPC channel.
    /// </summary>
    public class InprocIssuesServiceShim : IIssuesServiceShim
    {
        /// <summary>
        /// Collaborators supplied through the constructor; they are assigned once and never
        /// replaced, so the shim keeps no per-call state of its own.
        /// </summary>
        private readonly ISpacesManager _spacesManager;
        private readonly ISpaceCatalogService _catalogService;
        private readonly ISpaceIssuesService _issuesService;
        private readonly IInitiatorContextResolver _initiatorContextResolver;
        private readonly ISpaceCatalogMetricService _metricService;
        private readonly IComputationsManagementService _computationsManagementService;
        private readonly IComputationsCollection _computationsCollection;
        private readonly ISpaceBoardsService _boardsService;
        private readonly IResultManagerService _resultManagerService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        /// <summary>
        /// Stores each dependency as given, with no null checks, so a missing service surfaces only
        /// when a method first uses it.
        /// </summary>
        public InprocIssuesServiceShim(ISpacesManager spacesManager, ISpaceCatalogService catalogService, IComputationsManagementService computationsManagementService, IComputationsCollection computationsCollection, ISpaceBoardsService boardsService, IResultManagerService resultManagerService, IComputingAgentResolvingService computingAgentResolvingService, ISpaceCatalogMetricService metricService, ISpaceIssuesService issuesService, IInitiatorContextResolver initiatorContextResolver)
        {
            _spacesManager = spacesManager;
            _catalogService = catalogService;
            _computationsManagementService = computationsManagementService;
            _computationsCollection = computationsCollection;
            _boardsService = boardsService;
            _resultManagerService = resultManagerService;
            _computingAgentResolvingService = computingAgentResolvingService;
            _metricService = metricService;
            _issuesService = issuesService;
            _initiatorContextResolver = initiatorContextResolver;
        }

        /// <summary>
        /// Resolves the named space and applies the preconditions shared by every issue operation.
        /// An empty option, an unknown space or a space without the data catalog feature each raise
        /// an exception before any board or issue is touched.
        /// </summary>
        private IServerSpace GetSpace(FSharpOption<string> spaceName)
        {
            var spc =
                _spacesManager.GetSpace(spaceName.ValueOrThrowException(
                    "Server-side execution requires a well-formed space name"));
            if (spc is null)
            {
                throw new Exception($"Space '{spaceName}' not found.");
            }

            // A space that exists but has the catalog switched off is rejected here as well, so
            // issue operations fail in such spaces.
            if (!spc.SpaceFeatures.DataCatalog.IsEnabled)
            {
                throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
            }
            return spc;
        }
        
        /// <summary>
        /// Builds a CreateIssueRequest from the action's configured values and sends it to the
        /// issues service. Values are read and validated, the board is resolved to its Id,
        /// attachments and the assignee are materialised, and then the issue is created.
        /// </summary>
        public async Task RaiseIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, RaiseIssueAction action, ParameterCollection parameters, CancellationToken token)
        {
            var space = GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            // OptionMap runs the resolver only when a descriptor is present; an absent descriptor
            // falls through to the exception, so an issue can never be created without an
            // initiator context.
            var initiatorContext = initiatorContextDescriptor.OptionMap(_initiatorContextResolver.Resolve)
                .ValueOrRaiseExceptionAction(() => new Exception("InitiatorContextDescriptor is required for issue creation"));
            var title = action.Subject.GetTextValue(action);
            var description = action.GetIssueDescription(parameters, token);
            var boardCodeOrName = action.Board.GetTextValue(action);
            var issueTypeString = action.IssueType.GetTextValue(action);
            var issueStateString = action.IssueState.GetTextValue(action);

            // The checks run in this order, so when several values are missing the title error is
            // reported first, then type, state and board.
            if (title == null)
            {
                throw new Exception("Issue must have a name specified.");
            }

            if (issueTypeString == null)
            {
                throw new Exception("Issue must have an issue type specified.");
            }

            if (issueStateString == null)
            {
                throw new Exception("Issue must have an issue state specified.");
            }

            if (boardCodeOrName == null)
            {
                throw new Exception("Issue must have a board name specified.");
            }


            // The code-or-name text is used only for lookup; the request later carries the board's
            // Id, not the text the user supplied.
            var boardsGetItem = await _boardsService.GetBoardByCodeOrName(space, boardCodeOrName, initiatorContext, token);
            if (boardsGetItem == null)
            {
                throw new Exception("No board with such Code or Name: " + boardCodeOrName);
            }

            // Attachments are built one at a time in definition order, and a null collection is
            // treated as empty, so an issue with no attachments still gets an empty list.
            var attachments = new List<SetIssueAttachmentRequest>();
            foreach (var definition in action.Attachments ?? new IssueAttachmentDefinitionCollection())
            {
                // Each arm produces a Task so the switch arms share one type; every arm completes
                // synchronously. An unrecognised attachment type throws and aborts the whole
                // issue, not just that attachment.
                attachments.Add(await (definition.Type switch
                {
                    IssueAttachmentType.ServerFile => Task.FromResult<SetIssueAttachmentRequest>(
                        new SetIssueAttachmentRequest.SetFileReference
                        {
                            Path = definition.ServerFilePath.GetTextValue(action),
                        }),
                    IssueAttachmentType.ServerFolder => Task.FromResult<SetIssueAttachmentRequest>(
                        new SetIssueAttachmentRequest.SetFolderReference
                        {
                            Path = definition.ServerFolderPath.GetTextValue(action),
                        }),
                    IssueAttachmentType.WebLink => Task.FromResult<SetIssueAttachmentRequest>(
                        new SetIssueAttachmentRequest.SetWebLinkReference
                        {
                            Url = definition.Url.GetTextValue(action),
                            Text = null,
                        }),
                    IssueAttachmentType.CatalogAsset => MaterializeAssetAttachment(definition),
                    IssueAttachmentType.ServerTask => Task.FromResult<SetIssueAttachmentRequest>(
                        new SetIssueAttachmentRequest.SetServerTaskReference
                        {
                            Id = definition.ServerTask.Id,
                            ParameterValues = definition.ServerTaskParameters.Select(t =>
                                new IssueAttachmentParameterValue
                                {
                                    Name = t.Name,
                                    Value = new IssueAttachmentParameterValue.ParameterValue.RawTextValue
                                    {
                                        Value = t.Value.GetTextValue(action),
                                    }
                                }).ToList()
                        }),
                    _ => throw new ArgumentOutOfRangeException(),
                }));

                // Materialises the asset reference against the run parameters and the action's
                // first input. The catalog root directory is refused. Exactly one of Id or Path is
                // filled, depending on which designator kind came back, and the other is left
                // null.
                Task<SetIssueAttachmentRequest> MaterializeAssetAttachment(IssueAttachmentDefinition assetAttachment)
                {
                    var designator = assetAttachment.Asset.Materialize(parameters, action.FirstInput);
                    if (designator.IsCatalogRootDirectory)
                    {
                        throw new Exception("Attached Asset can't be a root directory.");
                    }
                    return Task.FromResult<SetIssueAttachmentRequest>(
                        new SetIssueAttachmentRequest.SetCatalogAssetReference
                        {
                            Id = designator is MaterializedAssetDesignator.Id id ? id.itemId : null,
                            Path = designator is MaterializedAssetDesignator.Path path ? path.itemPath : null,
                            ParameterValues = assetAttachment.AssetParameters.Select(p => new IssueAttachmentParameterValue
                            {
                                Name = p.ParameterName,
                                Value = new IssueAttachmentParameterValue.ParameterValue.RawTextValue
                                {
                                    Value = p.Value.GetTextValue(action),
                                }
                            }).ToList()
                        }
                    );
                }
            }
            
            // A null Assignee makes assigneeValue null, which matches no case, so the issue is
            // created unassigned exactly as with Nobody. An explicit user is parsed into a UserId,
            // and a username is passed on for later resolution.
            ResolvableUser? assignee = null;
            var assigneeValue = action.Assignee?.Materialize(parameters, action.FirstInput);
            switch (assigneeValue)
            {
                case MaterializedServerUser.Explicit explicitUser:
                    assignee = ResolvableUser.NewId(UserId.FromString(explicitUser.UserId));
                    break;
                case MaterializedServerUser.AsUsername asUsername:
                    assignee = ResolvableUser.NewUserName(asUsername.UserName);
                    break;
                case MaterializedServerUser.Nobody:
                    assignee = null;
                    break;
            }
            var createIssueRequest = new CreateIssueRequest
            {
                Title = title,
                Description = description,
                BoardId = boardsGetItem.Id, 
                IssueTypeCode = issueTypeString,
                StateId = issueStateString,
                DueDateLocal = action.UseDueDate ? action.DueDate.GetDateValue(parameters, action.FirstInput) : null,
                Attachments = attachments,
                IdempotencyKey = action.GetEffectiveIdempotencyKey(),
                Assignee = assignee,
                AutoArchiveDate = null,
                
                InitiatorContext = initiatorContext
            };
            // Whatever CreateIssue returns is discarded; callers learn only whether creation
            // completed or threw.
            await _issuesService.CreateIssue(space, createIssueRequest, token);
        }

        /// <summary>
        /// Collects every board in the space and returns them as a dataset with ID, Name and Active
        /// issues columns.
        /// </summary>
        public async Task<RetrievalResult> ListBoardsAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandListBoards action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            // Argument and cancellation checks come before the space lookup, so a cancelled call
            // does no work.
            if (action is null) throw new ArgumentNullException(nameof(action));
            cancellationToken.ThrowIfCancellationRequested();
            var space = GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            var initiatorContext = initiatorContextDescriptor.OptionMap(_initiatorContextResolver.Resolve)
                .ValueOrRaiseExceptionAction(() => new Exception("InitiatorContextDescriptor is required for issue creation"));

            // Boards are fetched in pages of up to 2048 from a running offset until a page comes
            // back empty. For example, 3000 boards take three calls returning 2048, 952 and 0,
            // leaving offset at 3000.
            var boards = new List<BoardEntity>();
            var offset = 0;
            ListBoardResult? loadedBoards = null;
            do
            {
                loadedBoards = await _boardsService.ListBoards(space, offset, 2048, initiatorContext, cancellationToken);
                boards.AddRange(loadedBoards.Boards);
                offset += loadedBoards.Boards.Count;
            } while (loadedBoards.Boards.Count > 0);

            var result = new[] { "ID", "Name", "Active issues" }
                .ToDictionary(t => t, t => new ProtoColumn(t));
            
            foreach (var board in boards)
            {
                var accumulatedIssuesCount =
                    await _issuesService.GetIssuesCountForBoard(space, initiatorContext, board.Id, board.Sections.OfType<IssuesSection>().FirstOrDefault()?.Id, GetIssueCountType.Active, cancellationToken);
                result["ID"].Add(board.Code);
                result["Name"].Add(board.DisplayName);
                result["Active issues"].Add(accumulatedIssuesCount);
            }

            // The returned dataset is mapped from the collected boards, and the Active issues
            // column takes each board's OpenIssueCount.
            var mapper = new MorphServerDatasetMapper<BoardEntity>([ 
                ("ID", (BoardEntity item) => item.Code, null),
                ("Name", (BoardEntity item) => item.DisplayName, null),
                ("Active issues", (BoardEntity item) => item.OpenIssueCount, null),
            ]);
            // The dataset is returned with an empty second list.
            return RetrievalResult.NewDataset(mapper.Map(boards), []);
        }

        /// <summary>
        /// Lists the issues of one board, filtered by the action's active, snoozed and archived
        /// flags, as a nine-column dataset.
        /// </summary>
        public async Task<RetrievalResult> ListIssuesAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandListIssues action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action is null) throw new ArgumentNullException(nameof(action));
            cancellationToken.ThrowIfCancellationRequested();
            var space = GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            var initiatorContext = initiatorContextDescriptor.OptionMap(_initiatorContextResolver.Resolve)
                .ValueOrRaiseExceptionAction(() => new Exception("InitiatorContextDescriptor is required for issue creation"));

            var includeActive = action.IncludeActive;
            var includeSnoozed = action.IncludeSnoozed;
            var includeArchived = action.IncludeArchived;
            // Unlike RaiseIssueAsync, the board text here is resolved against the run parameters
            // and first input rather than against the action.
            var boardCodeOrName = action.Board.GetTextValue(parameters, action.FirstInput);
            if (boardCodeOrName == null)
            {
                throw new Exception("Issue must have a board name specified.");
            }


            var board = await _boardsService.GetBoardByCodeOrName(space, boardCodeOrName, initiatorContext, cancellationToken);
            if (board == null)
            {
                throw new Exception("No board with such Code or Name: " + boardCodeOrName);
            }

            // No section filter is given, and a limit of int.MaxValue asks for all matching issues
            // in a single page; no further cursor is followed.
            var loadedIssues = await _issuesService.GetIssuesForBoard(
                initiatorContext, space, board.Id, sectionId: null, includeActive, includeArchived, includeSnoozed,
                new CursorPaginationParams { Limit = int.MaxValue }, cancellationToken);

            // Column order here is the order of columns in the resulting dataset.
            var mapper = new MorphServerDatasetMapper<IssueEntity>([
                ("ID", (IssueEntity item) => item.Slug, null),
                ("Type", (IssueEntity item) => item.IssueType.Label, null),
                ("State", (IssueEntity item) => item.State.Label, null),
                ("Status", (IssueEntity item) => item.SystemState.Name, null),
                ("Title", (IssueEntity item) => item.Title, null),
                ("Description", (IssueEntity item) => item.Description, null),
                ("Assigned to", (IssueEntity item) => item.AssignedTo.UserName, null),
                ("Deadline", (IssueEntity item) =>
                {
                    // Dates are emitted as OLE Automation day numbers, which the date and time column
                    // format renders. For example, noon on 1899-12-31 becomes 1.5. A missing date
                    // becomes an empty string rather than a number.
                    if (item.DueDateLocal.HasValue)
                    {
                        return (decimal?)item.DueDateLocal.Value.ToOADate();
                    }
                    return string.Empty;
                }, ColumnFormat.DateDDMMMYYYYHHMMSS),
                ("Last updated", (IssueEntity item) =>
                {
                    // Uses the same day-number encoding as Deadline, but the stored UTC timestamp
                    // is converted as is, with no shift to local time.
                    if (item.UpdatedUTC.HasValue)
                    {
                        return (decimal?)item.UpdatedUTC.Value.ToOADate();
                    }
                    return string.Empty;
                }, ColumnFormat.DateDDMMMYYYYHHMMSS),
            ]);
            // Only the Issues list of the loaded page is mapped; the pagination details are not
            // included in the result.
            return RetrievalResult.NewDataset(mapper.Map(loadedIssues.Issues), []);
        }

        public Task<RetrievalResult> UpdateIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, IssueCommandUpdateIssue action, ParameterCollection parameters, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves a single issue, identified by its slug, into the archived system state and returns
        /// an empty transparent result.
        /// </summary>
        public async Task<RetrievalResult> ArchiveIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandArchiveIssue action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action is null) throw new ArgumentNullException(nameof(action));
            // Here the space is resolved before the cancellation check, so a missing or
            // catalog-less space is reported even for an already cancelled call.
            var space = GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            cancellationToken.ThrowIfCancellationRequested();
            var initiatorContext = initiatorContextDescriptor.OptionMap(_initiatorContextResolver.Resolve)
                .ValueOrRaiseExceptionAction(() => new Exception("InitiatorContextDescriptor is required for issue creation"));

            var boardCodeOrName = action.Board.GetTextValue(parameters, action.FirstInput);
            var issueSlag = action.IssueId.GetTextValue(parameters, action.FirstInput, false);
            // The issue id is validated before the board, so when both are missing the id error is
            // the one reported.
            if (issueSlag == null)
            {
                throw new Exception("Issue Id is not specified.");
            }

            if (boardCodeOrName == null)
            {
                throw new Exception("Issue must have a board name specified.");
            }


            // The board must resolve or the call fails, although the issue itself is then fetched
            // by slug from the space as a whole.
            var board = await _boardsService.GetBoardByCodeOrName(space, boardCodeOrName, initiatorContext, cancellationToken);
            if (board == null)
            {
                throw new Exception("No board with such Code or Name: " + boardCodeOrName);
            }

            // The slug is only a lookup key; the state change below is addressed by the issue's
            // internal Id.
            var issueGetItem = await _issuesService.GetIssue(initiatorContext, space, issueSlag, cancellationToken);
            if (issueGetItem == null)
            {
                throw new Exception("Failed to find issue: " + issueSlag);
            }

            // The request names a single issue and sets its system state to archived, using the
            // same initiator context as the lookups.
            var setStateRequest = new SetIssueSystemStateRequest
            {
                IssueIds = [issueGetItem.Id],
                SystemState = new IssueSystemState.ArchivedState(),
                InitiatorContext = initiatorContext
            };
            await _issuesService.SetSystemState(space, setStateRequest, cancellationToken);
            // Archiving produces no data, so an empty transparent result is returned once the
            // state change completes.
            return RetrievalResult.NewTransparent([]);
        }
    }
}
