namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute names of the Qlik and Redshift connectors.
    /// </summary>
    public static class XConstants
    {
        public const string QlikAccountAttrName = "qlikAccount";
        public const string QlikCloudAccessDateAttrName = "qlikCloudAccessDate";
        public const string QlikCloudClientIdAttrName = "qlikCloudClientId";
        public const string QlikCloudClientSecretAttrName = "qlikCloudClientSecret";
        public const string QlikCloudOAuth2SessionAttrName = "qlikCloudOAuth2Session";
        public const string QlikCloudRedirectUriAttrName = "qlikCloudRedirectUri";
        public const string QlikCloudTenantAttrName = "qlikCloudTenant";
        public const string QlikCloudWasAuthorizedAttrName = "qlikCloudWasAuthorized";
        public const string QlikHostAttrName = "qlikHost";
        public const string QlikPasswordAttrName = "qlikPassword";
        public const string QlikPortAttrName = "qlikPort";
        public const string QlikUseHttpsAttrName = "qlikUseHttps";
        public const string QlikUseWindowsAuthAttrName = "qlikUseWindowsAuth";
        public const string RedshiftDatabaseNameAttrName = "redshiftDatabaseName";
        public const string RedshiftPasswordAttrName = "redshiftPassword";
        public const string RedshiftPortAttrName = "redshiftPort";
        public const string RedshiftServerNameAttrName = "redshiftServerName";
        public const string RedshiftUseSslAttrName = "redshiftUseSsl";
        public const string RedshiftUserNameAttrName = "redshiftUserName";
    }
}
