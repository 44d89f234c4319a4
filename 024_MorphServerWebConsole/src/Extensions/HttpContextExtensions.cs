/*
 * Helpers over the ASP.NET Core request: deciding whether a connection is local, capturing request
 * details (both IP addresses, locality and headers) and building action URLs that carry over the
 * current query string. Every IsLocal overload funnels into the ConnectionInfo version, which
 * treats "::1" the same as a missing address.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.WebConsole.Extensions;

public static class HttpContextExtensions
{
    public const string NullIPv6 = "::1";

    public static bool IsLocal( this ConnectionInfo conn )
    {
        if ( !IsSet( conn.RemoteIpAddress ) )
        {
            return true;
        }

        if ( IsSet( conn.LocalIpAddress ) )
        {
            return conn.RemoteIpAddress.Equals( conn.LocalIpAddress );
        }

        return IsLoopback( conn.RemoteIpAddress );
    }

    public static bool IsLocal( this HttpContext ctx )
    {
        return IsLocal( ctx.Connection );
    }

    public static HttpRequestDetails GetRequestDetails( this HttpContext ctx )
    {
        var headers = ctx.Request.Headers;
        return new HttpRequestDetails( ctx.Connection.RemoteIpAddress, ctx.Connection.LocalIpAddress, IsLocal( ctx ), headers );
    }

    public static HttpRequestDetails GetRequestDetailsAsWebUser( this HttpContext ctx )
    {
        var headers = ctx.Request.Headers;
        // OverrideAsWebUser gets the live request header collection, so anything it changes stays
        // on the request for later stages as well.
        RequestInitiatorTypeEvaluator.OverrideAsWebUser( headers );
        return new HttpRequestDetails( ctx.Connection.RemoteIpAddress, ctx.Connection.LocalIpAddress, IsLocal( ctx ), headers );
    }

    public static bool IsLocal( this HttpRequest req )
    {
        return IsLocal( req.HttpContext );
    }

    public static bool IsSet( this IPAddress address )
    {
        return address != null && address.ToString() != NullIPv6;
    }

    public static bool IsLoopback( this IPAddress address )
    {
        return IPAddress.IsLoopback( address );
    }

    /// <summary>
    /// Overrides win: overrides { page = 2 } with query ?page=1&amp;sort=name yield page=2 and
    /// sort=name.
    /// </summary>
    public static string ActionWithQuery( this IUrlHelper url, string action, object? overrides = null )
    {
        var routeValues = new RouteValueDictionary( overrides );
        var query = url.ActionContext.HttpContext.Request.Query;

        foreach ( string key in query.Keys )
        {
            if ( !routeValues.ContainsKey( key ) )
            {
                routeValues[key] = query[key];
            }
        }

        return url.Action( action, routeValues );
    }
}
