/*
 * Extension methods that add the web console's own middleware to the request pipeline, one
 * UseMiddleware call each; the order in which startup calls them is the order in which the
 * middleware run.
 */
using System.Collections.Immutable;
using Microsoft.AspNetCore.Builder;
using Morph.Server.WebConsole.Middleware;

namespace Morph.Server.WebConsole.Extensions;

public static class AppBuilderExtensions
{
    public static IApplicationBuilder UseStopPageMiddleware( this IApplicationBuilder app )
    {
        return app.UseMiddleware<StopPageMiddleware>();
    }

    public static IApplicationBuilder UseStopPageApiMiddleware( this IApplicationBuilder app )
    {
        return app.UseMiddleware<StopPageApiMiddleware>();
    }

    public static IApplicationBuilder UseRequestRewriteMiddleware( this IApplicationBuilder app )
    {
        return app.UseMiddleware<CustomizationRequestRewrite>();
    }

    public static IApplicationBuilder UseSignlRCors( this IApplicationBuilder app )
    {
        return app.UseMiddleware<SignalRCors>();
    }

    public static IApplicationBuilder UseHeaderRemover( this IApplicationBuilder builder, params string[] headersToRemove )
    {
        // The header names are copied into an immutable list, which UseMiddleware passes as an
        // extra constructor argument to HeaderRemoverMiddleware.
        return builder.UseMiddleware<HeaderRemoverMiddleware>( headersToRemove.ToImmutableList() );
    }
}
