/*
 * Action filter that short-circuits with a bad-arguments response built from ModelState when
 * binding or validation failed, unless an IgnoreValidationAttribute is among the action's filters.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Filters;

public class ModelStateValidationFilter : ActionFilterAttribute, IOrderedFilter
{
    public override void OnActionExecuting( ActionExecutingContext context )
    {
        if ( !context.ModelState.IsValid )
        {
            if ( context.Filters.FirstOrDefault( x => x is IgnoreValidationAttribute ) == null )
            {
                context.Result = ErrorResponseBuilder.BadArguments( context.ModelState, null );
            }
        }

        base.OnActionExecuting( context );
    }

    int IOrderedFilter.Order => FiltersOrder.ModelStateValidation;
}
