namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute names (AttrName_) and documentation labels (AttrDoc_) of the Tableau connectors.
    /// </summary>
    public static class Consts_DataConnectors
    {
        public const string AttrDoc_Host = "Host";
        public const string AttrDoc_SiteID = "Site ID";
        public const string AttrName_Date = "date";
        public const string AttrName_FileName = "fileName";
        public const string AttrName_Host = "host";
        public const string AttrName_ProxyHost = "proxyHost";
        public const string AttrName_ProxyLogin = "proxyLogin";
        public const string AttrName_ProxyPassword = "proxyPassword";
        public const string AttrName_ProxyPort = "proxyPort";
        public const string AttrName_SiteID = "siteID";
        public const string AttrName_UseProxy = "useProxy";
        public const string AttrName_Value = "value";
    }
}
