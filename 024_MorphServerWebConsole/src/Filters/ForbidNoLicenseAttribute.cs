/*
 * Resource filter that blocks actions while the cached license status is invalid, unless the
 * action method carries AllowNoLicenceAccessAttribute. Browsers are redirected to the StatusCode
 * controller's Error action with id 403, and other clients get a 403 error response. It runs at
 * order 7 among ordered filters.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public class ForbidNoLicenseAttribute : Attribute, IResourceFilter, IOrderedFilter
{
    private readonly ICachedLicenseManager _cachedLicenseManager;

    public ForbidNoLicenseAttribute( ICachedLicenseManager cachedLicenseManager )
    {
        _cachedLicenseManager = cachedLicenseManager;
    }

    public void OnResourceExecuting( ResourceExecutingContext context )
    {
        // The skip test comes first, so the license manager is not queried for exempt actions.
        if ( SkipLicenseCheck( context ) || _cachedLicenseManager.CurrentLicenseStatus().IsValid )
        {
            return;
        }

        bool acceptsHtml = false;
        // Only the first Accept value is checked: "text/html,application/xhtml+xml" counts as a
        // browser, while "application/json" or a missing header gets the 403 body.
        if ( context.HttpContext.Request.Headers.TryGetValue( "Accept", out var accept )
             && accept.Count > 0
             && accept[0].Contains( "text/html" ) )
        {
            acceptsHtml = true;
        }

        if ( !acceptsHtml )
        {
            context.Result = ErrorResponseBuilder.Forbidden( "Accessing to endpoint requires a valid server license. " );
            return;
        }

        context.Result = new RedirectToActionResult( "Error", "StatusCode", new { id = 403 } );
    }

    public void OnResourceExecuted( ResourceExecutedContext context )
    {
    }

    private bool SkipLicenseCheck( ResourceExecutingContext context )
    {
        return context.ActionDescriptor is ControllerActionDescriptor descriptor
               && descriptor.MethodInfo.GetCustomAttributes( typeof( AllowNoLicenceAccessAttribute ), true ).Length != 0;
    }

    int IOrderedFilter.Order => 7;
}
