namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// Where a connector's credentials may be stored. A connector that declares <see cref="PerUser"/>
    /// may store its credentials in the repository (shared) or per server account.
    /// </summary>
    public enum ConnectorCredentialScope
    {
        /// <summary>The connector is available only with the shared/repository credentials.</summary>
        Shared = 0,

        /// <summary>The connector may store its credentials in a capsule that belongs to a server account.</summary>
        PerUser = 1,

        /// <summary>The scopes the desktop's connector editor policy names (CredentialSettings, DataConnectorDialogBase,
        /// DataConnectorRepositoryManager.ParseScope).</summary>
        Engine,
        Project,
        Global,
        UserOnly,
        UserOrSpace
    }
}
