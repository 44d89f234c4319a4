using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.Catalog;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
	/// <summary>
	/// Provides simplified REST API for retrieving view of a catalog, e.g. without
	/// user-space specific pieces of information.
	/// </summary>
	[Route( "api/v1/space/{spaceid}/catalog/environment" )]
	[TrackRecentSection(TrackedFeature.DataCatalog)]
	public class SpaceDataCatalogEnvironmentApiController : FeatureBaseApiController
	{
		readonly IAggregatedSpaceFeatureStateService _aggregatedSpaceFeatureStateService;
		readonly ICurrentContext _currentContext;
		readonly IAuthorizationService _authorizationService;

		public SpaceDataCatalogEnvironmentApiController( IAggregatedSpaceFeatureStateService aggregatedSpaceFeatureStateService,
			ICurrentContext currentContext, IAuthorizationService authorizationService )
		{
			_aggregatedSpaceFeatureStateService = aggregatedSpaceFeatureStateService;
			_currentContext = currentContext;
			_authorizationService = authorizationService;
		}

		[HttpGet]
		[AllowNoLicenceAccess]
		public async Task<IActionResult> Get( [FromServices] ICatalogEnvironmentDtoBuilder catalogEnvironmentDtoBuilder, CancellationToken cancellationToken )
		{
			// Assumes the space is already resolved from the route before this action runs.
			var space = _currentContext.Space!;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ),
				CatalogOperations.RetrieveEnvironment, cancellationToken );
			// Authorization must pass before the feature state is read or the DTO is built.
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext );

			// The aggregated feature state is passed to the builder, which decides what the
			// environment view contains.
			var aggregatedState = _aggregatedSpaceFeatureStateService.GetForSpace( space );
			CatalogEnvironmentDto dto = await catalogEnvironmentDtoBuilder.ToDto( _currentContext.InitiatorContext, space,
				aggregatedState, cancellationToken );
			return Ok( dto );
		}

		/// <summary>
		/// Stages an uploaded dataset as the input dataset of a catalog run (the ticket its start carries), as the
		/// catalog controller does (SpaceDataCatalogApiController, out).
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpPost( "~/api/v1/space/{spaceid}/catalog/input-dataset" )]
		[DisableFormValueModelBinding]
		[DisableRequestSizeLimit]
		public async Task<IActionResult> UploadInputDataset( [FromServices] IInputDatasetTicketService inputDatasetTicketService, CancellationToken token )
		{
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( _currentContext.Space ), FilesOperations.FileUpload, token );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "Uploading input dataset to this space is forbidden" );

			InputDatasetTicketInfo ticketInfo = null;
			// One file only: a second file section throws.
			await FileStreamingHelper.StreamFiles( Request, async ( inputStream, _, fileSize, _, _, _ ) =>
			{
				if( ticketInfo != null )
					throw new System.InvalidOperationException( "Multiple files are not allowed" );
				ticketInfo = await inputDatasetTicketService.CreateFromUploadAsync( _currentContext.Space, inputStream, fileSize, token ).ConfigureAwait( false );
			}, token );

			if( ticketInfo == null )
				return BadRequest( "No file was uploaded" );
			return Ok( new CatalogInputDatasetTicketDto { Ticket = ticketInfo.Ticket, EstimatedSize = ticketInfo.EstimatedSize } );
		}

		/// <summary>
		/// Stages a file of the space as the input dataset of a catalog run, as the catalog controller does
		/// (SpaceDataCatalogApiController, out).
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpPost( "~/api/v1/space/{spaceid}/catalog/input-dataset/from-space-file" )]
		public async Task<IActionResult> CreateInputDatasetFromSpaceFile( [FromBody] CatalogInputDatasetFromSpaceFileRequestDto request,
			[FromServices] IInputDatasetTicketService inputDatasetTicketService, CancellationToken token )
		{
			var space = _currentContext.Space;
			// The dataset is read from an existing space file: the download permission is the one checked.
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), FilesOperations.FileDownload, token );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "Downloading from this space is forbidden" );

			if( string.IsNullOrWhiteSpace( request?.Path ) )
				return ErrorResponseBuilder.BadArguments( new FieldError( nameof( request.Path ), "Space file path is required", FieldErrorType.Required ) );

			try
			{
				var ticketInfo = await inputDatasetTicketService.CreateFromSpaceFileAsync( space, request.Path, token ).ConfigureAwait( false );
				return Ok( new CatalogInputDatasetTicketDto { Ticket = ticketInfo.Ticket, EstimatedSize = ticketInfo.EstimatedSize } );
			}
			catch( System.IO.FileNotFoundException )
			{
				return ErrorResponseBuilder.NotFound( "Specified file not found" );
			}
			catch( System.UnauthorizedAccessException )
			{
				return ErrorResponseBuilder.Forbidden( "Access to this file is denied." );
			}
		}

		/// <summary>
		/// A page of the catalog's entries (of a directory, or the top level), with the metric and state values when
		/// asked, as the catalog controller lists them (SpaceDataCatalogApiController, out).
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/list/{id:guid?}" )]
		public async Task<IActionResult> GetListAsync( System.Guid? id, [FromServices] ISpaceCatalogService catalogService,
			[FromServices] ISpaceCatalogMetricService metricService, [FromServices] ISpaceCatalogStateService stateService, CancellationToken token,
			[FromQuery( Name = "metricValues" )] bool includeMetricOrStateValues = false, [FromQuery] int offset = 0, [FromQuery] int limit = 100 )
		{
			var space = _currentContext.Space;
			if( limit < 1 )
				return ErrorResponseBuilder.BadArguments( new FieldError( "limit", "Limit should be greater than 0", FieldErrorType.BadValue ) );

			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsList, token );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			// One entry more than the page is asked for: it tells whether a further page exists.
			var (entities, totalCount) = await catalogService.List( space, id, limit + 1, offset, token );
			if( includeMetricOrStateValues )
			{
				await metricService.FetchMetricValues( entities, space, token );
				await stateService.FetchStateValues( entities, space, token );
			}
			return Ok( CatalogDtoBuilder.ToDto( entities, totalCount, limit ) );
		}

		/// <summary>
		/// A catalog entry by its path, as the catalog controller resolves it (SpaceDataCatalogApiController, out):
		/// "fetch" adds the entry's metadata and analysis view.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/resolve" )]
		public async Task<IActionResult> ResolveAsync( [FromServices] ISpaceCatalogService catalogService, CancellationToken token, [FromQuery( Name = "path" )] string path,
			[FromQuery( Name = "fetch" )] bool includeMetadataAndAnalysis, [FromQuery( Name = "commands" )] bool includeCommands )
		{
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsList, token );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			var options = new CatalogRetrievalOptions { IncludeCommands = includeCommands, IncludeAnalysisView = includeMetadataAndAnalysis, IncludeMetadata = includeMetadataAndAnalysis };
			var entity = await catalogService.GetItem( space, path, options, token );
			// An unresolved path answers 404.
			return entity == null
				? ErrorResponseBuilder.NotFound( $"Catalog entry with path `{path}` not found" )
				: Ok( CatalogDtoBuilder.ToDto( entity ) );
		}

		/// <summary>
		/// A catalog entry by its id, as the catalog controller reads it (SpaceDataCatalogApiController, out): "fetch"
		/// adds the metadata and analysis view, "related" the related entries, "modules" the modules of its project.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/{catalogEntryId:guid}" )]
		public async Task<IActionResult> GetEntryAsync( System.Guid catalogEntryId, [FromServices] ISpaceCatalogService catalogService,
			[FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IFilePathMapper filePathMapper,
			[FromQuery( Name = "fetch" )] bool includeMetadataAndAnalysis, [FromQuery( Name = "commands" )] bool includeCommands,
			[FromQuery( Name = "modules" )] bool includeModuleInfo, [FromQuery( Name = "related" )] bool includeRelated, CancellationToken token = default )
		{
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsList, token );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			var options = new CatalogRetrievalOptions { IncludeCommands = includeCommands, IncludeAnalysisView = includeMetadataAndAnalysis, IncludeMetadata = includeMetadataAndAnalysis };
			CatalogEntity entity;
			CatalogEntity[] related = System.Array.Empty<CatalogEntity>();
			if( includeRelated )
				(entity, related) = await catalogService.GetItemWithRelated( space, catalogEntryId, options, token );
			else
				entity = await catalogService.GetItem( space, catalogEntryId, options, token );
			if( entity == null )
				return ErrorResponseBuilder.NotFound( $"Catalog entry with id {catalogEntryId} not found" );

			MorphProjectModuleInfoCollection modules = null;
			if( includeModuleInfo && entity.HasProjectFile() )
				modules = await computingAgentResolvingService.ResolveAgent( space ).MorphProjectServices.GetModulesAsync( entity.GetAbsoluteProjectPath( space, filePathMapper ) );
			return Ok( CatalogDtoBuilder.ToDto( entity, related, modules ) );
		}

		/// <summary>
		/// The parameters of a project of the space (its path relative to the space's folder) that a catalog item would
		/// run, as the catalog controller reads them (SpaceDataCatalogApiController, out): all its parameters.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpPost( "~/api/v1/space/{spaceid}/catalog/project/getParameters" )]
		public async Task<IActionResult> GetProjectInfo( [FromBody] GetCatalogProjectInfoRequestDto requestDto,
			[FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IFilePathMapper filePathMapper )
		{
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsRunComputed );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			var agent = computingAgentResolvingService.ResolveAgent( space );
			try
			{
				var projectPath = filePathMapper.Map( space.SpaceSettings.PublicFolder, requestDto.ProjectRelativePath );
				var projectDetails = await agent.MorphProjectServices.GetProjectDetailsAsync( projectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll );
				return Ok( DataCatalogItemParametersInfoDtoBuilder.ToDto( projectDetails.AssignableParameters, projectDetails.ProjectSignatureVerificationResult, projectDetails.ResultTable ) );
			}
			catch( System.Exception exc )
			{
				// Agent and project failures become the answer.
				return DataCatalogItemParametersInfoDtoBuilder.MapException( exc );
			}
		}

		/// <summary>
		/// The parameters of a catalog item that can be computed, as the catalog controller reads them
		/// (SpaceDataCatalogApiController, out): the item's named parameters of its project (upload parameters only
		/// when asked), the parameters of its stored query, else none.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/item/{catalogEntryId:guid}/parameters" )]
		public async Task<IActionResult> GetParameters( System.Guid catalogEntryId, [FromServices] ISpaceCatalogService catalogService,
			[FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IFilePathMapper filePathMapper,
			CancellationToken cancellationToken, bool includeUploadParameters = false )
		{
			var space = _currentContext.Space;
			var catalogEntity = await catalogService.GetItem( space, catalogEntryId, CatalogRetrievalOptions.None, cancellationToken );
			if( catalogEntity == null )
				return ErrorResponseBuilder.NotFound( $"Catalog entry with id {catalogEntryId} not found" );
			if( !catalogEntity.CanBeComputed() )
				return ErrorResponseBuilder.GeneralError( "Catalog entity can't be computed" );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsRunComputed );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			if( catalogEntity.HasProjectFile() )
			{
				// A project that uses no parameters answers at once.
				if( catalogEntity.ParameterNames?.Length == 0 )
					return Ok( new DataCatalogItemParametersInfoDto() );
				try
				{
					var agent = computingAgentResolvingService.ResolveAgent( space );
					var projectDetails = await agent.MorphProjectServices.GetProjectDetailsAsync( catalogEntity.GetAbsoluteProjectPath( space, filePathMapper ), FSharpOption<string>.None, ParameterFilter.NewSpecific( catalogEntity.ParameterNames ) );
					var parameters = includeUploadParameters ? projectDetails.AssignableParameters : projectDetails.AssignableParameters.Where( p => p is not MorphParameterUploads ).ToArray();
					return Ok( DataCatalogItemParametersInfoDtoBuilder.ToDto( parameters, projectDetails.ProjectSignatureVerificationResult, projectDetails.ResultTable ) );
				}
				catch( System.Exception exc )
				{
					return DataCatalogItemParametersInfoDtoBuilder.MapException( exc );
				}
			}
			// A stored query's parameters are read from the query itself, without a computing agent.
			if( catalogEntity.ResultDetail is CatalogDatabaseQueryResult resultDetail )
				return Ok( DataCatalogItemParametersInfoDtoBuilder.ToDto( MorphParameterConverter.ExtractMorphParameters( resultDetail.AsQuery().Parameters ).ToArray(), null, null ) );
			return Ok( new DataCatalogItemParametersInfoDto() );
		}

		/// <summary>
		/// The static file of a catalog item, as the catalog controller sends it (SpaceDataCatalogApiController, out):
		/// streamed with its length when known and its last write time.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/staticFile/{catalogEntryId:guid}" )]
		public async Task<IActionResult> DownloadStaticFileAsync( System.Guid catalogEntryId, [FromServices] IServerFileRetrieverService fileRetriever, CancellationToken token,
			[FromHeader( Name = "TordaNix-Catalog-Path" )] string encodedTackingId = null, [FromHeader( Name = "TordaNix-Catalog-ItemType" )] string encodedItemType = null )
		{
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsList, token );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			try
			{
				var retrieval = await fileRetriever.GetCatalogItemFile( _currentContext.InitiatorContext, space, catalogEntryId, encodedTackingId, encodedItemType, token );
				// Disposed when the response has been sent: the stream is read after the action returns.
				Response.RegisterForDispose( retrieval );
				if( retrieval.ContentLength.HasValue )
					Response.ContentLength = retrieval.ContentLength.Value;
				var stream = await retrieval.GetResultStream( token );
				return File( stream, retrieval.ContentType, retrieval.FileName, retrieval.LastWriteTimeUtc != null ? new System.DateTimeOffset( retrieval.LastWriteTimeUtc.Value ) : null, null );
			}
			catch( ItemNotFoundException nfex )
			{
				return ErrorResponseBuilder.NotFound( nfex.Message ?? "Item not found" );
			}
			catch( System.IO.FileNotFoundException fex )
			{
				return ErrorResponseBuilder.NotFound( fex.Message ?? "File not found" );
			}
		}

		/// <summary>
		/// A page of the catalog entries that match a search, as the catalog controller finds them
		/// (SpaceDataCatalogApiController, out): the free text, and the property pairs to include or to equal (as the
		/// SDK client's SearchOptions.Build joins them, by '~'); everywhere, or in a directory.
		/// </summary>
		[ApiErrorHandlingConfiguration( ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof( ExtendedApiErrorExceptionHandler ) )]
		[HttpGet( "~/api/v1/space/{spaceid}/catalog/find" )]
		public async Task<IActionResult> SearchAsync( [FromServices] ISpaceCatalogService catalogService, [FromServices] ISpaceCatalogMetricService metricService,
			[FromServices] ISpaceCatalogStateService stateService, CancellationToken token, [FromQuery( Name = "q" )] string freeText = null,
			[FromQuery( Name = "require" )] string propertyTextEquals = null, [FromQuery( Name = "includes" )] string propertyIncludesText = null,
			[FromQuery( Name = "scope" )] CatalogSearchScope.ScopeId scope = CatalogSearchScope.ScopeId.Everywhere, [FromQuery( Name = "directoryId" )] System.Guid? directoryId = null,
			[FromQuery( Name = "directories" )] bool includeDirectories = false, [FromQuery( Name = "metricValues" )] bool includeMetricValues = false,
			[FromQuery] int offset = 0, [FromQuery] int limit = 100 )
		{
			var space = _currentContext.Space;
			if( limit < 1 )
				return ErrorResponseBuilder.BadArguments( new FieldError( "limit", "Limit should be greater than 0", FieldErrorType.BadValue ) );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), CatalogOperations.CatalogItemsList, token );
			if( !authorizationResult.Succeeded )
				return AuthorizationChallengeResponse( _currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient" );

			var tokens = new System.Collections.Generic.List<CatalogSearchToken>();
			if( !string.IsNullOrWhiteSpace( freeText ) )
				tokens.Add( new CatalogSearchToken { TokenKind = CatalogSearchTokenKind.Freetext, Needle = freeText } );
			void AddPairs( CatalogSearchTokenKind kind, string text )
			{
				if( !string.IsNullOrWhiteSpace( text ) )
					tokens.AddRange( Morph.CSContracts.Util.StringUtil.ToKeyValuePairs( text, '~' ).Select( pair => new CatalogSearchToken { TokenKind = kind, Context = pair.Key, Needle = pair.Value } ) );
			}
			AddPairs( CatalogSearchTokenKind.PropertyIncludes, propertyIncludesText );
			AddPairs( CatalogSearchTokenKind.PropertyEquals, propertyTextEquals );
			if( !tokens.Any() )
				return ErrorResponseBuilder.BadArguments( new FieldError( "freeText", "Invalid search request", FieldErrorType.BadValue ) );

			// One result more than the page is asked for: it tells whether a further page exists.
			var (results, totalCount) = await catalogService.SearchItems( space, tokens, CatalogSearchScope.Build( scope, directoryId ), includeDirectories, limit + 1, offset, token );
			if( includeMetricValues )
			{
				await metricService.FetchMetricValues( results.Select( r => r.Entity ), space, token );
				await stateService.FetchStateValues( results.Select( r => r.Entity ), space, token );
			}
			return Ok( CatalogDtoBuilder.ToDto( results, totalCount, limit ) );
		}

		/// <summary>
		/// When the Data Catalog feature is off for the space, a denied request gets a specific
		/// "Catalog is disabled" message in place of the generic one.
		/// </summary>
		protected override IActionResult AuthorizationChallengeResponse( ICurrentContext currentContext, AuthorizationResult authorizationResult, string defaultForbiddenMessage )
		{
			if( !currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled )
				return Helper.ErrorResponseBuilder.Forbidden( "Catalog is disabled." );

			return base.AuthorizationChallengeResponse( currentContext, authorizationResult, defaultForbiddenMessage );
		}
	}
}
