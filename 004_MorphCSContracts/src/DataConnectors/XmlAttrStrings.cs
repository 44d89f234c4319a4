namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute names of the Oracle, Outlook and OpenAI-compatible connectors.
    /// </summary>
    public static class XmlAttrStrings
    {
        public const string ApiKey = "apiKey";
        public const string BaseUrl = "baseUrl";
        public const string ConnectionType = "connectionType";
        public const string DatabaseName = "databaseName";
        public const string Domain = "domain";
        public const string HostName = "hostName";
        public const string IsAccountSender = "isAccountSender";
        public const string LoginEmail = "loginEmail";
        public const string ModelName = "modelName";
        public const string OracleFetchSize = "oracleFetchSize";
        public const string OracleIdentifierType = "oracleIdentifierType";
        public const string OracleIntegratedSecurity = "oracleIntegratedSecurity";
        public const string OracleNetworkAlias = "oracleNetworkAlias";
        public const string OracleSid = "oracleSid";
        public const string Password = "password";
        public const string PortNumber = "portNumber";
        public const string ProxyUserName = "proxyUserName";
        public const string SenderEmail = "senderEmail";
        public const string UseProxyUser = "useProxyUser";
        public const string UserName = "userName";
    }
}
