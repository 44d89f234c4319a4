/*
 * Serves a GET endpoint that returns the current space's catalog environment as a DTO, once the
 * caller is allowed to retrieve that environment. The space and caller come from the injected
 * current context. The DTO builder is resolved per request and given the space's aggregated
 * feature state. When authorization fails, a space whose data catalog feature is off gets its own
 * forbidden message, and other cases fall through to the base challenge behaviour.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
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
			// The null-forgiving operator treats the space as present. The action relies on the
			// context carrying a space for this route and makes no check of its own.
			var space = _currentContext.Space!;
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ),
				CatalogOperations.RetrieveEnvironment, cancellationToken );
			// A failed check ends the request here, before any feature state is read or any DTO is
			// built.
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext );

			// The aggregated state is fetched only after authorization passes, then handed to the
			// builder with the space and the caller.
			var aggregatedState = _aggregatedSpaceFeatureStateService.GetForSpace( space );
			CatalogEnvironmentDto dto = await catalogEnvironmentDtoBuilder.ToDto( _currentContext.InitiatorContext, space,
				aggregatedState, cancellationToken );
			return Ok( dto );
		}

		protected override IActionResult AuthorizationChallengeResponse( ICurrentContext currentContext, AuthorizationResult authorizationResult, string defaultForbiddenMessage )
		{
			// This test runs before the base response, so a space with the catalog turned off
			// always gets this message, whatever the reason authorization failed.
			if( !currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled )
				return Helper.ErrorResponseBuilder.Forbidden( "Catalog is disabled." );

			return base.AuthorizationChallengeResponse( currentContext, authorizationResult, defaultForbiddenMessage );
		}
	}
}
