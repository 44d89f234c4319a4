using System.Diagnostics;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Filters;

/// <summary>
/// Records how long the action took and its status for the tracked feature.
/// </summary>
[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public class TrackRecentSectionAttribute : Attribute, IAsyncActionFilter, IOrderedFilter
{
    private readonly TrackedFeature _tracked;

    public TrackRecentSectionAttribute( TrackedFeature tracked )
    {
        _tracked = tracked;
    }

    public async Task OnActionExecutionAsync( ActionExecutingContext context, ActionExecutionDelegate next )
    {
        // Services are resolved from the request scope because the attribute instance itself is
        // not scoped.
        var currentContext = context.HttpContext.RequestServices.GetRequiredService<ICurrentContext>();
        var tracker = context.HttpContext.RequestServices.GetRequiredService<ISectionUsageTracker>();
        var stopwatch = Stopwatch.StartNew();

        var executedContext = await next();

        // A thrown exception is recorded as 500 because the response status is not yet set then;
        // the result has not run yet either, so its own status (a 403 of a refusal) is read from it.
        int statusCode = executedContext.Exception == null ? (executedContext.Result as IStatusCodeActionResult)?.StatusCode ?? executedContext.HttpContext.Response.StatusCode : 500;
        var feature = _tracked;
        var initiatorContext = currentContext.InitiatorContext;
        // Anonymous requests are not recorded.
        if ( initiatorContext != null )
        {
            await tracker.RecordFeatureActivityAsync( initiatorContext, currentContext.Space, feature, stopwatch.Elapsed, statusCode );
        }
    }

    /// <summary>
    /// High order puts it outermost, so the time covers the inner action filters as well.
    /// </summary>
    public int Order => 1000;
}
