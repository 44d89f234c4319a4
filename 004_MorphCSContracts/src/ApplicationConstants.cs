namespace Morph.CSContracts
{
    /// <summary>
    /// Fixed identifiers of the application's stored data.
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// Type of the encrypted container a repository's read (master) key is stored in.
        /// </summary>
        public const string MasterKeyIdentifier = "REPOSITORY_MASTER_KEY";

        /// <summary>
        /// The assembly the action classes stand in (ActionBase.Create makes an action from its type name there).
        /// </summary>
        public static readonly string ACTIONS_NAMESPACE = typeof(ApplicationConstants).Assembly.GetName().Name;
    }
}
