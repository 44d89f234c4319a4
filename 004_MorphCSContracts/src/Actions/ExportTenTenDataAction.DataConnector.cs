namespace Morph.CSContracts.Actions
{
    public partial class ExportTenTenDataAction
    {
        /// <summary>
        /// The export writes to the database its connector names.
        /// </summary>
        public DependencyKind DependencyKind => DependencyKind.Outbound;

        /// <summary>
        /// Points the step at the 1010data connector of the given name, shared or embedded.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }
    }
}
