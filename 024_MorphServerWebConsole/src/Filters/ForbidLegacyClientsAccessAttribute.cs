/*
 * Resource filter that answers 403 when the User-Agent is exactly "MorphServerApiClient/next" and
 * ClientSupportedFeaturesBuilder.IsSharedConnectorsLegacyClient accepts the headers; any other
 * request passes untouched.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public class ForbidLegacyClientsAccessAttribute : Attribute, IResourceFilter, IOrderedFilter
{
    public void OnResourceExecuting( ResourceExecutingContext context )
    {
        if ( SkipCheck( context ) )
        {
            return;
        }

        var headers = context.HttpContext.Request.Headers;
        if ( headers.TryGetValue( "User-Agent", out var userAgent )
             && userAgent.ToString() == "MorphServerApiClient/next"
             && ClientSupportedFeaturesBuilder.IsSharedConnectorsLegacyClient( headers ) )
        {
            context.Result = ErrorResponseBuilder.Forbidden( "Versions prior to 5.0 are not supported." );
        }
    }

    public void OnResourceExecuted( ResourceExecutedContext context )
    {
    }

    /// <summary>
    /// Only the action method's attributes are read, so AllowLegacyClientAccessAttribute on a
    /// controller class does not skip the check; the inherit flag also counts the attribute on an
    /// overridden base method.
    /// </summary>
    private bool SkipCheck( ResourceExecutingContext context )
    {
        return context.ActionDescriptor is ControllerActionDescriptor descriptor
               && descriptor.MethodInfo.GetCustomAttributes( typeof( AllowLegacyClientAccessAttribute ), true ).Length != 0;
    }

    int IOrderedFilter.Order => FiltersOrder.ForbidLegacyClient;
}
