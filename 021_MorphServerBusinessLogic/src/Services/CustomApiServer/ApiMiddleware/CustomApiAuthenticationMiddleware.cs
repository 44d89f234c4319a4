/*
 * Authenticates a custom API request with an authenticator built from the server space, the
 * environment's authentication mode and the caller's claims principal. On failure it returns a
 * challenge result carrying the authenticator's scheme string, and the pipeline uses that as the
 * response. On success it swaps in the authenticated initiator and returns the context, which is
 * not an action result, so later middlewares keep processing.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;

public class CustomApiAuthenticationMiddleware(IAuthenticationFactory authenticationFactory) : ICustomApiServerMiddleware {
   private readonly IAuthenticationFactory _authenticationFactory = authenticationFactory;
   public int Order => CustomApiServerMiddlewareOrder.CustomApiAuthenticationMiddleware;

   public async Task<object?> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken) {
      var authentication =
         _authenticationFactory.Build(context.ServerSpace, context.EnvironmentSettings.AuthenticationMode,
            context.ClaimsPrincipal);

      var maybeRequestIdentity = await authentication.AuthenticateAsync(context, cancellationToken);
      if (maybeRequestIdentity.IsError) {
         return new ChallengeActionResult(authentication.AuthSchemeString);
      }

      var requestIdentity = maybeRequestIdentity.ResultValue;
      context.ChangeInitiatorContext(requestIdentity.InitiatorContext);

      return context;
   }

   /// <summary>
   /// Authentication still runs when an earlier middleware has already chosen a result, but its
   /// outcome is discarded and the initiator context stays unchanged.
   /// </summary>
   public async Task BypassRequestAsync(ApiServerContext context, CancellationToken cancellationToken) {
      var authentication =
         _authenticationFactory.Build(context.ServerSpace, context.EnvironmentSettings.AuthenticationMode,
            context.ClaimsPrincipal);
      _ = await authentication.AuthenticateAsync(context, cancellationToken);
   }
}
