namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML attribute names of the credentials shared by the file transfer connectors (SSH, Tableau).
    /// </summary>
    public static class Consts_DataConnectorFtp
    {
        public const string AttrName_Account = "account";
        public const string AttrName_Password = "password";
        public const string AttrName_PrivateKeyPassphrase = "privateKeyPassphrase";
    }

    /// <summary>
    /// Column headers of the connectors' documentation tables.
    /// </summary>
    public static class StringConstants
    {
        public const string DocProp = "Property";
        public const string DocValue = "Value";
    }
}
