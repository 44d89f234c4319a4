using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors
{
    /// <summary>
    /// Executes <see cref="AnonymousAuthentication"/>: the request keeps the anonymous initiator the
    /// engine gave it, with no API credential.
    /// </summary>
    public class AnonymousAuthenticationExecutor : IApiServerAuthenticationExecutor<AnonymousAuthentication>
    {
        public Task<FSharpResult<RequestIdentity, AuthenticationError>> ExecuteAsync(ApiServerContext context,
            AnonymousAuthentication authentication, CancellationToken cancellationToken) =>
            Task.FromResult(FSharpResult<RequestIdentity, AuthenticationError>.NewOk(
                new RequestIdentity(context.InitiatorContext, FSharpOption<ApiServerCredential>.None)));
    }
}
