using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications
{
    /// <summary>
    /// An authentication of a request: it runs the executor registered for its own kind.
    /// </summary>
    public abstract class ApiServerAuthenticationBase<TAuthentication> : IAuthentication
        where TAuthentication : ApiServerAuthenticationBase<TAuthentication>
    {
        public abstract FSharpOption<string> AuthSchemeString { get; }

        public Task<FSharpResult<RequestIdentity, AuthenticationError>> AuthenticateAsync(ApiServerContext context, CancellationToken cancellationToken) =>
            context.Services.GetRequiredService<IApiServerAuthenticationExecutor<TAuthentication>>()
                .ExecuteAsync(context, (TAuthentication)this, cancellationToken);
    }

    /// <summary>
    /// The environment asks for no authentication.
    /// </summary>
    public sealed class AnonymousAuthentication : ApiServerAuthenticationBase<AnonymousAuthentication>
    {
        public override FSharpOption<string> AuthSchemeString => FSharpOption<string>.None;
    }

    /// <summary>
    /// An API key of the space, in a query parameter or a header.
    /// </summary>
    public sealed class ApiKeysAuthentication : ApiServerAuthenticationBase<ApiKeysAuthentication>
    {
        public ApiKeysAuthentication(IServerSpace serverSpace, APIKeyLocation apiKeyLocation)
        {
            ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
            ApiKeyLocation = apiKeyLocation ?? throw new ArgumentNullException(nameof(apiKeyLocation));
        }

        public IServerSpace ServerSpace { get; }

        public APIKeyLocation ApiKeyLocation { get; }

        public override FSharpOption<string> AuthSchemeString => FSharpOption<string>.None;
    }

    /// <summary>
    /// HTTP Basic: the key name and an API key of the space as user name and password.
    /// </summary>
    public sealed class HttpBasicAuthentication : ApiServerAuthenticationBase<HttpBasicAuthentication>
    {
        public HttpBasicAuthentication(IServerSpace serverSpace)
        {
            ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
        }

        public IServerSpace ServerSpace { get; }

        public override FSharpOption<string> AuthSchemeString => FSharpOption<string>.Some("Basic");
    }

    /// <summary>
    /// The Windows user the host authenticated (NTLM or Negotiate).
    /// </summary>
    public sealed class WindowsIdentityAuthentication : ApiServerAuthenticationBase<WindowsIdentityAuthentication>
    {
        public WindowsIdentityAuthentication(ClaimsPrincipal claimsPrincipal)
        {
            ClaimsPrincipal = claimsPrincipal;
        }

        public ClaimsPrincipal ClaimsPrincipal { get; }

        public override FSharpOption<string> AuthSchemeString => FSharpOption<string>.Some("Negotiate");
    }

    /// <summary>
    /// Picks the authentication the environment's authentication mode names.
    /// </summary>
    public sealed class AuthenticationFactory : IAuthenticationFactory
    {
        public IAuthentication Build(IServerSpace serverSpace, AuthenticationMode authenticationMode, ClaimsPrincipal claimsPrincipal)
        {
            if (authenticationMode == null) throw new ArgumentNullException(nameof(authenticationMode));
            return authenticationMode switch
            {
                AuthenticationMode.APIKeys keys => new ApiKeysAuthentication(serverSpace, keys.location),
                _ when authenticationMode.IsHttpBasic => new HttpBasicAuthentication(serverSpace),
                _ when authenticationMode.IsWindowsIdentity => new WindowsIdentityAuthentication(claimsPrincipal),
                _ when authenticationMode.IsNone => new AnonymousAuthentication(),
                _ => throw new NotSupportedException("Not supported authentication mode " + authenticationMode)
            };
        }
    }
}
