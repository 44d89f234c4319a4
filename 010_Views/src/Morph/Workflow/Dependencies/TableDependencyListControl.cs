/*
 * Provides the dependency list for tables, with action locations turned off, and opens an entry by
 * selecting its table in the work area. Opening first leaves analysis mode and then sets the
 * selection in the module diagram or in the work area, depending on DiagramMode.
 */
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Workflow.Dependencies
{
    internal class TableDependencyListControl : ContentHostControl
    {
        public TableDependencyListControl()
        {
        }

        /// <summary>
        /// This override returns false, so table entries report no action locations.
        /// </summary>
        protected override bool ShowActionLocations => false;

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            if (dependency is TableDependency tableDependency)
            {
                return GetLocalizedFormat("Open table '{0}'", tableDependency.Table.Name.TableName());
            }

            return string.Empty;
        }

        protected override void Open(ModelDependency dependency)
        {
            if (dependency is TableDependency tableDependency)
            {
                // Analysis mode is left before the selection is set, so the DiagramMode check
                // below sees the mode after the switch.
                GetWorkArea().SwitchFromAnalysisMode();

                if (GetWorkArea().DiagramMode)
                {
                    // In diagram mode the table is selected on the diagram; otherwise it is
                    // selected through the work area's own SelectedTable.
                    GetWorkArea().ModuleDiagram.SelectedTable = tableDependency.Table;
                }
                else
                {
                    GetWorkArea().SelectedTable = tableDependency.Table;
                }
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("'{0}' is not using any Table.", GetStatusText());
    }
}
