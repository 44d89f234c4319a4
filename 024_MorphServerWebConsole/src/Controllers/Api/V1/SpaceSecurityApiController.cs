/*
 * Admin-only, space-scoped endpoints that check what a RunAs account can reach on disk and list
 * the RunAs accounts a space can pick from. The audit action resolves the account token to a
 * computing agent and uses that agent's file system for every check. It always audits the space's
 * public folder. It checks the web pages root only when web pages are configured, and the API
 * server base and endpoints folders only when an API server module exists for the space. Missing
 * or unreadable folders are gathered as readable error strings, kept per feature.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route( "api/v1/spaces/{spaceid}/security" )]
[AuthorizeAccessRoles( Policy = "AdminAccess" )]
public class SpaceSecurityApiController : BaseApiController {
	private readonly IRunAsAccountsManager _runAsAccountsManager;
	private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;

	public SpaceSecurityApiController(
		IRunAsAccountsManager runAsAccountsManager,
		IApiServerModulesOrchestrator apiServerModulesOrchestrator ) {
		_runAsAccountsManager = runAsAccountsManager;
		_apiServerModulesOrchestrator = apiServerModulesOrchestrator;
	}

	[HttpGet( "runasaccount/{runAsAccountStringToken}/audit" )]
	[ServiceFilter( typeof(RequireSpaceContextAttribute) )]
	public async Task<IActionResult> GetAccountAudit( [FromServices] ICurrentContext currentContext, string runAsAccountStringToken ) {
		try {
			var space = currentContext.Space;

			// The raw token from the route is parsed first. An unknown account ends the request
			// with a 404 that quotes the token as it was received.
			var runAsAccountRef = RunAsAccountRef.FromStringToken( runAsAccountStringToken );
			if (!_runAsAccountsManager.TryGetComputingAgent( runAsAccountRef, out var agent )) {
				return ErrorResponseBuilder.NotFound( $"RunAs account {runAsAccountStringToken} not found!" );
			}
			var fileSystem = agent.FileSystem;

			// Path.GetFullPath resolves a relative configured path against this process's current
			// directory, not the agent's.
			var publicFolder = Path.GetFullPath( space.SpaceSettings.PublicFolder );

			var publicFolderAudit = await fileSystem.AuditDirectoryAccessAsync(
				publicFolder,
				false );

			// The nullable folder variable is reused later for the API server base path.
			List<string> pagesAccessErrors = new();
			string? folder;
			if (space.SpaceFeatures.WebPages.IsConfigured) {
				folder = space.SpaceFeatures.WebPages.RootFolder.AsNullableString();
				// Existence is checked before auditing, so a missing folder yields one specific
				// error instead of an audit call.
				if (!await fileSystem.DirectoryExistsAsync( folder )) {
					pagesAccessErrors.Add( "WebPages folder does not exist" );
				}

				else {
					// A null CanRead becomes false through GetValueOrDefault, so an undetermined
					// read right is reported as an error.
					if (!(await fileSystem.AuditDirectoryAccessAsync( folder!, false )).CanRead.GetValueOrDefault()) {
						pagesAccessErrors.Add( "Worker cannot read WebPages folder" );
					}
				}
			}

			// The flag is set only when GetFor returns a value, and it drives HasApiServerEnabled
			// in the response.
			var hasApiServerEnabled = false;
			var apiServerFilesAccessErrors = new List<string>();
			var apiServerModule = _apiServerModulesOrchestrator.GetFor( space );
			if (apiServerModule.IsSome()) {
				hasApiServerEnabled = true;
				folder = apiServerModule.Value.Environment.Settings.EnvironmentBasePath;
				if (!await fileSystem.DirectoryExistsAsync( folder )) {
					apiServerFilesAccessErrors.Add( "API server base folder does not exist." );
				} else {
					if (!(await fileSystem.AuditDirectoryAccessAsync( folder, false )).CanRead.GetValueOrDefault()) {
						apiServerFilesAccessErrors.Add( "The worker cannot read the API server base folder." );
					}
				}

				// The endpoints folder is checked independently of the base folder, so both
				// folders can add errors in one response.
				var endpointsFolder = apiServerModule.Value.Environment.EndpointsLocationPath.value;
				if (!await fileSystem.DirectoryExistsAsync( endpointsFolder )) {
					apiServerFilesAccessErrors.Add( "API server .endpoints folder does not exist." );
				} else {
					if (!(await fileSystem.AuditDirectoryAccessAsync( endpointsFolder, false )).CanRead.GetValueOrDefault()) {
						apiServerFilesAccessErrors.Add( "The worker cannot read the API server .endpoints folder." );
					}
				}
			}

			// CanWebPagesBeHosted is true whenever web pages are not configured. When they are
			// configured, one entry such as "WebPages folder does not exist" makes it false.
			return Ok( new {
				CanReadPublicFolder = publicFolderAudit.CanRead.GetValueOrDefault(),
				IsWebPagesEnabled = space.SpaceFeatures.WebPages.IsConfigured,
				CanWebPagesBeHosted = !space.SpaceFeatures.WebPages.IsConfigured || !pagesAccessErrors.Any(),
				WebPagesFolderExistsSecurityErrors = pagesAccessErrors,
				PermissiveGroups = publicFolderAudit.PermissiveGroupNames,
				HasApiServerEnabled = hasApiServerEnabled,
				ApiServerFilesAccessErrors = apiServerFilesAccessErrors,
			} );
		} catch (Exception ex) {
			// Any exception, including one from token parsing or a file system audit, is returned
			// as a general error carrying only its message.
			return ErrorResponseBuilder.GeneralError( ex.Message );
		}
	}


	[HttpGet( "runasaccounts" )]
	[ServiceFilter( typeof(RequireSpaceContextAttribute) )]
	public IActionResult GetAvailableRunAsAccounts( [FromServices] ICurrentContext currentContext ) {
		var space = currentContext.Space;
		// The entries known to the manager come first, in the order GetAll returns them. A missing
		// selected account is appended last.
		var possibleAgents = _runAsAccountsManager.GetAll();

		var result = new RunAsAccountsListDto {
			Values = possibleAgents.Select( x => new RunAsAccountListItemDto {
				                                          DisplayName = x.ShortVisibleName,
				                                          RunAsAccountStringToken = x.RunAsAccountRef.ToStringToken(),
			                                          } )
			                       .ToList(),
		};

		//добавляем ошибку представления, если RunAs выбрал, а его нет
		if (possibleAgents.Select( x => x.RunAsAccountRef ).Contains( space.SpaceSecurity.RunAsAccountRef ) == false) {
			// With no agent to supply a visible name, the space's stored reference provides the
			// fallback name and token.
			result.Values.Add( new RunAsAccountListItemDto {
				                   DisplayName = space.SpaceSecurity.RunAsAccountRef.FallbackName,
				                   RunAsAccountStringToken = space.SpaceSecurity.RunAsAccountRef.ToStringToken(),
				                   Error = "Not found",
			                   } );
		}

		return Ok( result );
	}
}
