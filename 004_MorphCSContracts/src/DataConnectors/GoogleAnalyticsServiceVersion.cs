namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// The Google Analytics API the connector talks to.
    /// </summary>
    public enum GoogleAnalyticsServiceVersion
    {
        AnalyticsV4,
        UniversalAnalyticsV3
    }
}
