/*
 * Authenticates a request by an API key read from a named query parameter or a named header, as
 * the configured location says. The value is removed from the adapted request before it is
 * checked, and a header is put back with the value "<hidden>". When the value contains spaces,
 * only the last space-separated token is used as the key. The key is checked against the
 * credentials of the configured server space with no user name. A match yields an initiator
 * context named after the credential, built by the base class. Every other outcome is a Fail with
 * a reason, except an unknown key location, which throws.
 */
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors
{
    /// <summary>
    /// Executes <see cref="ApiKeysAuthentication"/>
    /// </summary>
    public class ApiKeysAuthenticationExecutor 
        : AuthenticationExecutorBase
        , IApiServerAuthenticationExecutor<ApiKeysAuthentication>
    {
        /// <summary>
        /// Supplies the credential set for each server space.
        /// </summary>
        private readonly IApiServerCredentialsService _apiServerCredentialsService;

        public ApiKeysAuthenticationExecutor(
            IApiServerCredentialsService apiServerCredentialsService,
            FSLogic.Interfaces.IInitiatorContextFactory initiatorContextFactory) : base(initiatorContextFactory)
        {
            _apiServerCredentialsService = apiServerCredentialsService;
        }

        public Task<FSharpResult<RequestIdentity, AuthenticationError>> ExecuteAsync(
            ApiServerContext context,
            ApiKeysAuthentication authentication,
            CancellationToken cancellationToken)
        {
            // A location type not handled below throws instead of returning a Fail.
            switch (authentication.ApiKeyLocation)
            {
                /////
                // url parameters
                case APIKeyLocation.UrlParameter p:
                {
                    // Removing the parameter takes the key out of the adapted request for later
                    // processing. Unlike the header case, no placeholder is put back.
                    if (context.AdaptedHttpRequest.Query.TryRemove(p.name, out StringValues query))
                    {
                        return ParseAndValidate(context, authentication, query);
                    }
                    return Fail($"No query parameter '{p.name}' in request");
                }
                /////
                // header parameters
                case APIKeyLocation.RequestHeader p:
                {
                    if (context.AdaptedHttpRequest.Headers.TryRemove(p.headerName, out StringValues headerValue))
                    {
                        // The header stays present but now carries only a placeholder instead of
                        // the key.
                        context.AdaptedHttpRequest.Headers.Set(p.headerName, "<hidden>");
                        return ParseAndValidate(context, authentication, headerValue);
                    }
                    return Fail($"No header '{p.headerName}' in request");
                }
                default:
                    throw new NotSupportedException("Not supported type of ApiKeyLocation");
            }
        }

        public Task<FSharpResult<RequestIdentity, AuthenticationError>> ParseAndValidate(
            ApiServerContext context,
            ApiKeysAuthentication authentication,
            StringValues keyValue)
        {
            // StringValues.ToString joins multiple values with commas, so a repeated header or
            // parameter becomes one string.
            var keyValue2 = keyValue.ToString();

            // Keeps the last token, so "Key abc123" becomes "abc123". An all-space value splits to
            // nothing, which gives null and fails the empty check below.
            if (keyValue2.Contains(" "))
                keyValue2 = keyValue2
                .Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)
                .LastOrDefault();

            if (string.IsNullOrWhiteSpace(keyValue2))
            {
                return Fail("api key value is empty string");
            }

            var service = _apiServerCredentialsService.GetForSpace(authentication.ServerSpace);

            // None means no user name takes part in the key check.
            if (service.TryApplyCredentialKey(keyValue2, FSharpOption<string>.None, out ApiServerCredential apiServerCredential))
            {
                // Records the caller as the matched credential's name.
                var initiatorContext = BuildInitiatorContext(context.AdaptedHttpRequest, InitiatorAuthentication.NewApiServerKey(apiServerCredential.Name));

                return Succeed(initiatorContext, apiServerCredential);
            }
            return Fail("Wrong api key value");
        }
    }
}
