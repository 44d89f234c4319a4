using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services
{
    public class SpaceBoardsService(
        IEventBusPipe<SpaceBoardsService> eventBusPipe,
        IFilePathMapper filePathMapper,
        ISpaceCatalogMetricService metricService,
        ISpaceCatalogStateService stateService,
        IComputingAgentResolvingService agentResolvingService,
        ISpaceIssuesService issuesService,
        ICatalogEvaluatorService evaluatorService,
        ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator,
        IAuthorizationService authorizationService,
        IServerFileRetrieverService serverFileRetrieverService) : ISpaceBoardsService
    {
        /// <summary>
        /// One gate, with a single slot, serializes every board read and write through this service
        /// instance. Populating a board therefore blocks other board calls until it finishes.
        /// GetSourceDsetAnalysisView and GetSourceCatalogAnalysisView do not take this gate.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        
        // 16 MB cap for the AnalysisView header read. Empty / no-analysis-view files
        // fall back to empty string.
        private const int AnalysisViewHeaderCapBytes = 16 * 1024 * 1024;

        #region boards CRUD

        public async Task<BoardEntity?> GetBoard(IServerSpace space, Guid id, InitiatorContext initiatorContext, CancellationToken token)
        {
           
            await _semaphore.WaitAsync(token);
            try
            {

                //authorization
                await authorizationService.EnsurePermissionAsync(initiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    "You are not allowed to list boards in this space", token);
                
                var catalogRepository = spaceCatalogServicesOrchestrator.GetRepository(space);
               
                var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Get(id);
                if (board is not null)
                {
                    board = await PopulateBoard(initiatorContext, space, board, catalogRepository, token);
                    // BoardOpenedEvent is raised only when a board was found and populated; a
                    // missing board returns null without an event.
                    eventBusPipe.EnqueueEvent(new BoardOpenedEvent(initiatorContext, space.Name, board.DisplayName,board.Id));
                }

                return board;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        public async Task<BoardEntity?> GetBoard(IServerSpace space, string boardName, InitiatorContext initiatorContext, CancellationToken token)
        {

            await _semaphore.WaitAsync(token);
            try
            { //authorization
                await authorizationService.EnsurePermissionAsync(initiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    "You are not allowed to list boards in this space", token);
               
                var catalogRepository = spaceCatalogServicesOrchestrator.GetRepository(space);

                var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Get(boardName);
                if (board is not null)
                {
                    board = await PopulateBoard(initiatorContext, space, board, catalogRepository, token);
                    eventBusPipe.EnqueueEvent(new BoardOpenedEvent(initiatorContext, space.Name, board.DisplayName, board.Id));
                }

                return board;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<BoardEntity?> GetBoardByCodeOrName(IServerSpace space, string boardCodeOrName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                await authorizationService.EnsurePermissionAsync(initiatorContext,
                    new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    "You are not allowed to list boards in this space", token);
               
                var catalogRepository = spaceCatalogServicesOrchestrator.GetRepository(space);

                var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).GetByCodeOrName(boardCodeOrName, token);
                if (board is not null)
                {
                    board = await PopulateBoard(initiatorContext, space, board, catalogRepository, token);
                    eventBusPipe.EnqueueEvent(new BoardOpenedEvent(initiatorContext, space.Name, board.DisplayName, board.Id));
                }

                return board;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<ListBoardResult> ListBoards(IServerSpace space,int offset, int limit, InitiatorContext initiatorContext, CancellationToken token)
        {

            await _semaphore.WaitAsync(token);
            try
            {
                //authorization
                await authorizationService.EnsurePermissionAsync(initiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    "You are not allowed to list boards in this space", token);
                var boardsRepository = spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
                
                // One extra row is requested to detect a further page without a second query. For
                // example, offset 0 with limit 20 asks for 21 rows; if 21 come back, HasMore is
                // true and only 20 are returned.
                var boards = boardsRepository.List(offset, limit + 1);
                var hasMore = boards.Count > limit;
                var pageBoards = hasMore ? boards.Take(limit).ToList() : boards;
                // TotalCount comes from a separate count query, so it reflects all boards in the
                // space, not just this page.
                var totalCount = boardsRepository.GetTotalCount();

                return new ListBoardResult
                {
                    Boards = pageBoards,
                    TotalCount = totalCount,
                    HasMore = hasMore
                };
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetFreeBoardCode(IServerSpace space, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                await authorizationService.EnsurePermissionAsync(initiatorContext,
                    new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    "You are not allowed to list boards in this space", token);
                return spaceCatalogServicesOrchestrator.GetBoardsRepository(space).GetFreeBoardCode();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<BoardEntity?> CreateBoard(IServerSpace space, CreateBoardRequest createBoardRequest, CancellationToken token)
        {

            await _semaphore.WaitAsync(token);
            try
            {
                //authorization
                await authorizationService.EnsurePermissionAsync(createBoardRequest.InitiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsCreate,
                    "You are not allowed to create boards in this space", token);
                
                
                // Create has no stored board to take stubs from, so any unknown section is
                // rejected outright.
                if (createBoardRequest.Sections.OfType<UnknownBoardSectionStub>().Any())
                {
                    throw new DataValidationError("Sections", "'Unknown' section type not allowed while creating board");
                }



                var boardCode = createBoardRequest.BoardCode;
                var boardsRepository = spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
                var issuesRepository = spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
                // A blank or whitespace-only code is replaced by the next free code from the
                // repository.
                if (string.IsNullOrWhiteSpace(boardCode))
                {
                    boardCode = boardsRepository.GetFreeBoardCode();
                }

                var template = new BoardEntity
                {
                    DisplayName = createBoardRequest.DisplayName,
                    Code = boardCode,
                    Sections = CreateSectionIds(createBoardRequest.Sections, recreateAll: true),
                    IssueCounter = issuesRepository.GetExistingIssueCountForBoardCode(boardCode)
                };

                foreach (var section in template.Sections)
                {

                    await EnsureSectionIsValid(space, section, token);
                }

                var id = Guid.NewGuid();
                
                // Check for existing board with same code or name before creating
                var existingByCode = boardsRepository.GetByCode(boardCode, token);
                if (existingByCode is not null)
                {
                    throw new DataValidationError("BoardCode", "Board with this code already exists");
                }
                
                var existingByName = boardsRepository.Get(createBoardRequest.DisplayName, token);
                if (existingByName is not null)
                {
                    throw new DataValidationError("DisplayName", "Board with this name already exists");
                }
                
                // Create reports affected rows; 0 means nothing was written.
                var result = boardsRepository.Create(id, template);
                
                if (result == 0)
                {
                    throw new Exception("Failed to create board");
                }

                // The board is reloaded after the insert so the response reflects what was
                // actually stored.
                var board = boardsRepository.Get(id);
                return await PopulateBoard(createBoardRequest.InitiatorContext, space, board, spaceCatalogServicesOrchestrator.GetRepository(space), token);
            }
            //improve the database constraint error
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // Only UNIQUE violations are mapped to a validation error. On create the message
                // does not say which field collided, so both are named. Other SQLite errors are
                // logged and rethrown unchanged.
                if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint && ex.Message.Contains("UNIQUE constraint failed"))
                {
                    throw new DataValidationError("DisplayName", "Board with this name or code already exists");
                }
                CSContracts.Logging.Loggers.WebConsole.Error(ex, "Failed to create board");
                throw;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<BoardEntity?> UpdateBoardSection(IServerSpace space, UpdateBoardSectionRequest updateSectionRequest, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                //authorization
                await authorizationService.EnsurePermissionAsync(updateSectionRequest.InitiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsEdit,
                    "You are not allowed to edit boards in this space", token);
                var boardsRepositor = spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
                var board = boardsRepositor.Get(updateSectionRequest.BoardId);
                if (board is  null)
                {
                    throw new KeyNotFoundException("Board not found");
                }
                var index = board.Sections.FindIndex(x => x.Id == updateSectionRequest.SectionId);
                if (index < 0)
                {
                    throw new KeyNotFoundException("Board section not found");
                }

                // update ignored, do not fail 
                if (updateSectionRequest.Section is UnknownBoardSectionStub)
                {
                    return board;
                }


                await EnsureSectionIsValid(space, updateSectionRequest.Section, token);

                // The request's section id is overwritten with the addressed id, so the
                // replacement keeps its place and identity in the board.
                updateSectionRequest.Section.Id = updateSectionRequest.SectionId;
                // Removing and inserting at the same index keeps the section order.
                board.Sections.RemoveAt(index);
                board.Sections.Insert(index, updateSectionRequest.Section);
                
                // A 0 result here means the board vanished between the read above and this write.
                var result = boardsRepositor.Update(updateSectionRequest.BoardId, board);
                if (result == 0)
                {
                    throw new KeyNotFoundException("Board not found");
                }

                // The event is only enqueued after a successful write.
                eventBusPipe.EnqueueEvent(new BoardUpdatedEvent(updateSectionRequest.InitiatorContext, space.Name, board.DisplayName, board.Id));
                var updatedBoard = boardsRepositor.Get(updateSectionRequest.BoardId);
                return await PopulateBoard(updateSectionRequest.InitiatorContext, space, updatedBoard, spaceCatalogServicesOrchestrator.GetRepository(space), token);
            }
            finally
            {
                _semaphore.Release();
            }

        }

        public async Task<BoardEntity?> UpdateBoard(IServerSpace space, UpdateBoardRequest updateBoard, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                //authorization
                await authorizationService.EnsurePermissionAsync(updateBoard.InitiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsEdit,
                    "You are not allowed to update boards in this space", token);
                var template = new BoardEntity
                {
                    DisplayName = updateBoard.DisplayName,
                    Code = updateBoard.Code,
                    Sections = CreateSectionIds(updateBoard.Sections, recreateAll: false)
                };
                
                // Unknown section stubs stand for existing sections the client could not
                // interpret. Each is swapped back to the stored section with the same id before
                // validation. A stub whose id no longer exists on the board is silently dropped
                // from the result.
                template.Sections = await ReplaceUnknownSections(space, updateBoard.Id, template.Sections, token);   
                 await EnsureSectionsValid(space, token, template);
                
                
               
                var result = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Update(updateBoard.Id, template);
                
                if (result == 0)
                {
                    throw new KeyNotFoundException("Board not found");
                }
                
                eventBusPipe.EnqueueEvent(new BoardUpdatedEvent(updateBoard.InitiatorContext, space.Name, updateBoard.DisplayName, updateBoard.Id));
                var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Get(updateBoard.Id);
                return await PopulateBoard(updateBoard.InitiatorContext, space, board, spaceCatalogServicesOrchestrator.GetRepository(space), token);
            }
            //improve the database constraint error
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint && ex.Message.Contains("UNIQUE constraint failed"))
                {
                    // Check if it's a name or code constraint
                    if (ex.Message.Contains("Name"))
                    {
                        throw new DataValidationError("DisplayName", "A board with this name already exists. Try another name.");
                    }
                    else if (ex.Message.Contains("Code"))
                    {
                        throw new DataValidationError("Code", "A board with this code already exists. Try another code.");
                    }
                    
                }
                CSContracts.Logging.Loggers.WebConsole.Error(ex, "Failed to update board");
                throw;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private Task<List<BoardSection>> ReplaceUnknownSections(IServerSpace space,
            Guid updateBoardId,
            List<BoardSection> sections, CancellationToken token)
        {
            // With no stubs present, no board lookup is made, so a missing board is only reported
            // later by Update returning 0.
            if (!sections.OfType<UnknownBoardSectionStub>().Any())
            {
                return Task.FromResult(sections);
            }
            var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Get(updateBoardId);
            if (board is  null)
            {
                throw new KeyNotFoundException("Board not found");
            }
            var result = new List<BoardSection>();
            foreach (var section in sections)
            {
                token.ThrowIfCancellationRequested();
                if (section is not UnknownBoardSectionStub)
                {
                    result.Add(section);
                    continue;
                }

                
                var existingSection = board.Sections.FirstOrDefault(x => x.Id == section.Id);
                if (existingSection is not null)
                {
                    result.Add(existingSection);
                }
                
            }
            return Task.FromResult(result);
        }

        
        

        private async Task EnsureSectionsValid(IServerSpace space, CancellationToken token,
            BoardEntity template)
        {

            // A board may hold at most one issues section. This is checked only on full update,
            // not on create or single-section update.
            if (template.Sections.OfType<Morph.Server.BusinessLogic.Boards.Issues.IssuesSection>().Count() > 1)
            {
                throw new DataValidationError("Sections", "Only one issues section is allowed");
            }

            // This only triggers if a stub survived replacement. ReplaceUnknownSections either
            // resolves or drops every stub, so the check guards against a changed replacement
            // step.
            if (template.Sections.OfType<UnknownBoardSectionStub>().Any())
            {
                throw new DataValidationError("Sections", "'Unknown' section type not allowed while updating board");
            }

            foreach (var section in template.Sections)
            {
                await EnsureSectionIsValid(space, section, token);
            }
        }

        private Task EnsureSectionIsValid(IServerSpace space, BoardSection section, CancellationToken token)
        {
            if (section is not ISectionWithRowCount sectionWithRowCount)
            {
                return Task.CompletedTask;
            }
            if (!sectionWithRowCount.RowCount.HasValue)
            {
                return Task.CompletedTask;
            }
            
            // The grid size is rows times items per row. For example, RowCount 2 with ItemsInRow 3
            // requires 6 items.
            var requiredItemCount = sectionWithRowCount.RowCount.Value * sectionWithRowCount.ItemsInRow;
                
            if (section.Items.Count > requiredItemCount)
            {
                // keep every item up to the last non placeholder item
                var lastNonPlaceholderItem = section.Items.FindLastIndex(x => x is not BoardSectionPlaceholderItem);
                // Trailing placeholders beyond the grid are dropped, but real items are never cut.
                // With 6 required and 8 items where the last real item is at index 6, Take(max(7,
                // 6)) keeps 7. If there are no real items, FindLastIndex gives -1, so exactly the
                // required count is kept.
                section.Items = section.Items.Take(Math.Max(lastNonPlaceholderItem + 1,requiredItemCount)).ToList();
            }
            else if (section.Items.Count < requiredItemCount)
            {
                // Short sections are padded with placeholders to fill the grid. For example, 4
                // items in a 6-slot grid gets 2 placeholders. This mutates the section passed in,
                // so the template is normalized in place before it is saved.
                var placeholderItems = Enumerable.Range(0, requiredItemCount - section.Items.Count)
                    .Select(_ => new BoardSectionPlaceholderItem())
                    .ToList();
                section.Items.AddRange(placeholderItems);
            }


            return Task.CompletedTask;
        }

        public async Task<int> DeleteBoard(IServerSpace space, Guid id,  InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                //authorization
                await authorizationService.EnsurePermissionAsync(initiatorContext, 
                    new SpaceResource(space),
                    BoardsOperations.BoardsDelete,
                    "You are not allowed to delete boards in this space", token);



                var result = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Delete(id);
                
                // Issues are archived only when a row was actually deleted, so deleting an unknown
                // id leaves issues untouched.
                if (result > 0)
                {
                    var issuesRepositoryResult = spaceCatalogServicesOrchestrator.GetIssuesRepository(space).ArchiveIssuesForBoard(id);
                    CSContracts.Logging.Loggers.WebConsole.Verbose("Deleting board {boardId} - archived {0} issues", id, issuesRepositoryResult);
                }
                
                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        private BoardSection GetBoardSection(IServerSpace space, Guid boardId, Guid sectionId)
        {
            var board = spaceCatalogServicesOrchestrator.GetBoardsRepository(space).Get(boardId);
            if (board is null)
            {
                throw new KeyNotFoundException("Board not found");
            }
            var section = board.Sections.FirstOrDefault(x => x.Id == sectionId);
            if (section is null)
            {
                throw new KeyNotFoundException("Board section not found");
            }
            return section;
        }

        public async Task<IFileRetrieval> GetBoardSectionDataset(IServerSpace space, Guid boardId, Guid sectionId, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                await authorizationService.EnsurePermissionAsync(initiatorContext,
                    new SpaceResource(space),
                    DatasetsOperations.GetBoardSectionDataset,
                    "You are not allowed to GetBoardSectionDataset in this space", token);

                var section = GetBoardSection(space, boardId, sectionId);
                return await GetSectionDataset(space, section, initiatorContext, token);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        
        /// <summary>
        /// Builds a chart-data request for the client-side aggregator: physical path of the dataset
        /// plus, when the section points at a catalog item that has one, the AnalysisView XML and
        /// the chart's element name.
        /// </summary>
        public async Task<BoardChartDatasetRequest?> GetChartDatasetRequest(IServerSpace space, Guid boardId, Guid sectionId, string? chartName, InitiatorContext initiatorContext, CancellationToken token)
        {
            // This fails fast on an already cancelled token before queuing on the gate.
            token.ThrowIfCancellationRequested();
            await _semaphore.WaitAsync(token);
            try
            {
                await authorizationService.EnsurePermissionAsync(initiatorContext,
                    new SpaceResource(space),
                    DatasetsOperations.GetChartDatasetRequest,
                    "You are not allowed to GetChartDatasetRequest in this space", token);

                var section = GetBoardSection(space, boardId, sectionId);
              
                // A section marked incomplete or with an unknown source comes back as an error
                // result and becomes an exception here. Sections that are neither table nor chart
                // throw NotSupportedException from GetSectionSource.
                var physicalFilePathResult = await GetSectionDatasetPhysicalFilePath(space, section, token);
                if (physicalFilePathResult.IsError)
                {
                    throw new Exception(physicalFilePathResult.ErrorValue);
                }

                // resolve the AnalysisView for the section's underlying source
                var source = GetSectionSource(section);
                string? analysisViewXml = null;
                // Only catalog-item sources can carry a stored AnalysisView; server-file sources
                // always get no custom analysis view.
                if (source is SectionSource.CatalogItem ci)
                {
                    // This throws KeyNotFoundException when the catalog item was removed, and that
                    // escapes the request.
                    analysisViewXml = GetCatalogItemAnalysisView(space, ci.ItemId);
                }

                // A null or empty view XML counts as no view, so the request falls back to no custom
                // analysis view.
                if (!string.IsNullOrEmpty(analysisViewXml))
                {
                    return new BoardChartDatasetRequest(
                        physicalFilePathResult.ResultValue,
                        useCustomAnalysisView: true,
                        customAnalysisView: analysisViewXml,
                        chartName: chartName);
                }

                return new BoardChartDatasetRequest(
                    physicalFilePathResult.ResultValue,
                    useCustomAnalysisView: false,
                    customAnalysisView: null,
                    chartName: chartName);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the AnalysisView XML embedded in the .dset header of the file at the given
        /// server path, or an empty string when the view is not present.
        /// </summary>
        public async Task<string?> GetSourceDsetAnalysisView(IServerSpace space, string path, InitiatorContext initiatorContext, CancellationToken token)
        {
            // Unlike the board operations, this method does not take the service gate; it reads
            // the file directly.
            await authorizationService.EnsurePermissionAsync(initiatorContext,
                new SpaceResource(space),
                DatasetsOperations.GetSourceDsetAnalysisView,
                "You are not allowed to GetSourceDsetAnalysisView in this space", token);

            // The stream is disposed on its own, in addition to the retrieval object, and both
            // dispose steps run even when header parsing throws.
            using var fsr = await serverFileRetrieverService.GetServerFile(initiatorContext, space, path, null, null, token);
            var stream = await fsr.GetResultStream(token);
            try
            {
                return await ReadAnalysisViewXmlAsync(stream, path, token);
            }
            finally
            {
                if (stream is not null)
                {
                    await stream.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Returns the AnalysisView XML stored for the catalog item.
        /// </summary>
        private string? GetCatalogItemAnalysisView(IServerSpace space, Guid itemId)
        {
            // The repository returns a tuple; only the item in Item1 is used here.
            var catalogItemTask = spaceCatalogServicesOrchestrator.GetRepository(space).Get(itemId, CatalogRetrievalOptions.ItemWithAnalysisView);
            var catalogItem = catalogItemTask.Item1;
            if (catalogItem is null)
            {
                throw new KeyNotFoundException("Catalog item not found");
            }
            return catalogItem.AnalysisViewXML;
        }

        public async Task<string?> GetSourceCatalogAnalysisView(IServerSpace space, Guid itemId, InitiatorContext initiatorContext, CancellationToken token)
        {
            await authorizationService.EnsurePermissionAsync(initiatorContext,
                new SpaceResource(space),
                DatasetsOperations.GetSourceCatalogAnalysisView,
                "You are not allowed to GetSourceCatalogAnalysisView in this space", token);

            // A stored view is preferred. Reading the file header is only done when the stored XML
            // is null, empty or whitespace.
            var fastPath = GetCatalogItemAnalysisView(space, itemId);
            if (!string.IsNullOrWhiteSpace(fastPath))
            {
                return fastPath;
            }

            // Fall back to reading the view from the catalog item's file header.
            using var fsr = await serverFileRetrieverService.GetCatalogItemFile(initiatorContext, space, itemId, null, null, token);
            var stream = await fsr.GetResultStream(token);
            try
            {
                return await ReadAnalysisViewXmlAsync(stream, $"catalog item {itemId}", token);
            }
            finally
            {
                if (stream is not null)
                {
                    await stream.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Makes the stream seekable up to the header cap, then deserializes just the header
        /// to extract the AnalysisView.
        /// </summary>
        private static async Task<string?> ReadAnalysisViewXmlAsync(Stream source, string sourceDescription, CancellationToken token)
        {
            // The header reader buffers at most AnalysisViewHeaderCapBytes, which is 16 MB, so a
            // large dataset is never fully loaded just to find its view.
            await using var headerReader = await SeekableStreamStorage.MakeSeekableForHeaderAsync(source, AnalysisViewHeaderCapBytes, token).ConfigureAwait(false);
            CSContracts.Analysis.AnalysisView? analysisView;
            try
            {
                analysisView = Morph.DataDrivers.Hibc.HIBCDeserializer.GetAnalysisView(headerReader.Stream, token);
            }
            catch (EndOfStreamException ex) when (headerReader.CapReached)
            {
                // Metadata did not fit in the header cap. Log non-fatally and return no view.
                CSContracts.Logging.Loggers.WebConsole.Warning(ex, "AnalysisView metadata exceeds the {Cap}-byte header cap for {Source}; the cap may need to be raised.", AnalysisViewHeaderCapBytes, sourceDescription);
                return string.Empty;
            }

            // A null view without hitting the cap means the file simply has no view. That case is
            // quiet and yields an empty string.
            if (analysisView is null && headerReader.CapReached)
            {
                CSContracts.Logging.Loggers.WebConsole.Warning("AnalysisView not found within the first {Cap} bytes of {Source}; the header cap may need to be raised.", AnalysisViewHeaderCapBytes, sourceDescription);
            }

            var sb = analysisView?.Save("AnalysisView", false);
            // Callers get an empty string, never null, whenever no view could be produced.
            return sb?.ToString() ?? string.Empty;
        }

        private Task<IFileRetrieval> GetSectionDataset(IServerSpace space, BoardSection section, InitiatorContext initiatorContext, CancellationToken token)
        {
            // Incomplete sections throw here, while the physical-path variant returns an error
            // result for the same case.
            if (section is ICanBeIncomplete { IsIncomplete: true })
            {
                throw new Exception("Section configuration is not complete");
            }

            var source = GetSectionSource(section);
            if (source is SectionSource.ServerFile sf)
            {
                return serverFileRetrieverService.GetServerFile(initiatorContext, space, sf.FilePath, null, null, token);
            }
            if (source is SectionSource.CatalogItem ci)
            {
                return serverFileRetrieverService.GetCatalogItemFile(initiatorContext, space, ci.ItemId, null, null, token);
            }

            // This line is reached only for a source subtype other than the two handled above.
            throw new Exception("Unknown section source");
        }

        public async Task<FSharpResult<string, string>> GetSectionDatasetPhysicalFilePath(IServerSpace space, BoardSection section, CancellationToken token)
        {
            if (section is ICanBeIncomplete { IsIncomplete: true })
            {
                return FSharpResult<string, string>.NewError("Section configuration is not complete");
            }

            var source = GetSectionSource(section);
            if (source is SectionSource.ServerFile sf)
            {
                return FSharpResult<string, string>.NewOk(await serverFileRetrieverService.GetServerFilePhysicalPathAsync(space, sf.FilePath, token));
            }
            if (source is SectionSource.CatalogItem ci)
            {
                return FSharpResult<string, string>.NewOk(await serverFileRetrieverService.GetCatalogItemFilePhysicalPath(space, ci.ItemId, token));
            }

            return FSharpResult<string, string>.NewError("Unknown section source");
        }

        private abstract class SectionSource
        {
            public class ServerFile(string filePath) : SectionSource
            {
                /// <summary>
                /// A null path or a null catalog id on a section fails when the source is built,
                /// before any file lookup.
                /// </summary>
                public string FilePath { get; } = filePath ?? throw new Exception("Dataset file path is not set");
            }

            public class CatalogItem(Guid? itemId) : SectionSource
            {
                public Guid ItemId { get; } = itemId ?? throw new Exception("Catalog item id is not set");
            }
        }

        /// <summary>
        /// Only table and chart sections map to a dataset. A source enum value outside ServerFile
        /// and CatalogItem throws.
        /// </summary>
        private static SectionSource GetSectionSource(BoardSection section) => section switch
        {
            ChartsSection c => c.Source switch
            {
                ChartsSectionSource.ServerFile => new SectionSource.ServerFile(c.DsetFilePath),
                ChartsSectionSource.CatalogItem => new SectionSource.CatalogItem(c.CatalogItemId),
                _ => throw new Exception("Unknown charts section source")
            },
            TableSection t => t.Source switch
            {
                TableSectionSource.ServerFile => new SectionSource.ServerFile(t.DsetFilePath),
                TableSectionSource.CatalogItem => new SectionSource.CatalogItem(t.CatalogItemId),
                _ => throw new Exception("Unknown table section source")
            },
            _ => throw new NotSupportedException("Only table and chart sections are supported by this operation")
        };
        
        
        #region board item/section functions
        
        private async Task<BoardEntity> PopulateBoard(InitiatorContext initiatorContext, IServerSpace space, BoardEntity item, CatalogRepository catalogRepository, CancellationToken token)
        {
            // Each section is populated before its items. The board object passed in is mutated
            // and returned; it is not copied.
            foreach (var section in item.Sections)
            {
                await PopulateBoardSection(initiatorContext, space, section, catalogRepository, item, token);
                
                foreach (var sectionItem in section.Items)
                {
                    await PopulateBoardSectionItem(space, sectionItem, catalogRepository, token);

                }
            }

            return item;
        }



        private async Task PopulateBoardSection(InitiatorContext initiatorContext, IServerSpace space, BoardSection section, CatalogRepository catalogRepository, BoardEntity board, CancellationToken token)
        {
            try
            {
                switch (section)
                {
                    case TableSection tableSection:
                    // Commands are attached only for catalog-backed tables with an id. A missing
                    // catalog item leaves CatalogItemCommands unchanged.
                    if (tableSection.Source == TableSectionSource.CatalogItem && tableSection.CatalogItemId.HasValue)
                    {
                        var catalogItem = catalogRepository.Get(tableSection.CatalogItemId.Value, new CatalogRetrievalOptions()
                        {
                            IncludeCommands = true,
                        });
                        if (catalogItem.Item1?.Commands is not null)
                        {
                            tableSection.CatalogItemCommands = catalogItem.Item1.Commands;
                        }
                    }       
                    break;
                    case Morph.Server.BusinessLogic.Boards.Issues.IssuesSection issuesSection:
                        issuesSection.SnoozedCount = await issuesService.GetIssuesCountForBoard(space, initiatorContext, board.Id, issuesSection.Id, GetIssueCountType.Snoozed, token);
                        // The issues shown come from the first page of the default cursor
                        // pagination; the snoozed count is fetched separately.
                        var issuesResult = await issuesService.GetIssuesForBoard(initiatorContext, space, board.Id, section.Id, true, false, false, new CursorPaginationParams(), token);
                        issuesSection.Issues = issuesResult;
                        break;
                    case TableauSection tableauSection: 
                        var baseEvaluatedResult = await evaluatorService.EvaluateSectionAsync(space, tableauSection, token);
                        // Any other evaluation result type is turned into a section configuration
                        // error by the catch below.
                        if (baseEvaluatedResult is not CatalogEvaluatedEntity.TableauGoToUrl evaluatedResult)
                        {
                            throw new Exception("Unexpected section evaluation result type");
                        }
                        tableauSection.EvaluatedUrl = evaluatedResult.Url;
                        tableauSection.Filters = evaluatedResult.Filters;
                        tableauSection.AssetPath = evaluatedResult.AssetFullPath;
                        break;
                }


            }
            catch (Exception e) when (e is not OperationCanceledException and not TaskCanceledException)
            {
                if (section is IHasConfigurationError withConfigurationError)
                {
                    withConfigurationError.ConfigurationError = e.Message;
                }
            }
        }

        private async Task PopulateBoardSectionItem(IServerSpace space, BoardSectionItem sectionItem, CatalogRepository catalogRepository, CancellationToken token)
        {
            switch (sectionItem)
            {
                case MetricSectionItem metricSectionItem:
                    // Incomplete items are skipped before any lookup, so the Guid.Empty fallback
                    // below is only hit when the id is unset on an item not flagged incomplete.
                    if (metricSectionItem.IsIncomplete)
                    {
                        break;
                    }
                    // A null id is looked up as Guid.Empty and is expected to find nothing. The
                    // item is then flagged IsMissing rather than failing.
                    var item = catalogRepository.Get(metricSectionItem.CatalogItemId ?? Guid.Empty);
                    if (item is not null)
                    {
                        // force so we don't need separate dto model
                        metricSectionItem.DisplayName = item.DisplayName;
                        metricSectionItem.Icon = item.Icon;
                        metricSectionItem.Result = await metricService.GetMetricValue(space, metricSectionItem.CatalogItemId ?? Guid.Empty, token);
                        metricSectionItem.FormatDefinition = (item.ResultDetail as CatalogMetricResult)?.Format;
                    }
                    else
                    {
                        metricSectionItem.IsMissing = true;
                    }
                    break;
                case SharedMemorySectionItem sharedMemorySectionItem:
                    // The format is assigned before the incomplete check, so every shared-memory
                    // item leaves with a non-null format. The same object is passed to
                    // GetSharedMemoryAsMetricValue.
                    sharedMemorySectionItem.FormatDefinition = new CatalogMetricFormat();
                    if (sharedMemorySectionItem.IsIncomplete)
                    {
                        break;
                    }
                    sharedMemorySectionItem.Result = await metricService.GetSharedMemoryAsMetricValue(space, sharedMemorySectionItem.SharedMemoryKey, sharedMemorySectionItem.FormatDefinition, token);
                    break;
                case StateSectionItem stateSectionItem:
                    if (stateSectionItem.IsIncomplete)
                    {
                        break;
                    }
                    var stateItem = catalogRepository.Get(stateSectionItem.CatalogItemId ?? Guid.Empty);
                    if (stateItem is not null)
                    {
                        // force so we don't need separate dto model
                        stateSectionItem.DisplayName = stateItem.DisplayName;
                        stateSectionItem.Icon = stateItem.Icon;
                        stateSectionItem.Result = await stateService.GetStateValue(space, stateSectionItem.CatalogItemId ?? Guid.Empty, token);
                    }
                    else
                    {
                        stateSectionItem.IsMissing = true;
                    }
                    break;
                case SharedMemoryStateSectionItem sharedMemoryStateSectionItem:
                    if (sharedMemoryStateSectionItem.IsIncomplete)
                    {
                        break;
                    }
                   // Null rules become an empty list before evaluation, and that list is also
                   // stored back on the item.
                   sharedMemoryStateSectionItem.Rules ??= [];
                   sharedMemoryStateSectionItem.Result = await stateService.GetSharedMemoryAsStateValue(space, sharedMemoryStateSectionItem.SharedMemoryKey, sharedMemoryStateSectionItem.Rules, token);
                    break;
                case SpeedDialCatalogItem speedDialItem:
                    if (speedDialItem.IsIncomplete)
                    {
                        break;
                    }
                    var catalogItem = catalogRepository.Get(speedDialItem.CatalogItemId ?? Guid.Empty);
                    // A null id also marks the speed-dial item missing, even if the Guid.Empty
                    // lookup returned something.
                    if (catalogItem is not null && speedDialItem.CatalogItemId is not null)
                    {
                        speedDialItem.DisplayName = catalogItem.DisplayName;
                        speedDialItem.CatalogItemResultTypeCode = catalogItem.Type;
                        speedDialItem.Icon = catalogItem.Icon;
                    }
                    else
                    {
                        speedDialItem.IsMissing = true;
                    }
                    break;
                // Path and URL speed-dial items need no catalog data.
                case SpeedDialServerPathItem:
                case SpeedDialUrlItem:
                    break;
                default:
                    // Unrecognized item types are logged and left unpopulated instead of failing
                    // the board.
                    CSContracts.Logging.Loggers.WebConsole.Warning($"Unknown board section item type: {sectionItem.GetType().FullName}");
                    break;
            }
        }
        
        private List<BoardSection> CreateSectionIds(List<BoardSection> templateSections, bool recreateAll)
        {
            var sections = new HashSet<Guid>();
            // A null section list is treated as empty, but the null itself is returned.
            foreach (var section in templateSections ?? [])
            {
                // On create every section gets a fresh id, so ids copied from another board can't
                // collide. On update only missing or empty ids are generated, and existing ids are
                // kept so clients can still address their sections.
                if (section.Id == Guid.Empty || section.Id == null || recreateAll)
                {
                    section.Id = Guid.NewGuid();
                }
                // Ids must be unique within one board. A repeated client-supplied id fails the
                // whole request before anything is written.
                if(!sections.Add(section.Id.Value))
                {
                    throw new DataValidationError("Id", "Duplicate section id");
                }
            }

            return templateSections;
        }

        
        #endregion
        
        
       
    }

}
