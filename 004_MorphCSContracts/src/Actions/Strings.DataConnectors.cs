namespace Morph.CSContracts
{
    public static partial class Strings
    {
        /// <summary>
        /// Database connectors: the labels of the credential fields their capsule routers declare.
        /// </summary>
        public const string DataConnector_UserName = "User name";
        public const string DataConnector_Password = "Password";

        /// <summary>
        /// The notice of the editor shown for a capsule connector that the desktop cannot edit.
        /// </summary>
        public const string Info_CannotEditProperties = "The properties of this connector cannot be edited here.";
    }
}
