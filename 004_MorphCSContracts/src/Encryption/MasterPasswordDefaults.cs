namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Names of the repository settings that hold its keys: the read (master) key under the read password,
    /// and the write key pair (the private part under the write password). The same names the repository's
    /// earlier metadata table used (see the v1 migration).
    /// </summary>
    public static class MasterPasswordDefaults
    {
        public const string MasterKeySettingName = "DataConnectorReadPassword";

        public const string PrivateWriteKeySettingName = "DataConnectorPrivateKey";

        public const string PublicWriteKeySettingName = "DataConnectorPublicKey";
    }
}
