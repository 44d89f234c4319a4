/*
 * Action filter that, before each action, fills CurrentContext with the server space named by the
 * spaceid route value and then with the initiator context from HttpContext.Items. The space is
 * looked up first, so an unknown space stops the request before the initiator context is set.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public sealed class RequireSpaceContextAttribute : ActionFilterAttribute
{
    private readonly ICurrentContext currentContext;
    private readonly ISpacesManager spacesManager;

    public RequireSpaceContextAttribute( ICurrentContext currentContext, ISpacesManager spacesManager )
    {
        this.currentContext = currentContext;
        this.spacesManager = spacesManager;
    }

    public override void OnActionExecuting( ActionExecutingContext context )
    {
        if ( currentContext is CurrentContext current )
        {
            string? spaceId = context.RouteData.Values["spaceid"] as string;

            // Without a spaceid, only User-Agent exactly "MorphServerApiClient/0.1" falls back to
            // the default space; other clients on routes without {spaceid} run with no space set,
            // but still get the initiator context.
            if ( spaceId == null
                 && context.HttpContext.Request.Headers.TryGetValue( "User-Agent", out var userAgent )
                 && userAgent.ToString() == "MorphServerApiClient/0.1" )
            {
                spaceId = SpacesManager.DefaultSpaceName;
            }

            if ( spaceId != null )
            {
                IServerSpace space = spacesManager.GetSpace( spaceId );
                if ( space == null )
                {
                    // Surfaces as 404 through WebErrorFilterAttribute.
                    throw new ApiNotFoundException( $"Space '{spaceId}' not found" );
                }

                current.SetServerSpace( space );
            }

            var initiatorContext = (InitiatorContext)context.HttpContext.Items["InitiatorContext"];
            current.SetInitiatorContext( initiatorContext );
            return;
        }

        throw new ApiNotFoundException( "currentContext object has type different from CurrentContext" );
    }
}
