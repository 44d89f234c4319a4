using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.Common.Azure.Model
{
    public sealed partial class AzureAdAuthenticationRequest
    {
        /// <summary>
        /// The OpenID Connect sign-in scope.
        /// </summary>
        public const string OpenId = "openid";

        /// <summary>
        /// The scope asked for beside <see cref="OpenId"/> when a request names none: every permission
        /// the application was granted on Microsoft Graph.
        /// </summary>
        public static readonly string DefaultScopeOption = AzureAdConstants.Scopes.Graph.AsUrl.Default;
    }
}
