/*
 * Async action filter that answers 426 Upgrade Required to clients that
 * ClientSupportedFeaturesBuilder classes as shared-connectors SP2-incompatible, unless they are
 * also classed as legacy or V6. The action runs only when next is awaited; otherwise the result
 * set here is sent instead.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public sealed class ForbidSp2IncompatibleWriteClientsAttribute : Attribute, IAsyncActionFilter, IOrderedFilter
{
    public async Task OnActionExecutionAsync( ActionExecutingContext context, ActionExecutionDelegate next )
    {
        if ( SkipCheck( context ) )
        {
            await next();
            return;
        }

        var headers = context.HttpContext.Request.Headers;

        // Any one of the three tests lets the request through, so only a client that is
        // SP2-incompatible and neither legacy nor V6 reaches the rejection.
        if ( ClientSupportedFeaturesBuilder.IsSharedConnectorsLegacyClient( headers )
             || ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client( headers )
             || !ClientSupportedFeaturesBuilder.IsSharedConnectorsSp2IncompatibleClient( headers ) )
        {
            await next();
            return;
        }

        var result = ErrorResponseBuilder.Forbidden( "Update application to the latest version to modify connectors on the Hub repository." );
        // Forbidden builds a 403 result; its status is overwritten with 426 so the client can tell
        // that an upgrade is needed.
        result.StatusCode = StatusCodes.Status426UpgradeRequired;
        context.Result = result;
    }

    private static bool SkipCheck( ActionExecutingContext context )
    {
        // Endpoint metadata holds attributes from both the controller class and the action method,
        // so this check also sees a class-level exemption that the method-attribute test below
        // would miss.
        if ( context.ActionDescriptor.EndpointMetadata?.OfType<AllowSp2IncompatibleAccessAttribute>().Any() ?? false )
        {
            return true;
        }

        return context.ActionDescriptor is ControllerActionDescriptor descriptor
               && descriptor.MethodInfo.GetCustomAttributes( typeof( AllowSp2IncompatibleAccessAttribute ), true ).Length != 0;
    }

    int IOrderedFilter.Order => FiltersOrder.ForbidSp2IncompatibleWriteClient;
}
