/*
 * Action filter that copies the InitiatorContext stored in HttpContext.Items into the
 * CurrentInitiatorContext before the action runs. Any other ICurrentInitiatorContext
 * implementation makes it throw ApiNotFoundException, which WebErrorFilterAttribute turns into
 * 404.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public sealed class RequireInitiatorContextAttribute : ActionFilterAttribute
{
    private readonly ICurrentInitiatorContext _currentContext;

    public RequireInitiatorContextAttribute( ICurrentInitiatorContext currentContext )
    {
        _currentContext = currentContext;
    }

    public override void OnActionExecuting( ActionExecutingContext context )
    {
        if ( _currentContext is CurrentInitiatorContext currentInitiatorContext )
        {
            // A missing item gives null, which is stored as it is; an item of another type makes
            // the cast throw.
            var initiatorContext = (InitiatorContext)context.HttpContext.Items["InitiatorContext"];
            currentInitiatorContext.SetInitiatorContext( initiatorContext );
            return;
        }

        throw new ApiNotFoundException( "currentContext object has type different from CurrentContext" );
    }
}
