/*
 * Serves the boards of a space over HTTP: listing, reading by id or by code or name, creating,
 * updating, deleting, a free board code, and downloads of section datasets, chart datasets and
 * analysis views. Every action follows the same order: take the space from the current context,
 * authorize an operation on that space, and only then call the boards service or a computing
 * agent. The result is turned into a DTO by BoardsDtoBuilder or streamed back as a file. Errors
 * caught inside an action go through BuildErrorResponse, and authorization failures mostly go
 * through the overridden AuthorizationChallengeResponse, which reports a disabled data catalog
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/boards")]
    [TrackRecentSection(TrackedFeature.Boards)]
    [ApiErrorHandlingConfiguration(
        ErrorPreamble = "Boards error",
        ExceptionHandlerType = typeof(ApiExceptionHandlers.ExtendedApiErrorExceptionHandler))]
    public class SpaceBoardsApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Dependencies held for the lifetime of the controller; the current context supplies both
        /// the space and the initiator context that is passed on to every service call.
        /// </summary>
        readonly IAuthorizationService _authorizationService;
        readonly ICurrentContext _currentContext;
        readonly ISpaceBoardsService _boardsService;
        readonly BusinessLogic.Interfaces.IComputingAgentResolvingService _computingAgentResolvingService;

        public SpaceBoardsApiController(IAuthorizationService authorizationService, ICurrentContext currentContext,
            ISpaceBoardsService boardsService,
            BusinessLogic.Interfaces.IComputingAgentResolvingService computingAgentResolvingService)
        {
            _authorizationService = authorizationService;
            _currentContext = currentContext;
            _boardsService = boardsService;
            _computingAgentResolvingService = computingAgentResolvingService;
        }

        /// <summary>
        /// Older list endpoint, marked obsolete. It authorizes with the catalog items list
        /// operation rather than the boards list operation and shapes the result with ToListDtoV1.
        /// Otherwise it matches the browse action.
        /// </summary>
        [HttpGet("list")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get list failed.")]
        [Obsolete(
            "Obsolete API for v596 and older clients, use 'list/v2' instead. This will be removed in future versions.")]
        public async Task<IActionResult> GetListAsyncV1(CancellationToken token,
            [FromQuery] int offset = 0, [FromQuery] int limit = 1000)
        {
            // Handlers read the space from the current context, not from the spaceid route value.
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            // Offset and limit reach the service unchanged; without query values the first call
            // asks for offset 0 and up to 1000 boards.
            var result = await _boardsService.ListBoards(space, offset, limit, _currentContext.InitiatorContext,
                token);

            return Ok(BoardsDtoBuilder.ToListDtoV1(result));
        }

        /// <summary>
        /// Current list endpoint: it needs the boards list permission and returns the same service
        /// result through ToListDto.
        /// </summary>
        [HttpGet("browse")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get list failed.")]
        public async Task<IActionResult> GetListAsync(CancellationToken token,
            [FromQuery] int offset = 0, [FromQuery] int limit = 1000)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), BoardsOperations.BoardsList, token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            var result = await _boardsService.ListBoards(space, offset, limit, _currentContext.InitiatorContext,
                token);

            return Ok(BoardsDtoBuilder.ToListDto(result));
        }

        /// <summary>
        /// Returns a board code the service reports as free in this space. Only the list permission
        /// is required, not the create permission.
        /// </summary>
        [HttpGet("code")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get free board code failed.")]
        public async Task<IActionResult> GetFreeBoardCode(CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), BoardsOperations.BoardsList, CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            var result = await _boardsService.GetFreeBoardCode(space, _currentContext.InitiatorContext, token);

            return Ok(BoardsDtoBuilder.ToFreeCodeDto(result));
        }

        /// <summary>
        /// The guid constraint keeps this route apart from the name lookup, so "item/name/x" never
        /// binds here.
        /// </summary>
        [HttpGet("item/{id:guid}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Reading the board failed.")]
        public async Task<IActionResult> GetBoard(Guid id, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    BoardsOperations.BoardsList,
                    token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            var entity = await _boardsService.GetBoard(space, id, _currentContext.InitiatorContext, token);
            // The service returning null is turned into a plain 404 instead of an error body.
            if (entity == null)
                return NotFound();

            return Ok(BoardsDtoBuilder.ToDto(entity));
        }

        /// <summary>
        /// Looks a board up by a single string that the service matches against either the board
        /// code or its name.
        /// </summary>
        [HttpGet("item/name/{boardCodeOrName}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Reading the board failed.")]
        public async Task<IActionResult> GetBoard(String boardCodeOrName, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), BoardsOperations.BoardsList, CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            var entity = await _boardsService.GetBoardByCodeOrName(space, boardCodeOrName,
                _currentContext.InitiatorContext, token);
            if (entity == null)
                return NotFound();

            return Ok(BoardsDtoBuilder.ToDto(entity));
        }

        /// <summary>
        /// Streams one section's dataset as a file download. Unlike most actions here, a failed
        /// authorization goes straight to Challenge, so the disabled-catalog check in
        /// AuthorizationChallengeResponse is not applied.
        /// </summary>
        [HttpGet("item/{id:guid}/section/{sectionId:guid}/dataset")]
        public async Task<IActionResult> GetBoardDataset(Guid id, Guid sectionId, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), DatasetsOperations.GetBoardSectionDataset, token);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext, "Downloading from this space is forbidden");
            }

            try
            {
                // The null-conditional call means a missing dataset reaches the NotFound branch
                // below instead of throwing.
                var dataset = (await _boardsService.GetBoardSectionDataset(space, id, sectionId,
                    _currentContext.InitiatorContext, token))?.DontTrack();
                if (dataset == null)
                    return NotFound();

                // The Content-Length header is set only when the dataset knows its size; otherwise
                // the response has no declared length.
                if (dataset.ContentLength != null)
                {
                    Response.ContentLength = dataset.ContentLength.Value;
                }

                var stream = await dataset.GetResultStream(token);

                // Passing the last write time as a DateTimeOffset lets File emit a Last-Modified
                // header. The entity tag is null, and the file name becomes the download name.
                return File(stream,
                    dataset.ContentType,
                    dataset.FileName,
                    dataset.LastWriteTimeUtc == null
                        ? null
                        : new DateTimeOffset(dataset.LastWriteTimeUtc.Value),
                    null);
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Reading the board stream failed", e);
            }
        }

        /// <summary>
        /// The catch-all {*path} segment lets the dataset path contain slashes, so "a/b/c.dset"
        /// binds whole. The action returns the analysis view as XML text.
        /// </summary>
        [HttpGet("analysisview/dset/{*path}")]
        public async Task<IActionResult> GetAnalysisViewFromDset([Required] string path,
            CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), DatasetsOperations.GetSourceDsetAnalysisView, token);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext, "Downloading from this space is forbidden");
            }

            try
            {
                var content =
                    await _boardsService.GetSourceDsetAnalysisView(space, path, _currentContext.InitiatorContext,
                        token);
                // Both null and an empty string from the service count as "no view" and give 404.
                if (string.IsNullOrEmpty(content))
                    return NotFound();

                return Content(content, "text/xml");
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Reading analysis view failed", e);
            }
        }

        /// <summary>
        /// Same as the dataset variant, but the source is a catalog item named by guid, and a
        /// refused request goes through the catalog-aware challenge response.
        /// </summary>
        [HttpGet("analysisview/catalog/{id:guid}")]
        public async Task<IActionResult> GetAnalysisViewFromCatalog(Guid id, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), DatasetsOperations.GetSourceCatalogAnalysisView, token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            try
            {
                var content =
                    await _boardsService.GetSourceCatalogAnalysisView(space, id, _currentContext.InitiatorContext,
                        token);
                if (string.IsNullOrEmpty(content))
                    return NotFound();

                return Content(content, "text/xml");
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Reading analysis view failed", e);
            }
        }

        /// <summary>
        /// Deletes a board. The service result is compared with zero: any non-zero value gives 200
        /// with no body, and zero gives 404.
        /// </summary>
        [HttpDelete("item/{id:guid}")]
        public async Task<IActionResult> DeleteBoard(Guid id, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    BoardsOperations.BoardsDelete,
                    token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            try
            {
                return await _boardsService.DeleteBoard(space, id, _currentContext.InitiatorContext, token) != 0 ? Ok() : NotFound();
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Deleting the board failed", e);
            }
        }

        /// <summary>
        /// Creates a board from the request body. The DTO is combined with a user name built from
        /// the identity and the remote IP address, plus the initiator context, before it reaches
        /// the service. The stored entity is returned as a DTO.
        /// </summary>
        [HttpPost("item")]
        public async Task<IActionResult> CreateBoard([FromBody] Dto.Boards.CreateBoardRequestDto dto,
            CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    BoardsOperations.BoardsCreate,
                    token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            try
            {
                // Building the request sits inside the try, so a DataValidationError raised during
                // conversion becomes a 400 with its validation errors rather than a general error.
                var request = BoardsDtoBuilder.ToCreateBoardRequest(dto,
                    IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                    _currentContext.InitiatorContext);

                var entity = await _boardsService.CreateBoard(space, request, token);

                return Ok(BoardsDtoBuilder.ToDto(entity));
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Creating the board failed", e);
            }
        }

        /// <summary>
        /// Updates a whole board from the body, with the same user name and initiator context
        /// handling as creation. It requires the edit permission.
        /// </summary>
        [HttpPut("item")]
        public async Task<IActionResult> UpdateBoard([FromBody] Dto.Boards.UpdateBoardRequestDto dto,
            CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    BoardsOperations.BoardsEdit,
                    token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            try
            {
                var request = BoardsDtoBuilder.ToUpdateBoardRequest(dto,
                    IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                    _currentContext.InitiatorContext);

                var entity = await _boardsService.UpdateBoard(space, request, token);

                return Ok(BoardsDtoBuilder.ToDto(entity));
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Updating the board failed", e);
            }
        }

        /// <summary>
        /// Updates one section of the board named in the route; the board id comes from the URL and
        /// is merged into the request by the builder. The whole updated board is returned.
        /// </summary>
        [HttpPut("item/{boardId:guid}/section")]
        public async Task<IActionResult> UpdateBoardSection(Guid boardId, [FromBody] Dto.Boards.BoardSectionDto dto,
            CancellationToken token)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    BoardsOperations.BoardsEdit,
                    token);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            try
            {
                var request = BoardsDtoBuilder.ToUpdateBoardSectionRequest(dto, boardId,
                    IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                    _currentContext.InitiatorContext);

                var entity = await _boardsService.UpdateBoardSection(space, request, token);

                return Ok(BoardsDtoBuilder.ToDto(entity));
            }
            catch (Exception e)
            {
                return BuildErrorResponse("Updating the board failed", e);
            }
        }

        /// <summary>
        /// Builds a chart dataset for one chart of a board section on a computing agent and streams
        /// it back. The service supplies the request and the agent resolved for the space runs it
        /// as a distributed job under a fresh id.
        /// </summary>
        [HttpGet("item/{id:guid}/section/{sectionId:guid}/charts")]
        public async Task<IActionResult> GetChartDatasetAsync(Guid id, Guid sectionId,
            [FromQuery] string chartName, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space),
                    DatasetsOperations.GetChartDatasetRequest,
                    cancellationToken);
            if (!authResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authResult,
                    "Catalog is disabled or permissions are insufficient");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);
            var request = await _boardsService.GetChartDatasetRequest(space, id, sectionId, chartName,
                _currentContext.InitiatorContext, cancellationToken);
            var distributedJobId = Guid.NewGuid();

            // Cancellation is checked before the callback is registered. An already cancelled
            // request therefore stops here without starting a job on the agent.
            cancellationToken.ThrowIfCancellationRequested();
            // While the agent call is awaited, cancelling the request token also asks the agent to
            // cancel the distributed job with this id. The registration is disposed when the
            // action returns, before the response body is written.
            using (cancellationToken.Register(() =>
                   {
                       agent.AgentManagement
                           .CancelDistributedJob(distributedJobId);
                   }))
            {
                // This call sits outside the try below; exceptions from it are not turned into a
                // response by BuildErrorResponse and leave the action.
                var datasetStreamWithMetrics =
                    await agent.RpcServices.CreateChartDatasetAsync(request, distributedJobId, cancellationToken);

                try
                {
                    // The response owns the dataset stream from here and disposes it once the
                    // request finishes, after File has copied it to the body.
                    Response.RegisterForDispose(datasetStreamWithMetrics.DatasetStream);
                    Response.ContentLength = datasetStreamWithMetrics.ContentLength;
                    // A missing file name becomes an empty string, and the metrics' LastModified
                    // is passed through as the Last-Modified value.
                    return File(datasetStreamWithMetrics.DatasetStream, datasetStreamWithMetrics.ContentType,
                        datasetStreamWithMetrics.FileName ?? "", datasetStreamWithMetrics.LastModified,
                        null);
                }
                catch (Exception e)
                {
                    return BuildErrorResponse("Reading the board stream failed", e);
                }
            }
        }

        /// <summary>
        /// Checks the data catalog feature before the base class sees the result. With the catalog
        /// disabled, every caller gets Forbidden "Catalog is disabled." whatever the authorization
        /// result was. Otherwise the base class builds the response with the given default message.
        /// </summary>
        protected override IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext,
            AuthorizationResult authorizationResult, string defaultForbiddenMessage)
        {
            if (!currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled)
            {
                return ErrorResponseBuilder.Forbidden("Catalog is disabled.");
            }

            return base.AuthorizationChallengeResponse(currentContext, authorizationResult, defaultForbiddenMessage);
        }

        /// <summary>
        /// Maps caught exceptions to responses, checked in order. A DataValidationError gives bad
        /// arguments with its validation errors. A KeyNotFoundException or FileNotFoundException
        /// gives not found with the exception message. Anything else gives a general error.
        /// </summary>
        internal IActionResult BuildErrorResponse(string preamble, Exception error)
        {
            {
                if (error is DataValidationError validationError)
                {
                    return ErrorResponseBuilder.BadArguments(validationError.ValidationErrors);
                }
            }
            {
                if (error is KeyNotFoundException kne)
                {
                    return ErrorResponseBuilder.NotFound(kne.Message);
                }
            }
            {
                if (error is System.IO.FileNotFoundException fnfe)
                {
                    return ErrorResponseBuilder.NotFound(fnfe.Message);
                }
            }
            // The preamble is joined to the message with ". ". For example, "Deleting the board
            // failed" and "timeout" give "Deleting the board failed. timeout". A null or empty
            // preamble leaves the bare exception message.
            return ErrorResponseBuilder.GeneralError(String.IsNullOrEmpty(preamble) ? error.Message : $"{preamble}. {error.Message}");
        }
    }
}
