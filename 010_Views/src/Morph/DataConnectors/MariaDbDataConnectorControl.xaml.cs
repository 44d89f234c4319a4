namespace Morph.DataConnectors
{
    /// <summary>
    /// Data connector editor hosting the MariaDbConnectionControl, as its DuckDB and Teradata
    /// siblings host theirs.
    /// </summary>
    internal class MariaDbDataConnectorControl : DataConnectorEditor2<MariaDbConnectionControl>
    {
        public MariaDbDataConnectorControl()
            : base(true)
        {
        }
    }
}
