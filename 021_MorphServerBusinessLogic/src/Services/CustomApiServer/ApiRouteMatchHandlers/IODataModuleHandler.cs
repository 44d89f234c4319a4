/*
 * Declares the two module-level OData responses that need no endpoint, the metadata document and
 * the service document, each returned as an action result.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public interface IODataModuleHandler
{
    Task<IApiServerActionResult> HandleMetadataAsync (ApiServerContext context, CancellationToken cancellationToken);
    Task<IApiServerActionResult> HandleServiceDocumentAsync (ApiServerContext context, CancellationToken cancellationToken);
}
