/*
 * Discovery endpoints that describe spaces to clients: name, anonymous access, access restriction
 * and authentication providers. Several of them work without a licence and allow the "RunTasks"
 * CORS policy. The class-level space-context filter applies to every action, including those with
 * no {spaceid} in the route. Each description is built by _BuildEnumerationSpaceItem from the
 * Active Directory feature flag, which each action reads once per request. The actions differ only
 * in which spaces they include and what gates them: the listing setting, effective permissions,
 * the admin policy, a name lookup, or a Status authorization for the current space.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route( "api/v1/spaces" )]
[ServiceFilter( typeof(RequireSpaceContextAttribute) )]
public class SpacesDiscoveryApiController : BaseApiController {
	private readonly ISettingsManager _settingsManager;
	private readonly ISpacesManager _spacesManager;
	private readonly IAuthorizationService _authorizationService;
	private readonly IServerFeaturesService _serverFeaturesService;

	public SpacesDiscoveryApiController(
		ISettingsManager settingsManager,
		ISpacesManager spacesManager,
		IAuthorizationService authorizationService,
		IServerFeaturesService serverFeaturesService
	) {
		_settingsManager = settingsManager;
		_spacesManager = spacesManager;
		_authorizationService = authorizationService;
		_serverFeaturesService = serverFeaturesService;
	}

	[HttpGet( "list" )]
	[AllowNoLicenceAccess]
	[TreatWrongSessionAsAnonymous]
	[EnableCors( "RunTasks" )]
	public IActionResult List() {
		// Checked before any other work, so a disabled listing returns 403 without reading the
		// feature flag or the spaces.
		if (!_settingsManager.CurrentSettings.IsSpacesListingEnabled)
			return ErrorResponseBuilder.Forbidden( "Listing spaces is forbidden." );

		var isActiveDirectoryEnabled = _serverFeaturesService.IsFeatureEnabled( ServerFeature.ActiveDirectory );

		var dto = new SpacesEnumerationDto {
			Values = _spacesManager.Spaces.OrderBy( x => x.Name ).Select( x => _BuildEnumerationSpaceItem( x, isActiveDirectoryEnabled ) ).ToArray(),
		};
		return Ok( dto );
	}

	[HttpGet( "{spaceid}/auth" )]
	[AllowNoLicenceAccess]
	public IActionResult GetSpaceAuth( [FromServices] ICurrentContext currentContext ) {
		var isActiveDirectoryEnabled = _serverFeaturesService.IsFeatureEnabled( ServerFeature.ActiveDirectory );

		var dto = _BuildEnumerationSpaceItem( currentContext.Space, isActiveDirectoryEnabled );
		return Ok( dto );
	}

	/// <summary>
	/// SpacesLookup only passes spaces it found. GetSpaceAuth passes currentContext.Space directly,
	/// so a null there throws here.
	/// </summary>
	private static SpaceEnumerationItemDto _BuildEnumerationSpaceItem( IServerSpace space, bool isActiveDirectoryEnabled ) {
		if (space == null) throw new ArgumentNullException( nameof( space ) );

		return new SpaceEnumerationItemDto {
			IsPublic = space.SpaceAccessConfig.AllowAnonymousAccess,
			SpaceName = space.Name,
			SpaceAccessRestriction = LegacySpaceAccessRestrictionSerializer.ToDto( space.SpaceAccessConfig, isActiveDirectoryEnabled ),
			AuthenticationProviders = AuthenticationProvidersMapper.EnumerateAuthenticationProviders( space.SpaceAccessConfig, isActiveDirectoryEnabled ), };
	}

	[HttpPost( "list/lookup" )]
	[AllowNoLicenceAccess]
	[EnableCors( "RunTasks" )]
	public IActionResult SpacesLookup( [FromBody] SpacesLookupRequestDto requestDto ) {
		var isActiveDirectoryEnabled = _serverFeaturesService.IsFeatureEnabled( ServerFeature.ActiveDirectory );

		var result = new SpacesLookupResponseDto();
		// Distinct uses the default case-sensitive string equality. "Sales" twice gives one entry,
		// but "Sales" and "sales" give two, each looked up separately, in order of first
		// appearance.
		var requestedSpaceNames = requestDto.SpaceNames.Distinct().ToArray();

		foreach (var spaceName in requestedSpaceNames) {
			var space = _spacesManager.GetSpace( spaceName );
			// An unknown name does not fail the request. It adds an entry with a NotFound error
			// and null Data, so the response holds one entry per distinct name.
			if (space == null) {
				var notFoundResult = new SpacesLookupResult {
					Error = new Dto.Error.Error {
						code = ReadableErrorTopCode.NotFound,
						message = $"Space '{spaceName}' not found.", },
					SpaceName = spaceName,
					Data = null, };
				result.Values.Add( notFoundResult );
			} else {
				var foundResult = new SpacesLookupResult {
					SpaceName = spaceName,
					Data = _BuildEnumerationSpaceItem( space, isActiveDirectoryEnabled ),
					Error = null, };
				result.Values.Add( foundResult );
			}
		}

		return Ok( result );
	}

	[HttpGet( "list/accessible" )]
	[AllowNoLicenceAccess]
	[EnableCors( "RunTasks" )]
	public IActionResult ListAccessible( [FromServices] ICurrentContext currentContext ) {
		var isActiveDirectoryEnabled = _serverFeaturesService.IsFeatureEnabled( ServerFeature.ActiveDirectory );
		var effectivePermissions = currentContext.InitiatorContext.EffectivePermissions;

		// Local helper that shares the flag and sort order between the two successful branches
		// below.
		IActionResult ToResult( IEnumerable<IServerSpace> spaces ) {
			var dto = new SpacesEnumerationDto {
				Values = spaces
					.OrderBy( x => x.Name )
					.Select( x => _BuildEnumerationSpaceItem( x, isActiveDirectoryEnabled ) )
					.ToArray() };
			return Ok( dto );
		}

		// With listing enabled, anonymous callers also get results, filtered by HasSpaceAccess.
		if (_settingsManager.CurrentSettings.IsSpacesListingEnabled) {
			return ToResult( _spacesManager.Spaces.Where( serverSpace => effectivePermissions.HasSpaceAccess( serverSpace ) ) );
		}

		// With listing disabled, anonymous callers get 403. Identified callers see only spaces
		// that pass HasExplicitSpaceAccess.
		if (currentContext.InitiatorContext.UserIdentity is AnonymousUserIdentity) {
			return ErrorResponseBuilder.Forbidden( "listing is forbidden" );
		}

		return ToResult( _spacesManager.Spaces.Where( serverSpace => effectivePermissions.HasExplicitSpaceAccess( serverSpace ) ) );
	}

	[HttpGet( "list/all" )]
	[AllowNoLicenceAccess]
	[EnableCors( "RunTasks" )]
	public async Task<IActionResult> ListAll( [FromServices] ICurrentContext currentContext, CancellationToken token ) {
		// The admin policy is evaluated here rather than by an attribute. Failure returns 403, and
		// the feature flag is never read.
		var isAdmin = await _authorizationService.AuthorizeAsync( currentContext.InitiatorContext, Policy.AdminAccess, token );
		if (!isAdmin.Succeeded) {
			return ErrorResponseBuilder.Forbidden( "You are not allowed to list all spaces." );
		}

		var isActiveDirectoryEnabled = _serverFeaturesService.IsFeatureEnabled( ServerFeature.ActiveDirectory );

		IActionResult ToResult( IEnumerable<IServerSpace> spaces ) {
			var dto = new SpacesEnumerationDto {
				Values = spaces
					.OrderBy( x => x.Name )
					.Select( x => _BuildEnumerationSpaceItem( x, isActiveDirectoryEnabled ) )
					.ToArray() };
			return Ok( dto );
		}

		return ToResult( _spacesManager.Spaces );
	}

	[HttpGet( "{spaceid}/status" )]
	[AllowNoLicenceAccess]
	[EnableCors( "RunTasks" )]
	public async Task<IActionResult> GetSpaceStatus(
		[FromServices] ICurrentContext currentContext,
		[FromServices] ISpaceCapabilitiesDiscoveryEvaluator spaceCapabilitiesDiscoveryEvaluator
	) {
		var space = currentContext.Space;
		// Authorizes the Status operation on the current space. The request's cancellation is not
		// passed on, so this check cannot be cancelled.
		var authorizationStatus = await _authorizationService.AuthorizeAsync(
			currentContext.InitiatorContext,
			new SpaceResource( space ),
			SpaceOperations.Status,
			CancellationToken.None );

		if (!authorizationStatus.Succeeded) {
			// Unlike the 403 responses above, a failed check here goes through Challenge with the
			// current context.
			return Challenge( currentContext );
		}

		// Capabilities are evaluated for the caller on this space, and the builder combines them
		// with the space into the status DTO.
		var permissions = spaceCapabilitiesDiscoveryEvaluator.Evaluate( currentContext.InitiatorContext, space );

		var dto = SpaceStatusDtoBuilder.BuildDto( currentContext.Space, permissions );
		return Ok( dto );
	}
}
