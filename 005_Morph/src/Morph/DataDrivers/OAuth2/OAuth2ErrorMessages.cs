using Morph.CSContracts.OAuth2;

namespace Morph.DataDrivers.OAuth2
{
    /// <summary>
    /// Texts of the errors the OAuth 2.0 authenticator raises and logs.
    /// </summary>
    internal static class OAuth2ErrorMessages
    {
        public const string FailedToAuthenticate = "OAuth2 authentication failed";

        public static string ParameterNotSpecified(string parameterName) =>
            $"OAuth2 parameter '{parameterName}' is not specified";

        public static string WrongOAuthFlow(OAuth2FlowType actualFlow, OAuth2FlowType expectedFlow) =>
            $"OAuth2 flow '{actualFlow}' is used where the '{expectedFlow}' flow is expected";
    }
}
