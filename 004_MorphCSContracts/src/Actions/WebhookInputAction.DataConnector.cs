namespace Morph.CSContracts.Actions
{
    public partial class WebhookInputAction
    {
        /// <summary>
        /// Points the step at the gateway connector of the given name, shared or embedded.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }
    }
}
