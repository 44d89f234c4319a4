namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions that use the data connector DataConnectorName: an embedded one (IsEmbedded) or a shared one.
    /// </summary>
    public class ActionSearchConditionUsesDataConnector : ActionSearchConditionBase
    {
        public string DataConnectorName { get; set; } = string.Empty;

        public bool IsEmbedded { get; set; }
    }
}
