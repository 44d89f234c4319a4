/*
 * Handles renaming a file inside a space's public folder. First the caller must be authorized for
 * file rename on the current space. The old and new names are then joined to the request folder
 * and mapped to physical paths through the agent resolved for that space. The rename is refused
 * with not found when the source is missing and with conflict when the destination exists.
 * Otherwise it is done as a move and published as an event. Any exception is logged with the
 * caller's name and becomes a forbidden or general error response.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Services.UsageTracker;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
	/// <summary>
	/// Provides controller for files operations.
	/// </summary>
	[Route( "api/v1/space/{spaceid}/filesops" )]
	[TrackRecentSection( TrackedFeature.Files )]
	public class SpaceFilesOperationsController : FeatureBaseApiController
	{
		readonly IEventBusPipe<SpaceFilesOperationsController> _eventBusPipe;
		readonly ICurrentContext _currentContext;
		readonly IAuthorizationService _authorizationService;
		private readonly IComputingAgentResolvingService computingAgentResolvingService;

		public SpaceFilesOperationsController( IEventBusPipe<SpaceFilesOperationsController> eventBusPipe, ICurrentContext currentContext,
			IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService )
		{
			_eventBusPipe = eventBusPipe;
			_currentContext = currentContext;
			_authorizationService = authorizationService;
			this.computingAgentResolvingService = computingAgentResolvingService;
		}

		/// <summary>
		/// Renames the file.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <response code="204">Success.</response>
		/// <response code="409">Failure - destination already exists.</response>
		/// <response code="403">The user has no rights to perform this operation.</response>
		/// <response code="404">The requested file was not found.</response>
		/// <response code="500">Internal server error.</response>
		[HttpPost( "rename" )]
		public async Task<IActionResult> RenameFileAsync( [FromBody] FileRenameRequestDto request )
		{
			var space = _currentContext.Space!;
			ISpaceResource resource = new SpaceResource( space );
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, resource, FilesOperations.FileRename, CancellationToken.None );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "Renaming files in this space is forbidden" );

			// The user name is resolved before the try block so the failure log can name who
			// attempted the rename. The remote address is passed along with the identity.
			var remoteIp = HttpContext.Connection.RemoteIpAddress;
			var userName = IdentityHelper.GetUserName( User.Identity, remoteIp );
			try
			{
				var agent = computingAgentResolvingService.ResolveAgent( space );
				// A folder given as "docs" becomes "docs/", so with name "a.csv" the mapped
				// relative path is "docs/a.csv". A folder already ending in "/" is left as it is.
				string folderPath = request.FolderPath.AppendIfNotEndsWith( "/" );
				var sourcePhysicalPath = await agent.FileSystem.MapPathAsync( space.SpaceSettings.PublicFolder, folderPath + request.Name );
				var newPhysicalPath = await agent.FileSystem.MapPathAsync( space.SpaceSettings.PublicFolder, folderPath + request.NewName );
				if( !await agent.FileSystem.FileExistsAsync( sourcePhysicalPath ) )
				{
					return Helper.ErrorResponseBuilder.NotFound( $"Source file '{request.Name}' not found." );
				}
				// Checking the destination first means an existing file is reported as a 409
				// rather than being reached by the move.
				if( await agent.FileSystem.FileExistsAsync( newPhysicalPath ) )
				{
					return Helper.ErrorResponseBuilder.Conflict( $"Destination file '{request.NewName}' already exists." );
				}

				await agent.FileSystem.FileMoveAsync( sourcePhysicalPath, newPhysicalPath );
				// The event carries the source path, not the new one.
				_eventBusPipe.EnqueueEvent( new FileRenamedEvent( _currentContext.InitiatorContext, _currentContext.Space!, sourcePhysicalPath ) );
				return NoContent();
			}
			catch( Exception ex )
			{
				// The log entry holds the URL-decoded space, folder and old name path, the new
				// name and the user. Only an UnauthorizedAccessException gets a specific status;
				// everything else maps to a general error.
				_eventBusPipe.LogException( ex, $"Failed to file rename /{HttpUtility.UrlDecode( UrlBuilderHelper.JoinUrl( space.Name, request.FolderPath, request.Name ) )} => {request.NewName} by {userName}" );
				if( ex is UnauthorizedAccessException )
				{
					return Helper.ErrorResponseBuilder.Forbidden( "File access denied." );
				}
				return Helper.ErrorResponseBuilder.GeneralError( "Unable to rename file." );
			}
		}
	}
}
