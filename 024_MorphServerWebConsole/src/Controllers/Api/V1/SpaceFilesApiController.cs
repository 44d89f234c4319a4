using System;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Morph.AgentContracts.Faults;
using Morph.Server.Dto.V1.FileUpload;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.WebConsole.Services;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services.UsageTracker;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
	/// <summary>
	/// Provides REST API for CRUD operations with files for spaces
	/// </summary>
	[Route( "api/v1/space/{spaceid}/files" )]
	[TrackRecentSection(TrackedFeature.Files)]
	[AuthenticateByHeader( AllowFallbackToCookie = true )]
	public class SpaceFilesApiController : FeatureBaseApiController
	{
		readonly IEventBusPipe<SpaceFilesApiController> _eventBusPipe;
		readonly ICurrentContext _currentContext;
		readonly IAuthorizationService _authorizationService;
		readonly IComputingAgentResolvingService _computingAgentResolvingService;
		readonly IServerFileRetrieverService _serverFileRetrieverService;
		readonly IFileUtils fileUtils;

		public const string TRACKING_ID_HEADER = "TordaNix-Catalog-Path";
		public const string CATALOG_ITEM_TYPE_HEADER = "TordaNix-Catalog-ItemType";

		public SpaceFilesApiController( IEventBusPipe<SpaceFilesApiController> eventHelper, ICurrentContext currentContext, IAuthorizationService authorizationService,
			IComputingAgentResolvingService computingAgentResolvingService, IServerFileRetrieverService serverFileRetrieverService,
			IFileUtils fileUtils )
		{
			this._eventBusPipe = eventHelper;
			_currentContext = currentContext;
			_authorizationService = authorizationService;
			_computingAgentResolvingService = computingAgentResolvingService;
			_serverFileRetrieverService = serverFileRetrieverService;
			this.fileUtils = fileUtils;
		}

		/// <summary>
		/// Returns the file from the specified relative path and id computed from the file name.
		/// </summary>
		/// <param name="path">A path to the file</param>
		/// <param name="token"></param>
		/// <param name="encodedTackingId">Catalog file id in encoded format <see cref="FilesIdHelper.Decode"/></param>
		/// <param name="encodedItemType">PackageType value from the catalog item same as MountupType</param>
		/// <response code="200">Success. The requested file was sent to the client.</response>
		/// <response code="400">Wrong arguments</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="404">The requested file was not found.</response>
		/// <response code="500">Internal server error.</response>
		[HttpGet]
		[HttpGet( "{*path}" )]
		public async Task<IActionResult> GetFile( string path, CancellationToken token, [FromHeader( Name = TRACKING_ID_HEADER )] string encodedTackingId = null,
			[FromHeader( Name = CATALOG_ITEM_TYPE_HEADER )] string encodedItemType = null )
		{
			var space = _currentContext.Space!;
			ISpaceResource resource = new SpaceResource( space );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, resource, FilesOperations.FileDownload, CancellationToken.None );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "Downloading from this space is forbidden" );

			try
			{
				var retrieval = await _serverFileRetrieverService.GetServerFile( _currentContext.InitiatorContext, space, path, encodedTackingId, encodedItemType, CancellationToken.None );
				Response.RegisterForDispose( retrieval );
				// The length is set only when known; otherwise the response is sent without a
				// Content-Length.
				if( retrieval.ContentLength.HasValue )
					Response.ContentLength = retrieval.ContentLength.Value;

				Stream stream = await retrieval.GetResultStream( token );
				// The cancellation token is passed only when opening the stream; the retrieval
				// call above ignores it.
				return File( stream, retrieval.ContentType, retrieval.FileName, retrieval.LastWriteTimeUtc.HasValue ? new DateTimeOffset( retrieval.LastWriteTimeUtc.Value ) : null, null );
			}
			catch( FileNotFoundException )
			{
				return Helper.ErrorResponseBuilder.NotFound( "Specified file not found" );
			}
			catch( UnauthorizedAccessException )
			{
				return Helper.ErrorResponseBuilder.Forbidden( "Access to this file is denied." );
				}
			catch( Exception e )
			{
				return Helper.ErrorResponseBuilder.GeneralError( e.Message );
			}
		}

		/// <summary>
		/// Returns information about file
		/// </summary>
		/// <param name="path">A path to the file</param>
		/// <response code="200">Success.</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="404">The requested file was not found.</response>
		/// <response code="500">Internal server error.</response>
		[AllowNoLicenceAccess]
		[HttpHead]
		[HttpHead( "{*path}" )]
		public async Task<IActionResult> FileHead( string path )
		{
			var space = _currentContext.Space!;
			ISpaceResource resource = new SpaceResource( space );
			// HEAD needs only the list permission, not the download permission, and is also
			// allowed without a licence.
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, resource, FilesOperations.FilesList, CancellationToken.None );
			if( !authorizationResult.Succeeded )
			{
				// HEAD responses have no body, so errors are signalled by status code alone.
				Response.StatusCode = StatusCodes.Status403Forbidden;
				return Content( null );
			}

			try
			{
				var agent = _computingAgentResolvingService.ResolveAgent( space );
				var physicalPath = await agent.FileSystem.MapPathAsync( space.SpaceSettings.PublicFolder, path );
				AgentFileInfoBase fileInfo = await agent.FileSystem.GetFileInfoAsync( physicalPath );
				if( !fileInfo.Exists )
				{
					Response.StatusCode = StatusCodes.Status404NotFound;
					return Content( null );
				}
				Response.ContentLength = fileInfo.Length;
				// "R" gives the RFC 1123 date format that HTTP expects for Last-Modified.
				Response.Headers.LastModified = fileInfo.LastWriteTimeUtc.ToUniversalTime().ToString( "R" );
				Response.Headers.ContentType = "application/octet-stream";
				// The name is encoded (filename* as RFC 5987 gives it): a header holds ASCII only.
				Response.Headers.ContentDisposition = new Microsoft.Net.Http.Headers.ContentDispositionHeaderValue( "attachment" ) { FileName = fileInfo.Name, FileNameStar = fileInfo.Name }.ToString();
				return Ok();
			}
			catch( UnauthorizedAccessException )
			{
				Response.StatusCode = StatusCodes.Status403Forbidden;
				return Content( null );
			}
		}

		/// <summary>
		/// Uploads a new file into the specified folder.
		/// </summary>
		/// <param name="path">A path to the destination folder</param>
		/// <param name="cancellationToken"></param>
		/// <response code="201">Success. The file was created.</response>
		/// <response code="204">Success. An existing file was replaced.</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="404">The destination folder was not found.</response>
		/// <response code="409">The file already exists.</response>
		/// <response code="412">The file was modified in the meantime.</response>
		/// <response code="500">Internal server error.</response>
		[HttpPost]
		[HttpPost( "{*path}" )]
		[DisableFormValueModelBinding]
		[DisableRequestSizeLimit]
		public async Task<IActionResult> StoreHugeFile( string path, CancellationToken cancellationToken )
		{
			return await SaveFile( path, false, cancellationToken );
		}

		/// <summary>
		/// Shared by POST (allowOverwrite false) and PUT (true). Authorization comes first, then
		/// the folder must exist before any bytes are read.
		/// </summary>
		private async Task<IActionResult> SaveFile( string path, bool allowOverwrite, CancellationToken cancellationToken )
		{
			var space = _currentContext.Space!;
			ISpaceResource resource = new SpaceResource( space );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, resource, FilesOperations.FileUpload, CancellationToken.None );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "Uploading to this space is forbidden" );

			// The agent lease is held for the whole upload and released when the block exits,
			// whether the upload succeeds or fails.
			using( var agentLease = _computingAgentResolvingService.AcquireAgentLease( space ) )
			{
				var etag = UploadedFileETagDto.None;
				var fileSystem = agentLease.Resource.FileSystem;
				string tempFileName = null;
				string destPhyFilePath = null;
				string destPhyFileName = null;
				try
				{
					string fixedPath = UrlBuilderHelper.MakeAbsolut( path );
					var driveMetadata = await fileSystem.GetDriveMetadataAsync( space.SpaceSettings.PublicFolder, cancellationToken );
					ulong freeSpace = driveMetadata.FreeBytesAvailable;
					string destPhyFolderPath = await fileSystem.MapPathAsync( space.SpaceSettings.PublicFolder, path, cancellationToken );
					if( !await fileSystem.DirectoryExistsAsync( destPhyFolderPath, cancellationToken ) )
						throw new ApiNotFoundException( "Folder '" + path + "' not found" );

					// The temp name is placed inside the destination folder, so the later move
					// stays within the same folder.
					tempFileName = await fileSystem.PathCombineAsync( destPhyFolderPath, fileUtils.GenerateTempFileName(), cancellationToken );
					// Only the first file part of a multipart body is accepted; any later part
					// throws so one request never writes more than one file.
					bool alreadyUploaded = false;
					await FileStreamingHelper.StreamFiles( Request, async ( inputStream, filename, fileSize, contentType, metadata, _ ) =>
					{
						if( alreadyUploaded )
							throw new Exception( "Multiple files are not allowed" );

						// A part that has no size of its own falls back to the X-Files-Size
						// header; a non-numeric header throws here and yields a 500.
						if( !fileSize.HasValue && Request.Headers.TryGetValue( "X-Files-Size", out StringValues sizeHeader ) )
							fileSize = long.Parse( sizeHeader[0] );

						// Requires roughly three times the file size in free space, e.g. a 2 GB
						// upload needs at least 6 GB free, since the temp file and the final file
						// can coexist. The limit is checked only when a size comes from the part
						// or the X-Files-Size header.
						if( fileSize.HasValue && freeSpace < (ulong)( fileSize.Value * 3L ) )
							throw new FileExistsException( "Not enough free disk space" );

						// Only the file name part of the client-supplied name is kept, so the
						// upload always lands directly in the mapped destination folder.
						destPhyFileName = await fileSystem.PathGetFileNameAsync( filename );
						destPhyFilePath = await fileSystem.PathCombineAsync( destPhyFolderPath, destPhyFileName );
						// A POST fails here with a conflict, but a PUT carries on and replaces the
						// existing file.
						if( await fileSystem.FileExistsAsync( destPhyFilePath ) && !allowOverwrite )
							throw new FileExistsException( "File already exists" );

						etag = metadata?.IfMatch;
						// Data is streamed to a temp file in the destination folder first; the
						// real name only appears after the move below, so readers never see a
						// partial file.
						await fileSystem.PushFileCreateStream( tempFileName, inputStream, cancellationToken );
						alreadyUploaded = true;
					}, CancellationToken.None );

					// The optional If-Match metadata (last update time and size) lets the move
					// fail with FileModifiedException (412) when the target changed since the
					// client read it. The return value tells a replacement (204) from a new file
					// (201).
					bool overwritten = await AgentFileHelper.AtomicMove( fileSystem, tempFileName, destPhyFilePath, etag?.LastUpdatedUnixTime, etag?.Size );
					_eventBusPipe.EnqueueEvent( new FileUploadFinishedEvent( _currentContext.InitiatorContext, _currentContext.Space!, destPhyFilePath ) );
					var location = UrlBuilderHelper.BuildAbsoluteUri( Request, "/api/v1/files" + fixedPath + destPhyFileName );
					if( !overwritten )
						return Created( location, null );

					Response.Headers.Location = location.AbsoluteUri;
					return NoContent();
				}
				catch( Exception e )
				{
					// The temp file is removed on every failure, including after a partial stream
					// or a failed move.
					if( tempFileName != null )
						await fileSystem.FileDeleteAsync( tempFileName );

					// Client cancellations are not logged as upload failures, but cleanup and the
					// error response still happen.
					if( !cancellationToken.IsCancellationRequested )
						_eventBusPipe.LogException( e, "Failed to upload /" + HttpUtility.UrlDecode( UrlBuilderHelper.JoinUrl( space.Name, path, destPhyFileName ) ) );

					if( e is FileModifiedException modifiedException )
						return Helper.ErrorResponseBuilder.PreconditionFailed( modifiedException.Message );

					if( e is FileExistsException existsException )
					{
						if( allowOverwrite )
							return Helper.ErrorResponseBuilder.GeneralError( existsException.Message );
						return Helper.ErrorResponseBuilder.Conflict( existsException.Message );
					}

					if( e is UnauthorizedAccessException )
						return Helper.ErrorResponseBuilder.Forbidden( "Writing to this folder is denied." );

					if( e is DirectoryNotFoundException || e is ApiNotFoundException )
						return Helper.ErrorResponseBuilder.NotFound( "Folder '" + path + "' not found" );

					return Helper.ErrorResponseBuilder.GeneralError( "An error occured while uploading a file" );
				}
			}
		}

		/// <summary>
		/// Uploads a file into the specified folder, replacing an existing one.
		/// </summary>
		/// <param name="path">A path to the destination folder</param>
		/// <param name="cancellationToken"></param>
		/// <response code="201">Success. The file was created.</response>
		/// <response code="204">Success. An existing file was replaced.</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="404">The destination folder was not found.</response>
		/// <response code="412">The file was modified in the meantime.</response>
		/// <response code="500">Internal server error.</response>
		[HttpPut]
		[HttpPut( "{*path}" )]
		[DisableFormValueModelBinding]
		[DisableRequestSizeLimit]
		public async Task<IActionResult> ReplaceHugeFile( string path, CancellationToken cancellationToken )
		{
			return await SaveFile( path, true, cancellationToken );
		}

		/// <summary>
		/// Deletes the file at the specified path.
		/// </summary>
		/// <param name="path">A path to the file</param>
		/// <response code="204">Success, or the file did not exist.</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="500">Internal server error.</response>
		[HttpDelete]
		[HttpDelete( "{*path}" )]
		public async Task<IActionResult> DeleteFile( string path )
		{
			var space = _currentContext.Space!;
			ISpaceResource resource = new SpaceResource( space );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, resource, FilesOperations.FileDeletion, CancellationToken.None );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "You don't have permission to delete files" );

			try
			{
				var agent = _computingAgentResolvingService.ResolveAgent( space );
				var physicalPath = await agent.FileSystem.MapPathAsync( space.SpaceSettings.PublicFolder, path );
				AgentFileInfoBase fileInfo = await agent.FileSystem.GetFileInfoAsync( physicalPath );
				// Deleting a missing file counts as success, so repeating a delete always returns
				// 204.
				if( !fileInfo.Exists )
					return NoContent();

				// The event is queued only after the agent has confirmed the delete.
				await agent.FileSystem.FileDeleteAsync( physicalPath );
				_eventBusPipe.EnqueueEvent( new FileDeletedEvent( _currentContext.InitiatorContext, _currentContext.Space!, physicalPath ) );
			}
			catch( Exception e )
			{
				_eventBusPipe.LogException( e, "Failed to delete /" + HttpUtility.UrlDecode( UrlBuilderHelper.JoinUrl( space.Name, path ) ) );
				if( e is UnauthorizedAccessException )
					return Helper.ErrorResponseBuilder.Forbidden( "Access to this file is denied." );

				return Helper.ErrorResponseBuilder.GeneralError( "An error occurred while deleting this file" );
			}

			return NoContent();
		}
	}
}
