/*
 * Authenticates against a Qlik Sense server and returns an API client that carries the resulting
 * session cookies. AuthorizeAsync checks its arguments, runs AutheticateAsync once, and gives the
 * client a callback that repeats the same authentication when the session expires.
 * AutheticateAsync builds a cookie-aware handler that uses either the Windows default credentials
 * or a credential cache for NTLM and Negotiate, then requests the server's /hub page. On a 401 it
 * repeats the request, and on a 200 without cookies it posts a login form. Success is judged only
 * by whether any cookie for the server endpoint ended up in the container.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Exceptions;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.RestApi
{
    public static class QlikAuthorizationBroker
    {
        public static async Task<IQlikApiClient> AuthorizeAsync(QlikSenseConnectionOptions qlikSenseConnectionOptions, QlikNTLMCredentials qlikCredentials,
            CancellationToken cancellationToken)
        {
            if (qlikSenseConnectionOptions == null) throw new ArgumentNullException(nameof(qlikSenseConnectionOptions));
            if (qlikCredentials == null) throw new ArgumentNullException(nameof(qlikCredentials));

            var qlikSession = await AutheticateAsync(qlikSenseConnectionOptions, qlikCredentials, cancellationToken);

            // The callback captures the original options and credentials, so each expiry runs a
            // full new login and yields a new session with a fresh cookie container.
            return new QlikApiClient(qlikSenseConnectionOptions, qlikSession)
            {
                OnQlikSessionExpiredCallback = async (outerCT) => await AutheticateAsync(qlikSenseConnectionOptions, qlikCredentials, outerCT)
            };
        }

        /// <summary>
        /// Runs the action and discards any exception. CredentialCache.Add throws when the same URI
        /// and scheme pair is added twice, which happens when the challenged URI matches an entry
        /// added earlier.
        /// </summary>
        private static void DoNothingWrapper(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }

        private static async Task<QlikApiSession> AutheticateAsync(QlikSenseConnectionOptions senseOptions, QlikNTLMCredentials credentials, CancellationToken cancellationToken)
        {
            var cookieContainer = new CookieContainer();
            var credentialCache = new CredentialCache();
            // Stays null when the default Windows credentials are used; later steps test it to
            // decide whether explicit credential handling applies.
            NetworkCredential networkCredential = null;

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer,
                UseCookies = true
            };

            // If using DefaultCredentials, let the handler use Windows default credentials
            if (credentials.UseDefault)
            {
                handler.UseDefaultCredentials = true;
            }
            else
            {
                // Add static credentials for this handler
                networkCredential = new NetworkCredential(credentials.Login, credentials.Password);
                // The cache is attached while still empty. Entries are added to this same instance
                // below, before the first request, so the handler sees them.
                handler.Credentials = credentialCache;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var serverUri = senseOptions.ServerEndpoint;
            var hubUri = new Uri(serverUri.AbsoluteUri.TrimEnd('/') + "/hub");
            // The true argument makes the client dispose the RetryHandler and the handler it
            // wraps. The cookie container is a separate object, so it stays usable in the returned
            // session.
            using (var httpClient = new HttpClient(new RetryHandler(handler, senseOptions.RetriesCount), true))
            {
                httpClient.Timeout = senseOptions.Timeout;
                httpClient.BaseAddress = serverUri;
                httpClient.DefaultRequestHeaders.Add("Accept", "*/*");
                httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
                
                // Add credentials to cache for specific realms if needed
                if (networkCredential != null)
                {
                    DoNothingWrapper(() => credentialCache.Add(serverUri, "NTLM", networkCredential));
                    DoNothingWrapper(() => credentialCache.Add(serverUri, "Negotiate", networkCredential));
                }

                // Check if authentication is required
                using (var response = await httpClient.GetAsync(hubUri, cancellationToken))
                {
                    // With default credentials neither branch runs, so the outcome rests only on
                    // cookies set by this first request.
                    if (networkCredential != null)
                    {
                        // If 401 Unauthorized, server requires authentication
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Get the actual URI where it's asking for authentication
                            var authUri = response.RequestMessage.RequestUri;
                            var authBaseUri = new Uri($"{authUri.Scheme}://{authUri.Host}:{authUri.Port}");
                            
                            // Add credentials to cache for both specific and base URIs with multiple auth schemes
                            if (IsSameServer(serverUri, authUri))
                            {
                                // These entries are added only when the challenged URI passes
                                // IsSameServer. That keeps credentials from being registered for
                                // another host, or for plain HTTP when the endpoint is HTTPS.
                                DoNothingWrapper(() => credentialCache.Add(authUri, "NTLM", networkCredential));
                                DoNothingWrapper(() => credentialCache.Add(authUri, "Negotiate", networkCredential));
                                DoNothingWrapper(() => credentialCache.Add(authBaseUri, "NTLM", networkCredential));
                                DoNothingWrapper(() => credentialCache.Add(authBaseUri, "Negotiate", networkCredential));
                            }
                            
                            // Retry the request with credentials now in cache
                            using (await httpClient.GetAsync(hubUri, cancellationToken))
                            {
                                // Request completed with credentials
                            }
                        }
                        else if (cookieContainer.GetCookies(serverUri).Count == 0 && response.StatusCode == HttpStatusCode.OK)
                        {
                            // No cookies received, may need to explicitly authenticate
                            var authEndpoint = response.RequestMessage.RequestUri;
                            
                            // Try authenticating at /hub
                            if (IsSameServer(serverUri, authEndpoint))
                                await AuthenticateOnServerAsync(httpClient, authEndpoint, credentials, cancellationToken);
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // This is the only success test. Whatever the status codes were, no cookie for the
            // endpoint means UnauthorizedApiException.
            if (cookieContainer.GetCookies(serverUri).Count == 0)
                throw new UnauthorizedApiException("Authentication Failed (Verify credential validity).");

            var qlikSession = new QlikApiSession();
            qlikSession.SetCookies(cookieContainer);
            return qlikSession;
        }

        private static bool IsSameServer(Uri serverUri, Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri
                && string.Equals(uri.Host, serverUri.Host, StringComparison.OrdinalIgnoreCase)
                && (uri.Scheme == Uri.UriSchemeHttps || serverUri.Scheme != Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Posts the login and password as form fields to the given endpoint. The response is
        /// disposed unread, and the caller decides success by the cookies it may have set.
        /// </summary>
        private static async Task AuthenticateOnServerAsync(HttpClient httpClient, Uri authEndpoint, QlikNTLMCredentials credentials, CancellationToken cancellationToken)
        {
            // Default credentials carry no login to post, so nothing is sent.
            if (credentials.UseDefault)
                return;

            // For servers requiring explicit authentication, send credentials via POST
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", credentials.Login),
                new KeyValuePair<string, string>("password", credentials.Password)
            });

            using (await httpClient.PostAsync(authEndpoint, content, cancellationToken))
            {
                // Authentication completed
            }
        }
    }
}
