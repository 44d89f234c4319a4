/*
 * Gathers an optional proto identity, the remote IP address and the request headers from an HTTP
 * request into one HttpRequestDetails value.
 */
using System.Collections.Immutable;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Models;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.Authentication
{
    public static class RequestDetailsExtractorExtension
    {
        public static HttpRequestDetails ExtractRequestDetails(this HttpContext httpContext)
        {
            // ?? binds tighter than ?:, so a null Identity counts as unauthenticated and yields
            // None. Only an authenticated user's GetProtoIdentity result is wrapped with
            // SomeIfNotNull.
            var protoIdentity = httpContext.User.Identity?.IsAuthenticated ?? false ? 
                                        httpContext.User.GetProtoIdentity().SomeIfNotNull() : FSharpOption<ProtoIdentity>.None;

            var httpRequestDetails = new HttpRequestDetails(
                protoIdentity,
                httpContext.Connection.RemoteIpAddress,
                httpContext.Request.Headers);

            return httpRequestDetails;
        }
    }
}
