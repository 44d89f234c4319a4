/*
 * Serves the agent catalog over HTTP: published agents, a single agent by key, stream properties
 * and input fields, agent files, runnable instances, cache clearing and catalog sources. Each
 * action that does work casts Services.ClientAsyncApiService to AsyncApiService and calls it, so
 * that action throws InvalidCastException if another implementation is supplied. The two
 * class-level routes make every endpoint reachable both under "api/" and under
 * "api/spaces/{spaceid}". Lookups that can come back empty turn a null result into 404, and the
 * initiator-side cache clear uses the injected initiator context to allow only administrators.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Morph.Server.BusinessLogic.AgentSdk;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Models.ClientSdkAsyncApi;
using Morph.Server.BusinessLogic.Services.Apps;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.Api;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Catalog;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Services.Localization;
using Morph.Server.WebConsole.Services.SharedMemory;

namespace Morph.Server.WebConsole.Controllers
{
    [Route( "api/" )]
    [Route( "api/spaces/{spaceid}" )]
    public class AgentsCatalogController : BaseController
    {
        /// <summary>
        /// Supplies the initiator context and the logged-in user for the administrator check in
        /// ClearAgentCacheAsync.
        /// </summary>
        private  readonly     ICurrentInitiatorContext _currentContext;      

        public AgentsCatalogController( ICurrentInitiatorContext currentContext, 
                                        FileExtensionContentTypeProvider mimeTypeProvider ) : base( mimeTypeProvider )
        {
            _currentContext = currentContext;
        }


        [HttpGet( "initiator/catalog/agents" )]        
        [ProducesResponseType( 200, Type = typeof( List<ClientAgentPresentation> ) )]
        public ClientAgentPresentation[] GetPublishedAgents()
        {
            return ((AsyncApiService)Services.ClientAsyncApiService).GetPublishedAgents();
        }

        [HttpGet( "initiator/catalog/agents/{key}" )]
        [ProducesResponseType( 200, Type = typeof( ClientAgentPresentation ) )]
        public async Task<IActionResult> GetPublishedAgentByKey( string key )
        {
            var res = await ((AsyncApiService)Services.ClientAsyncApiService).GetPublishedAgentByKeyAsync( key );

            // A missing agent comes back as null and becomes 404; a found one is returned with
            // 200.
            if ( res is null )
            {
                return NotFound();
            }

            return Ok( res );
        }


        [HttpGet( "initiator/catalog/agents/{key}/streams/{streamId}/properties" )]
        [ProducesResponseType( 200, Type = typeof( ClientAgentPresentation ) )]
        public async Task<IActionResult> GetAgentProperties( string key, string streamId, CancellationToken cancellationToken )
        {
            // The key selects the agent and streamId the stream, and the request's cancellation
            // token is forwarded to the service.
            var res = await ((AsyncApiService)Services.ClientAsyncApiService).GetAgentPropertiesAsync( key, streamId, cancellationToken );

            if ( res is null )
            {
                return NotFound();
            }

            return Ok( res );
        }

        [HttpGet( "initiator/catalog/agents/{key}/streams/{streamId}/fields" )]
        [ProducesResponseType( 200, Type = typeof( InputsToAgentMessage ) )]
        public async Task<IActionResult> GetStreamFields( string key, string streamId, CancellationToken cancellationToken )
        {
            var res = await ((AsyncApiService)Services.ClientAsyncApiService).GetAgentInputsAsync( key, streamId,  cancellationToken );
            return Ok( res );
        }


        /// <summary>
        /// AllowNoLicenceAccess makes ForbidNoLicenseAttribute skip its license check here, and the
        /// catch-all {**path} takes the rest of the URL with its slashes, so
        /// ".../agents/files/abc/img/icon.png" gives key "abc" and path "img/icon.png".
        /// </summary>
        [AllowNoLicenceAccess]
        [HttpGet( "initiator/catalog/agents/files/{key}/{**path}" )]
        public async Task<IActionResult> GetAgentFile( string key, string path, CancellationToken token )
        {
            var res = await ((AsyncApiService)Services.ClientAsyncApiService).GetAgentFileAsync( key, path,  cancellationToken : token );
            // The service returns a stream with its MIME type; File wraps them in a
            // FileStreamResult, which disposes the stream once the response is written.
            return File( res.stream, res.mime );
        }


        [HttpGet( "initiator/catalog/agents/{key}/getinstances" )]
        [ProducesResponseType( 200, Type = typeof( List<ClientAgentPresentation> ) )]
        public ClientAgentPresentation[] GetRunnableAgents( string key )
        {
            return ((AsyncApiService)Services.ClientAsyncApiService).GetRunnableAgentsInstances( key );
        }


        [HttpDelete( "admin/agents/cache/all" ) ]
        public Task<IActionResult> ClearAgentCache()
        {
            return Task.FromResult< IActionResult >( BadRequest( "Not implemented right now just call server restart or call hub." ) );
        }

        [AllowNoLicenceAccess]
        [HttpDelete( "initiator/agents/cache/all" ) ]
        public async Task<IActionResult> ClearAgentCacheAsync()
        {
            // With no initiator context the caller counts as non-administrator, so
            // GetLoggedInUserAsync is awaited only when a context exists.
            bool isAdministrator = _currentContext.InitiatorContext is null ? false : (await this._currentContext.GetLoggedInUserAsync()).IsAdministrator;
            if ( isAdministrator )
            {
                ((AsyncApiService)Services.ClientAsyncApiService).ClearAgentCache();
                return NoContent();
            }
            else
            {
                // Forbid with no arguments uses the default forbid scheme.
                return Forbid();
            }
        }



        [HttpGet( "admin/agents/catalog/sources" )]
        [ProducesResponseType( 200, Type = typeof( SourceDescriptor[] ) )]
        public Task<IActionResult> GetCatalogSources()
        {
            // The synchronous result is wrapped in an already completed task to fit the
            // Task<IActionResult> signature.
            return Task.FromResult<IActionResult>(Ok( ((AsyncApiService)Services.ClientAsyncApiService).GetCatalogSources() ));
        }

        [HttpPost( "admin/agents/catalog/sources" )]
        public Task<IActionResult> PutCatalogSources( SourceDescriptor[] sources )
        {
            return Task.FromResult< IActionResult >( BadRequest( "Not implemented options are: local dir path from env vars or Hub url." ) );
        }


        [HttpPost( "admin/agents/catalog/refresh" ) ]
        public Task<IActionResult> RefreshCatalog( )
        {
            ((AsyncApiService)Services.ClientAsyncApiService).RefreshCatalog();
            // The 200 is returned only after RefreshCatalog has returned, so an exception from it
            // surfaces from this action.
            return Task.FromResult<IActionResult>( Ok() );
        }
    }
}
