/*
 * Selector for Table objects that takes its title from a resource and passes the base selector's
 * selected object and name straight through.
 */
using Morph.CSContracts;

namespace Editors
{
    internal sealed class ExistsObjectEditor : SelectorBase<Table>
    {
        public ExistsObjectEditor()
        {
            InitializeComponent(PackageResources.OutEditorPageExistsTitle);
        }

        public Table GetTable()
        {
            return base.GetSelectedObject();
        }

        public string GetTableName()
        {
            return base.GetObjectName();
        }
    }
}
