namespace Morph.CSContracts
{
    /// <summary>
    /// Where an ODBC data source name is registered: for the current user or for the whole machine.
    /// </summary>
    public enum OdbcDataSourceType
    {
        User,
        System
    }
}
