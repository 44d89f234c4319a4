/*
 * Declares an executor that authenticates a request for one kind of authentication.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors;
public interface IApiServerAuthenticationExecutor<in TAuthentication>
    where TAuthentication : IAuthentication
{
    /// <summary>
    /// The F# result holds either the request identity or an authentication error, and the in
    /// modifier on the authentication type makes the executor contravariant.
    /// </summary>
    Task<FSharpResult<RequestIdentity, AuthenticationError>> ExecuteAsync (ApiServerContext context, TAuthentication authentication, CancellationToken cancellationToken);
}
