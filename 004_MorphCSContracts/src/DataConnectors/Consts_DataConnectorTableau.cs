namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML names of the Tableau connectors' settings.
    /// </summary>
    public static class Consts_DataConnectorTableau
    {
        public const string AttrName_Account = "account";
        public const string AttrName_Password = "password";
        public const string AttrName_SignInMethod = "signInMethod";
    }
}
