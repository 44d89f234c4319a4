namespace Morph.CSContracts.DataConnectors;

public partial class GmailDataConnector
{
    /// <summary>
    /// Calls allowed per throttle period: Gmail gives each user 250 quota units a second, and the
    /// cheapest calls cost 5 units, so 50 calls a second stay within it.
    /// </summary>
    private static int GetThrottleLimit() => 50;

    /// <summary>
    /// The throttle period in milliseconds.
    /// </summary>
    private static int GetThrottlePeriod() => 1000;
}
