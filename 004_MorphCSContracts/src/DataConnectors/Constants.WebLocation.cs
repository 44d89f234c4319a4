namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// XML attribute names the web location connector reads and saves its settings under; each is the name
        /// of its member.
        /// </summary>
        public static class AttributeKey
        {
            public const string AllowNonStandardAuthorizationHeader = "AllowNonStandardAuthorizationHeader";
            public const string ApiKey = "ApiKey";
            public const string ApiKeyHeaderName = "ApiKeyHeaderName";
            public const string ApiKeyIv = "ApiKeyIv";
            public const string ApiKeyParameterName = "ApiKeyParameterName";
            public const string ApiKeyPlacement = "ApiKeyPlacement";
            public const string AuthenticationType = "AuthenticationType";
            public const string BaseUrl = "BaseUrl";
            public const string DontSendHeaderExpect100Continue = "DontSendHeaderExpect100Continue";
            public const string DontSendUserAgent = "DontSendUserAgent";
            public const string HandleHTTP429 = "HandleHTTP429";
            public const string Login = "Login";
            public const string LoginIv = "LoginIv";
            public const string Password = "Password";
            public const string PasswordIv = "PasswordIv";
            public const string PreAuthenticate = "PreAuthenticate";
            public const string ProxyHost = "ProxyHost";
            public const string ProxyLogin = "ProxyLogin";
            public const string ProxyLoginIv = "ProxyLoginIv";
            public const string ProxyPassword = "ProxyPassword";
            public const string ProxyPasswordIv = "ProxyPasswordIv";
            public const string ProxyPort = "ProxyPort";
            public const string RequestLimit = "RequestLimit";
            public const string RequestLimitInterval = "RequestLimitInterval";
            public const string RequestLimitIntervalType = "RequestLimitIntervalType";
            public const string RequestTimeout = "RequestTimeout";
            public const string TestUrlSegment = "TestUrlSegment";
            public const string UseProxy = "UseProxy";
            public const string UseThrottling = "UseThrottling";
        }

        /// <summary>
        /// XML element names the web location connector reads and saves its parts under; each is the name of its
        /// member.
        /// </summary>
        public static class ElementKey
        {
            public const string Headers = "Headers";
            public const string OAuth2Configuration = "OAuth2Configuration";
            public const string OAuth2Session = "OAuth2Session";
            public const string UrlParameters = "UrlParameters";
        }
    }
}
