namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// What the ODBC connector adds to the connection string: the user name alone, or user name and password.
    /// </summary>
    public enum OdbcAuthenticationType
    {
        UserName,
        UserNameAndPassword
    }
}
