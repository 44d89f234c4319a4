namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute names (AttrName_) and documentation labels (AttrDoc_) of the SSH connector.
    /// </summary>
    public static class Consts_DataConnectorSSH
    {
        public const string AttrDoc_AllowPassword = "Allow Password";
        public const string AttrDoc_AllowPrivateKey = "Allow Private Key";
        public const string AttrDoc_DisableSessionPool = "Disable Session Pool";
        public const string AttrDoc_DisableSshCommand = "Disable Ssh Command";
        public const string AttrDoc_Host = "Host";
        public const string AttrDoc_Login = "Login";
        public const string AttrDoc_Port = "Port";
        public const string AttrDoc_PrivateKeyDate = "Private Key Date";
        public const string AttrDoc_PrivateKeyFileName = "Private Key File Name";
        public const string AttrDoc_ProxyHost = "Proxy Host";
        public const string AttrDoc_ProxyLogin = "Proxy Login";
        public const string AttrDoc_ProxyPort = "Proxy Port";
        public const string AttrDoc_ProxyType = "Proxy Type";
        public const string AttrDoc_UseProxy = "Use Proxy";
        public const string AttrName_AllowPassword = "allowPassword";
        public const string AttrName_AllowPrivateKey = "allowPrivateKey";
        public const string AttrName_DisableSessionPool = "disableSessionPool";
        public const string AttrName_DisableSshCommand = "disableSshCommand";
        public const string AttrName_Host = "host";
        public const string AttrName_Login = "login";
        public const string AttrName_Password = "password";
        public const string AttrName_Port = "port";
        public const string AttrName_PrivateKeyContent = "privateKeyContent";
        public const string AttrName_PrivateKeyPassphrase = "privateKeyPassphrase";
        public const string AttrName_ProxyPassword = "proxyPassword";
        public const string AttrName_ProxyType = "proxyType";
    }
}
