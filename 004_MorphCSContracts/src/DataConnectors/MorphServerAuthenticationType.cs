namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the server connector signs in; Legacy keeps the password in the connector itself.
    /// </summary>
    public enum MorphServerAuthenticationType
    {
        Legacy,
        // Signs in with the space password (the connector's Password), no user name.
        SpacePassword
    }
}
