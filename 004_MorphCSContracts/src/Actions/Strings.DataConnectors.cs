namespace Morph.CSContracts
{
    public static partial class Strings
    {
        /// <summary>
        /// Database connectors: the labels of the credential fields their capsule routers declare.
        /// </summary>
        public const string DataConnector_UserName = "User name";
        public const string DataConnector_Password = "Password";
    }
}
