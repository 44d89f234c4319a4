namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML names the ServiceNow connector saves its settings under, and the keys its secrets are encrypted with;
    /// EmptyAttribute is the value of an attribute left empty (the PostgreSQL connector's host when none is set).
    /// </summary>
    public static class XmlConstants
    {
        public const string EmptyAttribute = "";

        public const string AuthenticationTypeAttrib = "authenticationType";
        public const string InstanceUrlAttrib = "instanceUrl";
        public const string UsernameAttrib = "username";
        public const string UserPasswordAttrib = "userPassword";
        public const string UserPasswordEncryptionPassword = "UserPasswordEncryptionPassword";
        public const string ClientIdAttrib = "clientId";
        public const string ClientSecretAttrib = "clientSecret";
        public const string ClientSecretEncryptionPassword = "ClientSecretEncryptionPassword";
        public const string WasAuthorizedAttrib = "wasAuthorized";
        public const string AccessDateAttrib = "accessDate";
        public const string Scopes = "scopes";
        public const string ScopesCollection = Scopes;
        public const string RedirectUriAttrib = "redirectUri";
        public const string OAuth2SessionTokenCollection = "oauth2SessionToken";
    }
}

namespace Morph.CSContracts.DataConnectors
{
    public partial class ServiceNowDataConnector
    {
        /// <summary>
        /// Texts the ServiceNow connector documents its settings with.
        /// </summary>
        public static class Res
        {
            public const string PropertyName = "Property";
            public const string PropertyValue = "Value";
            public const string ServiceNowInstanceUrl = "Instance URL";
            public const string ServiceNowAuthenticationType = "Authentication type";
            public const string ClientId = "Client Id";
            public const string Scopes = "Scopes:";
        }
    }

    /// <summary>
    /// Default settings of the OAuth2 connectors: the redirect URI the interactive authorization code flow
    /// returns to (a loopback address, as in the other connectors).
    /// </summary>
    public static class DefaultConfigurationValues
    {
        public const string DefaultRedirectUri = "http://localhost";
    }

    /// <summary>
    /// XML names the ODBC and OneDrive connectors save their settings under, and the keys their secrets are
    /// encrypted with (snake case, as their other names).
    /// </summary>
    public static class ConstData
    {
        public const string AttributeDataConnectorAuthenticationMode = "authentication_mode";
        public const string ElNameDataConnectorUserName = "user_name";
        public const string ElNameDataConnectorPassword = "password";
        public const string VariableDataConnectorMsalString = "msal_string";
        public const string AttributeDataConnectorUserPrincipalName = "user_principal_name";
    }
}
