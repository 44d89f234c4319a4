namespace Morph.CSContracts.DataConnectors
{
    public partial class SQLiteDataConnector : DbDataConnectorBase
    {
        /// <summary>
        /// Opens and closes a connection to the database; any failure (a missing file while
        /// FailIfMissing is set, a file that is no database) is thrown to the caller as it is.
        /// </summary>
        public void TestUnsafe()
        {
            using var connection = CreateConnection();
            connection.Open();
        }
    }
}
