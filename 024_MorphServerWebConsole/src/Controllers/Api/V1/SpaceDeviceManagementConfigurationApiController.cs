/*
 * Exposes a GET endpoint that returns the server's outgoing SSL client settings, wrapped in a
 * device management DTO. The caller must be allowed to view the status of the current space, and
 * the class-level service filter requires a space context. The settings are read from the settings
 * manager's current settings and converted by the outgoing SSL settings builder.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto.V1.DeviceManagementConfiguration;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
	[Route( "api/v1/space/{spaceid}/device-management-configuration" )]
	[ServiceFilter( typeof( RequireSpaceContextAttribute ) )]
	public class SpaceDeviceManagementConfigurationApiController : BaseApiController
	{
		readonly ICurrentContext _currentContext;
		readonly IAuthorizationService _authorizationService;
		readonly ISettingsManager _settingsManager;

		public SpaceDeviceManagementConfigurationApiController( ICurrentContext currentContext, IAuthorizationService authorizationService, ISettingsManager settingsManager )
		{
			_currentContext = currentContext;
			_authorizationService = authorizationService;
			_settingsManager = settingsManager;
		}

		/// <summary>
		/// Returns the device management configuration of the server.
		/// </summary>
		/// <returns>
		/// A <see cref="DeviceManagementConfigurationDto"/> with the outgoing SSL client settings.
		/// </returns>
		[HttpGet]
		[AllowNoLicenceAccess]
		public async Task<IActionResult> Get()
		{
			var space = _currentContext.Space;
			// The gate is status access on the space, yet the data returned comes from server-wide
			// settings rather than from the space. The check runs without a cancellation token.
			var authorizationResult = await _authorizationService.AuthorizeAsync( _currentContext.InitiatorContext, new SpaceResource( space ), SpaceOperations.Status, CancellationToken.None );
			if( !authorizationResult.Succeeded )
				return Challenge( _currentContext, "No space access" );

			var srvSettings = _settingsManager.CurrentSettings;

			var converted = new DeviceManagementConfigurationDto()
			{
				SslClientSettings = OutgoingSslSettingsDtoBuilder.ToClientSettingDto(srvSettings.OutgoingSsl)
			};

			return Ok( converted );
		}
	}
}
