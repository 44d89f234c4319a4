namespace Morph.CSContracts.DataConnectors;

public partial class GmailDataConnector
{
    /// <summary>
    /// The label fetched when no folder is given: the ID of Gmail's system spam label.
    /// </summary>
    public string SpamEmailFolder { get; } = "SPAM";
}
