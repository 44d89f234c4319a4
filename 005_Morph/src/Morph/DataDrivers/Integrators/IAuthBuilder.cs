using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Picks one authorization scheme per request. Each method returns a builder so that calls can
    /// be chained.
    /// </summary>
    public interface IAuthBuilder
    {
        /// <summary>
        /// use CS OAuth2
        /// </summary>
        IOAuthConfigBuilder UseOAuth2(IOAuth2DataConnector connector);

        /// <summary>
        /// azure
        /// </summary>
        IAuthBuilder UseAzureAuthenticator(AzureInteractiveAuthenticator authGenerator);

        /// <summary>
        /// use custom strategy
        /// </summary>
        /// <param name="strategy"></param>
        IAuthBuilder Use(AuthStrategy strategy);

        /// <summary>
        /// use bearer auth token
        /// </summary>
        /// <param name="bearerTokenProvider">bearer token provider</param>
        IAuthBuilder UseBearerTokenProvider(Func<QueryArgs, string> bearerTokenProvider);

        /// <summary>
        /// use basic Authentication
        /// </summary>
        /// <param name="usernameProvider">username</param>
        /// <param name="passwordProvider">password</param>
        IAuthBuilder UseBasicProvider(Func<string> usernameProvider, Func<string> passwordProvider);

        /// <summary>
        /// no authorization will be used
        /// </summary>
        IAuthBuilder NoAuthorization();

        /// <summary>
        /// Uses token from delegate that is placed somewhere in JSON body of the request
        /// </summary>
        IAuthBuilder UseJsonBodyTokenProvider<TToken>(
            System.Func<QueryArgs, TToken> jtokenProvider,
            Action<TToken, JToken> applyToken);
    }
}
