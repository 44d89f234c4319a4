namespace Morph.CSContracts.DataConnectors
{
    public partial class DataConnectorDefinition
    {
        /// <summary>
        /// <see cref="SetReference"/> under the name the Airtable and Amazon steps call it by.
        /// </summary>
        public void ReferenceName(string name, bool isShared)
        {
            SetReference(name, isShared);
        }
    }
}
