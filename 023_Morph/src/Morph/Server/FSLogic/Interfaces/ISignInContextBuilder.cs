/*
 * Declares two ways to build a sign-in context for a scope: from captured HTTP request details, or
 * from a bare client IP address.
 */
using System.Net;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISignInContextBuilder
{
    SignInContext FromHttpRequestDetails(HttpRequestDetails httpRequestDetails, SignInScopes signInScope);

    SignInContext FromExternalSource(IPAddress clientIp, SignInScopes signInScope);
}
