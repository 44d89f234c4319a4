/*
 * Collects an ordered list of authorization strategies through the builder interface and later
 * uses that list to send HTTP requests. Each Use method checks its arguments, appends one strategy
 * and returns the builder for chaining. UseOAuth2 instead returns the new strategy, so the caller
 * continues with its configuration. ValidateStrategies requires at least one entry once
 * configuration is done. SendRequestAsync walks the list in registration order, and the first
 * strategy that reports itself applicable sends the request.
 */
using System.Linq;

using Newtonsoft.Json.Linq;

internal sealed class AuthBuilder:Morph.DataDrivers.Integrators.IAuthBuilder {
/// <summary>
/// Order matters: when several strategies apply to a request, the one added first sends it.
/// </summary>
private readonly System.Collections.Generic.List<Morph.DataDrivers.Integrators.AuthStrategy> strategies=new System.Collections.Generic.List<Morph.DataDrivers.Integrators.AuthStrategy>();
public AuthBuilder() {}
 /// <summary>
 /// A second OAuth2 strategy is allowed only for a different connector reference. The strategy
 /// itself is returned, so the chain continues on its configuration builder rather than on this
 /// one.
 /// </summary>
 Morph.DataDrivers.Integrators.IOAuthConfigBuilder Morph.DataDrivers.Integrators.IAuthBuilder.UseOAuth2(Morph.CSContracts.DataConnectors.IOAuth2DataConnector dataConnector)
{Morph.CSContracts.DataConnectors.IOAuth2DataConnector connector=dataConnector;if(connector==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"dataConnector"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);if(strategies.Any(strategy =>strategy is OAuth2AuthStrategy oauth&&oauth.GetConnector()==connector
))throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"OAuth2 authorization with the same connector has already been added"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);OAuth2AuthStrategy oauthStrategy=new OAuth2AuthStrategy(connector);strategies.Add(oauthStrategy);return oauthStrategy;}
 /// <summary>
 /// Only one Azure strategy may exist, whichever authenticator is passed, so a second call throws
 /// even with a new authenticator.
 /// </summary>
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.UseAzureAuthenticator(Morph.DataDrivers.Common.Azure.AzureInteractiveAuthenticator authenticator)
{if(authenticator==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"authenticator"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);if(strategies.Any(strategy =>strategy is AzureAuthStrategy
))throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"Azure Active Directory authorization strategy has already been added"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);strategies.Add(new AzureAuthStrategy(authenticator));return this;}
 /// <summary>
 /// No duplicate check is made here, so each call appends another CustomHeadersStrategy.
 /// </summary>
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.NoAuthorization()
{strategies.Add(new CustomHeadersStrategy());return this;}
 /// <summary>
 /// The provider is called with the query arguments to obtain a token. A null provider fails here
 /// at registration rather than at send time.
 /// </summary>
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.UseBearerTokenProvider(System.Func<Morph.DataDrivers.Integrators.QueryArgs,string> tokenProvider)
{if(tokenProvider==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"tokenProvider"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);strategies.Add(new HeaderAuthStrategy(tokenProvider));return this;
}
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.UseJsonBodyTokenProvider<TToken>(System.Func<Morph.DataDrivers.Integrators.QueryArgs,TToken> tokenProvider,System.Action<TToken,JToken> applyToken)
{if(tokenProvider==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"tokenProvider"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);strategies.Add(new ContentAuthStrategy<TToken>(tokenProvider,applyToken));return this;
}
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.UseBasicProvider(System.Func<string> usernameProvider,System.Func<string> passwordProvider)
{if(usernameProvider==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"usernameProvider"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);if(passwordProvider==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"passwordProvider"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);strategies.Add(new BasicAuthStrategy(usernameProvider,passwordProvider));return this;
}
 /// <summary>
 /// Duplicates are found with List.Contains, which uses the strategy's Equals and so compares
 /// references unless AuthStrategy overrides it.
 /// </summary>
 Morph.DataDrivers.Integrators.IAuthBuilder Morph.DataDrivers.Integrators.IAuthBuilder.Use(Morph.DataDrivers.Integrators.AuthStrategy authStrategy)
{if(authStrategy==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"authStrategy"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);if(strategies.Contains(authStrategy))throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"The authorization strategy has already been added"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);strategies.Add(authStrategy);return this;
}
/// <summary>
/// With an empty list, the problem would otherwise show up only when a request is sent and fails
/// below.
/// </summary>
public void ValidateStrategies()
{if(strategies.Count<1)throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"Authorization is not specified"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);}
/// <summary>
/// Cancellation is checked before each strategy is asked. Example: with Azure registered first and
/// a bearer provider second, if Azure's IsApplicable returns false the bearer strategy is asked
/// next. If it returns true, its response is returned and later strategies are never tried.
/// </summary>
public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendRequestAsync(System.Net.Http.HttpClient client,Morph.DataDrivers.Integrators.IntegratorContext context,System.Net.Http.HttpMethod method,Morph.DataDrivers.Integrators.IntegratorCommandObject commandObject,System.Threading.CancellationToken cancellationToken)
{foreach(Morph.DataDrivers.Integrators.AuthStrategy strategy in strategies)
{cancellationToken.ThrowIfCancellationRequested();if(await strategy.IsApplicable(client,context,method,commandObject,cancellationToken))return await strategy.Send(client,context,method,commandObject,cancellationToken);}
// Reached when the list is empty or when every strategy declined. The message names the method and
// the URI built from the command object.
throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
$" {method} request to URI '{context.BuildUri(commandObject)}' does not have suitable authorization strategy"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);}
}
