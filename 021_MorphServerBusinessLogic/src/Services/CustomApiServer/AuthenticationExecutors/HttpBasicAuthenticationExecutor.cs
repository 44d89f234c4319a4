/*
 * Authenticates a request from its Authorization header. The header is removed and put back as
 * "<hidden>", and the value must be exactly two space-separated parts. The first part must match
 * the configured scheme, ignoring case, and the second must be Base64 of UTF-8 text in the form
 * name:secret. The name and secret are then checked against the credentials of the configured
 * server space. Each malformed step returns a Fail with its own reason, and only a credential
 * match returns Succeed.
 */
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors
{
    /// <summary>
    /// Executes <see cref="HttpBasicAuthentication"/>
    /// </summary>
    public class HttpBasicAuthenticationExecutor
        : AuthenticationExecutorBase
        , IApiServerAuthenticationExecutor<HttpBasicAuthentication>
    {
        private readonly IApiServerCredentialsService _apiServerCredentialsService;

        public HttpBasicAuthenticationExecutor(
            IApiServerCredentialsService apiServerCredentialsService,
            FSLogic.Interfaces.IInitiatorContextFactory initiatorContextFactory) : base(initiatorContextFactory)
        {
            _apiServerCredentialsService = apiServerCredentialsService;
        }

        public Task<FSharpResult<RequestIdentity, AuthenticationError>> ExecuteAsync(
            ApiServerContext context,
            HttpBasicAuthentication authentication,
            CancellationToken cancellationToken)
        {
            // With no header there is nothing to hide, so this fails at once.
            if (!context.AdaptedHttpRequest.Headers.TryRemove("Authorization", out StringValues headerValue))
            {
                return Fail("No header 'Authorization' in request");
            }
            // The original value stays in headerValue for parsing, while the request keeps only a
            // placeholder.
            context.AdaptedHttpRequest.Headers.Set("Authorization", "<hidden>");

            var headerValue2 = headerValue.ToString();

            if (string.IsNullOrWhiteSpace(headerValue2))
            {
                return Fail("Wrong 'Authorization' header value");
            }

            // "Basic <token>" gives two parts. A bare scheme or extra tokens give another count
            // and fail below.
            var headerParts = headerValue2.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            if (headerParts.Length != 2)
            {
                return Fail("Wrong 'Authorization' header value");
            }

            // Case-insensitive, so "basic" matches a configured "Basic".
            if (!String.Equals(headerParts[0], authentication.AuthSchemeString.Value, StringComparison.InvariantCultureIgnoreCase))
            {
                return Fail("Auth Scheme mismatch");
            }

            string nameAndPassDecoded;
            try
            {
                // Invalid Base64 makes FromBase64String throw a FormatException. The catch turns
                // any decoding exception into a Fail.
                byte[] decodedBytes = Convert.FromBase64String(headerParts[1]);
                nameAndPassDecoded = Encoding.UTF8.GetString(decodedBytes);
            }
            catch (Exception)
            {
                return Fail("Base64 decoding failure");
            }

            // Splits on every colon, so neither part may contain one: "a:b:c" gives three parts
            // and is rejected, and "a:" gives an empty secret.
            var splittedNameAndPass = nameAndPassDecoded.Split(':');

            if (splittedNameAndPass.Length != 2)
            {
                return Fail("Wrong name:pass value");
            }

            var name = splittedNameAndPass[0];
            var passwordBase64 = splittedNameAndPass[1];

            var service = _apiServerCredentialsService.GetForSpace(authentication.ServerSpace);

            // Unlike API-key authentication, the decoded name is passed together with the key.
            if (service.TryApplyCredentialKey(passwordBase64, name, out ApiServerCredential apiServerCredential))
            {
                var initiatorContext = BuildInitiatorContext(context.AdaptedHttpRequest, InitiatorAuthentication.NewApiServerKey(apiServerCredential.Name));

                return Succeed(initiatorContext, apiServerCredential);
            }

            // Uses the same message as API-key authentication when the credential check fails.
            return Fail("Wrong api key value");
        }
    }
}
