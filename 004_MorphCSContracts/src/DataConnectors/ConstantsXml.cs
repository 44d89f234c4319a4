namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute and element names of the Jira, Microsoft Dataverse and MariaDB connectors.
    /// </summary>
    public static class ConstantsXml
    {
        public const string AccessDateAtt = "accessDate";
        public const string ClientIdAtt = "clientId";
        public const string ClientSecretAtt = "clientSecret";
        public const string FullAccessAtt = "fullAccess";
        public const string JiraApiKeyAtt = "jiraApiKey";
        public const string JiraCloudOnlyAtt = "jiraCloudOnly";
        public const string JiraEmailAtt = "jiraEmail";
        public const string JiraPersonalAccessTokenAtt = "jiraPersonalAccessToken";
        public const string JiraSiteIdAtt = "jiraSiteId";
        public const string JiraUserPasswordAtt = "jiraUserPassword";
        public const string JiraUsernameAtt = "jiraUsername";
        public const string MicrosoftDataverseIssueDateAttribute = "microsoftDataverseIssueDate";
        public const string MicrosoftDataverseMsalStringAttribute = "microsoftDataverseMsalString";
        public const string MicrosoftDataverseUpnAttribute = "microsoftDataverseUpn";
        public const string OAuth2StateNode = "OAuth2State";
        public const string UseLegacyDriver = "useLegacyDriver";
        public const string WasAuthorizedAtt = "wasAuthorized";
    }
}
