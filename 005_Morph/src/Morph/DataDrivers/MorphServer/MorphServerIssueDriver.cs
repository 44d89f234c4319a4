/*
 * Carries out issue-board commands against a server space: raising an issue, listing boards with
 * their active issue counts, listing one board's issues as a dataset, and archiving an issue. Each
 * implemented operation first validates the action and resolves its text values, then awaits the
 * injected connection factory for the client, session and space name used by every request in that
 * call. Operations that name a board resolve its code to the server's board record with
 * BoardsGetItem before touching issues. Server responses arrive as results with IsError, and an
 * error or a missing record is turned into an exception, so callers get either a finished result
 * or a throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// Keeps only the connection factory, so no state carries over from one call to the next.
    /// </summary>
    public class MorphServerIssueDriver : IIssuesServiceShim
    {
        /// <summary>
        /// Awaited at the start of each operation's server work, with the caller's token, to obtain
        /// the client, session and space name for all requests in that call.
        /// </summary>
        private readonly ServerSpaceConnectionFactory connectionFactory;

        /// <summary>
        /// A null factory is rejected here so the operations can call it without further checks.
        /// </summary>
        public MorphServerIssueDriver(ServerSpaceConnectionFactory connectionFactory)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException(nameof(connectionFactory));
            }
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Returns the slug of the created issue. All inputs, the board lookup and every attachment
        /// are resolved before CreateIssue is sent, so any failure among them leaves nothing
        /// created on the server.
        /// </summary>
        public async Task<string> RaiseIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, RaiseIssueAction action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            // Subject is checked on its own because its value is read by calling a method on it;
            // nameof yields just "Subject" as the parameter name.
            if (action.Subject == null)
            {
                throw new ArgumentNullException(nameof(action.Subject));
            }
            cancellationToken.ThrowIfCancellationRequested();
            // Subject, board, type and state are read as text from the action alone, while the
            // description is built from the parameters and is not checked, so it may be null in
            // the request.
            var subject = action.Subject.GetTextValue(action);
            var description = action.GetIssueDescription(parameters, cancellationToken);
            var board = action.Board.GetTextValue(action);
            var issueType = action.IssueType.GetTextValue(action);
            var issueState = action.IssueState.GetTextValue(action);
            // These checks run before any connection is opened, so a missing setting fails without
            // a server round trip.
            if (subject == null)
            {
                throw new Exception("Issue title is not specified");
            }
            if (issueType == null)
            {
                throw new Exception("Issue type is not specified");
            }
            if (issueState == null)
            {
                throw new Exception("Issue state is not specified");
            }
            if (board == null)
            {
                throw new Exception("Issue board is not specified");
            }
            var connection = await connectionFactory(cancellationToken);
            // The board text is a board code; the server's record supplies the Id the create
            // request needs, and a null record means no board has that code.
            var boardResult = await connection.ApiClient
                .BoardsGetItem(connection.ApiSession, connection.SpaceName, board, cancellationToken);
            if (boardResult.IsError)
            {
                throw new Exception($"Failed to get board info: {boardResult.ErrorValue}");
            }
            if (boardResult.ResultValue == null)
            {
                throw new Exception("Failed to find board " + board);
            }
            // Holds the assignee, resolved from the parameters and the action's first input; it is
            // sent as Assignee below.
            var issue = action.Assignee.Materialize(parameters, action.FirstInput);
            // The due date is sent only when UseDueDate is set and is otherwise null;
            // AutoArchiveDate is always null here.
            var createIssueRequest = new CreateIssueRequest
            {
                Title = subject,
                Description = description,
                BoardId = boardResult.ResultValue.Id,
                IssueType = new IssueType
                {
                    Id = issueType
                },
                State = new IssueState
                {
                    Id = issueState
                },
                DueDateLocal = action.UseDueDate ? action.DueDate.GetDateValue(parameters, action.FirstInput) : null,
                Attachments = action.Attachments.Select(a => {
                    // Each configured attachment becomes one request subtype; ToList runs this
                    // switch at once, so an unknown type or a root-directory asset throws while
                    // the request is still being built.
                    switch (a.Type)
                    {
                        case IssueAttachmentType.File:
                            // The cast to the base type gives the lambda a common return type that
                            // the other branches' subtypes convert to; without it the compiler
                            // finds no best common type among the branches.
                            return new SetIssueAttachmentRequest.SetFileReference
                            {
                                Path = a.ServerFilePath.GetTextValue(action)
                            } as SetIssueAttachmentRequest;
                        case IssueAttachmentType.Folder:
                            return new SetIssueAttachmentRequest.SetFolderReference
                            {
                                Path = a.ServerFolderPath.GetTextValue(action)
                            };
                        case IssueAttachmentType.WebLink:
                            return new SetIssueAttachmentRequest.SetWebLinkReference
                            {
                                Url = a.Url.GetTextValue(action)
                            };
                        case IssueAttachmentType.CatalogAsset:
                            // Catalog assets and server tasks are resolved against
                            // action.Module.Parameters rather than the parameters argument.
                            var assetDesignator = a.Asset.Materialize(action.Module.Parameters, action.FirstInput);
                            if (assetDesignator.IsCatalogRootDirectory)
                            {
                                throw new Exception("Cannot link catalog root directory");
                            }
                            // Only one of Id or Path is filled: the designator is either the Id or
                            // the Path variant, and the failing as-cast leaves the other null. A
                            // parameter value is null when its entry has no Value.
                            return new SetIssueAttachmentRequest.SetCatalogAssetReference
                            {
                                Id = (assetDesignator as MaterializedAssetDesignator.Id)?.itemId,
                                Path = (assetDesignator as MaterializedAssetDesignator.Path)?.itemPath,
                                ParameterValues = a.AssetParameters
                                    .Select(f => new IssueAttachmentParameterValue
                                    {
                                        Name = f.ParameterName,
                                        Value = f.Value?.GetTextValue(action)
                                    })
                                    .ToList()
                            };
                        case IssueAttachmentType.ServerTask:
                            // The task is sent by the id GetTaskId computes, and each task
                            // parameter by its name with its text value, or null when it has none.
                            return new SetIssueAttachmentRequest.SetServerTaskReference
                            {
                                Id = a.ServerTask.GetTaskId(action.Module.Parameters, action.FirstInput),
                                ParameterValues = a.ServerTaskParameters
                                    .Select(a => new IssueAttachmentParameterValue
                                    {
                                        Name = a.Name,
                                        Value = a.Value?.GetTextValue(action)
                                    })
                                    .ToList()
                            };
                        default:
                            throw new Exception("Unknows attachment type");
                    }
                }).ToList(),
                IdempotencyKey = action.GetEffectiveIdempotencyKey(),
                Assignee = issue,
                AutoArchiveDate = null
            };
            // An error result is turned into an exception carrying its Message; on success the new
            // issue's slug is returned.
            var createIssueResult = await connection.ApiClient
                .CreateIssue(connection.ApiSession, connection.SpaceName, createIssueRequest, cancellationToken);
            if (createIssueResult.IsError)
            {
                throw new Exception("Failed to create issue: " + createIssueResult.ErrorValue.Message);
            }

            return createIssueResult.ResultValue.Slug;
        }

        /// <summary>
        /// Builds a three-column dataset of every board with its active issue count; after the
        /// paged listing it makes two requests per board, so its cost grows with the number of
        /// boards.
        /// </summary>
        public async Task<RetrievalResult> ListBoardsAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, IssueCommandListBoards action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            cancellationToken.ThrowIfCancellationRequested();
            
            var connection = await connectionFactory(cancellationToken);
            
            // Boards are fetched in pages of up to 2048, with index as the running offset. For
            // example, 3000 boards take two requests: 2048 at offset 0, then 952 at offset 2048,
            // after which Item2 is false and the loop ends.
            const int batchSize = 2048;
            var boards = new List<BoardListItem>();
            var index = 0;
            while (true)
            {
                var batch = await connection.ApiClient.BoardsList(connection.ApiSession, connection.SpaceName, index, batchSize, cancellationToken);
                if (batch.IsError)
                {
                    // The error value is itself an exception and is rethrown as it is, unlike the
                    // wrapped messages used elsewhere.
                    throw batch.ErrorValue;
                }
                boards.AddRange(batch.ResultValue.Item1);
                index += batch.ResultValue.Item1.Count;
                // Stopping on an empty page as well as on a false Item2 keeps the loop from
                // repeating forever if more items are reported but none arrive.
                if (!batch.ResultValue.Item2 || batch.ResultValue.Item1.Count == 0)
                {
                    break;
                }
            }
            // Each board's Id is fetched again by code, and only active issues are counted (active
            // true, archived false, snoozed false). An error result from either request fails the
            // listing.
            foreach (var a in boards)
            {
                var board = await connection.ApiClient.BoardsGetItem(connection.ApiSession, connection.SpaceName, a.BoardCode, cancellationToken);
                if (board.IsError)
                {
                    throw new Exception($"Failed to get board info: {board.ErrorValue}");
                }
                var issues = await connection.ApiClient.ListAllIssues(connection.ApiSession, connection.SpaceName, board.ResultValue.Id, true, false, false, cancellationToken);
                if (issues.IsError)
                {
                    throw new Exception("Failed to get issues: " + issues.ErrorValue.Message);
                }
                // The count is written back onto the listed item, which is what the Active issues
                // column reads.
                a.ActiveIssuesCount = issues.ResultValue.Count;
            }
            // Each column name is paired with a selector, in display order, and Map applies them
            // to every board.
            return RetrievalResult.NewDataset(new MorphServerDatasetMapper<BoardListItem>
            (
                ("Code", b => b.BoardCode),
                ("Display name", b => b.DisplayName),
                ("Active issues", b => b.ActiveIssuesCount)
            ).Map(boards), new string[] { });
        }

        /// <summary>
        /// Lists one board's issues, filtered by the three include flags, and returns them as a
        /// nine-column dataset.
        /// </summary>
        public async Task<RetrievalResult> ListIssuesAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, IssueCommandListIssues action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            cancellationToken.ThrowIfCancellationRequested();
            var includeActive = action.IncludeActive;
            var includeSnoozed = action.IncludeSnoozed;
            var includeArchived = action.IncludeArchived;

            // Unlike RaiseIssueAsync, the board text here is resolved from the parameters and the
            // first input.
            var board = action.Board.GetTextValue(parameters, action.FirstInput);
            if (board == null)
            {
                throw new Exception("Board parameter is needed to list issues");
            }

            var connection = await connectionFactory(cancellationToken);
            var boardResult = await connection.ApiClient
                .BoardsGetItem(connection.ApiSession, connection.SpaceName, board, cancellationToken);
            if (boardResult.IsError)
            {
                throw new Exception($"Failed to get board info: {boardResult.ErrorValue}");
            }
            if (boardResult.ResultValue == null)
            {
                throw new Exception("Failed to find board " + board);
            }
            // The flags are passed positionally as active, archived, snoozed, the same order as
            // ListBoardsAsync's true, false, false call.
            var issues = await connection.ApiClient
                .ListAllIssues(connection.ApiSession, connection.SpaceName, boardResult.ResultValue.Id, includeActive, includeArchived, includeSnoozed, cancellationToken);
            if (issues.IsError)
            {
                throw new Exception("Failed to get issues: " + issues.ErrorValue.Message);
            }
            var columns = new Dictionary<string, ProtoColumn>
            {
                ["slug"] = new ProtoColumn("slug"),
                ["issue_type"] = new ProtoColumn("issue_type"),
                ["state"] = new ProtoColumn("state"),
                ["system_state"] = new ProtoColumn("system_state"),
                ["title"] = new ProtoColumn("title"),
                ["description"] = new ProtoColumn("description"),
                ["assigned_to_name"] = new ProtoColumn("assigned_to_name"),
                ["due_date_local"] = new ProtoColumn("due_date_local"),
                ["updated_utc"] = new ProtoColumn("updated_utc"),
            };
            foreach (var item in issues.ResultValue)
            {
                ((ColumnAssembler)columns["slug"]).Add(item.Slug);
                ((ColumnAssembler)columns["issue_type"]).Add(item.IssueType.Label);
                ((ColumnAssembler)columns["state"]).Add(item.State.Label);
                ((ColumnAssembler)columns["system_state"]).Add(item.SystemState.Name);
                ((ColumnAssembler)columns["title"]).Add(item.Title);
                ((ColumnAssembler)columns["description"]).Add(item.Description);
                ((ColumnAssembler)columns["assigned_to_name"]).Add(item.AssignedToName);
                // Dates become OLE Automation numbers cast to decimal: days since 30 December 1899
                // with the time of day as the fraction, so noon on 2 January 1900 gives 3.5. A
                // missing date adds an empty string, which keeps every column as long as the issue
                // list.
                if (item.DueDateLocal.HasValue)
                {
                    ((ColumnAssembler)columns["due_date_local"]).Add((decimal)item.DueDateLocal.Value.ToOADate());
                }
                else
                {
                    ((ColumnAssembler)columns["due_date_local"]).Add(string.Empty);
                }
                if (item.UpdatedUTC.HasValue)
                {
                    ((ColumnAssembler)columns["updated_utc"]).Add((decimal)item.UpdatedUTC.Value.ToOADate());
                }
                else
                {
                    ((ColumnAssembler)columns["updated_utc"]).Add(string.Empty);
                }
            }
            // This mapper produces the returned dataset. Its two date columns use the same
            // number-or-empty conversion and carry a format: date only for the due date, date with
            // time for the last column.
            var tag = new MorphServerDatasetMapper<Issue>
            (
                ("Code", a => a.Slug),
                ("Issue type", a => a.IssueType.Label),
                ("State", a => a.State.Label),
                ("System state", a => a.SystemState.Name),
                ("Title", a => a.Title),
                ("Description", a => a.Description),
                ("Assigned to", a => a.AssignedToName),
                ("Due date", a => a.DueDateLocal.HasValue ? (object)(decimal)a.DueDateLocal.Value.ToOADate() : string.Empty, ColumnFormat.Date_yyyyMmDd),
                ("Snoozed until", a => a.UpdatedUTC.HasValue ? (object)(decimal)a.UpdatedUTC.Value.ToOADate() : string.Empty, ColumnFormat.DateTime)
            );
            return RetrievalResult.NewDataset(tag.Map(issues.ResultValue), new string[] { });
        }

        public Task<RetrievalResult> UpdateIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, IssueCommandUpdateIssue action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            throw new NotImplementedException("Issue updates are not implemented on the server");
        }

        /// <summary>
        /// Archives one issue by setting its system state to archived, and returns a transparent
        /// result with no data.
        /// </summary>
        public async Task<RetrievalResult> ArchiveIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, IssueCommandArchiveIssue action, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            cancellationToken.ThrowIfCancellationRequested();
            
            var board = action.Board.GetTextValue(parameters, action.FirstInput);
            // The issue id is checked before the board, so when both are missing the error names
            // the issue id.
            var issueId = action.IssueId.GetTextValue(parameters, action.FirstInput, false);
            if (issueId == null)
            {
                throw new Exception("No issue ID specified");
            }
            if (board == null)
            {
                throw new Exception("Board parameter is needed to archive issues");
            }
            var connection = await connectionFactory(cancellationToken);
           
            // The board must resolve before the state change is sent, so an unknown board code
            // fails here even though the archive call itself takes only the issue id.
            var boardResult = await connection.ApiClient
                .BoardsGetItem(connection.ApiSession, connection.SpaceName, board, cancellationToken);
            if (boardResult.IsError)
            {
                throw new Exception($"Failed to get board info: {boardResult.ErrorValue}");
            }
            if (boardResult.ResultValue == null)
            {
                throw new Exception("Failed to find board " + board);
            }
            var archiveResult = await connection.ApiClient
                .SetIssueSystemState(connection.ApiSession, connection.SpaceName, issueId, new IssueSystemState.ArchivedState(), cancellationToken);
            if (archiveResult.IsError)
            {
                throw new Exception($"Failed to archive issue: {archiveResult.ErrorValue}");
            }
            // A result that is not an error but carries a null value is also treated as a failed
            // archive.
            if (archiveResult.ResultValue == null)
            {
                throw new Exception("Failed to archive issue " + issueId);
            }
            return RetrievalResult.NewTransparent(new string[] { });

        }
    }
}
