namespace Views
{
    /// <summary>
    /// Where ConnectorSourcePage takes the connector of a new query from: one of the recent
    /// connectors, an existing connector, or a new one (its three radio buttons).
    /// </summary>
    internal enum ConnectorSource
    {
        Recent,
        Existing,
        New
    }
}
