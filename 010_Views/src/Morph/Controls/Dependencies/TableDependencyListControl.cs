/*
 * Adapts the shared dependency list to table dependencies. The overrides cast each dependency to
 * TableDependency and act only when the cast succeeds. Opening a table turns off analysis mode on
 * the active module window. It then selects the table in the module diagram or in the window
 * itself, depending on diagram mode. Action locations are hidden for this list.
 */
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.CSContracts.Views;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Controls.Dependencies
{
    /// <summary>
    /// A control that contains a list of table dependencies.
    /// </summary>
    internal class TableDependencyListControl : DependencyListControlBase
    {
        public TableDependencyListControl()
        { }

        #region properties

        /// <summary>
        /// Hides the action-location display that the base list can show.
        /// </summary>
        protected override bool ShowActionLocations { get { return false; } }

        #endregion

        #region methods

        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            TableDependency tDependency = dependency as TableDependency;
            if (tDependency != null)
            {
                // The tooltip names the table through ContractsUtil.TableName rather than the raw
                // Table.Name.
                return
                    string.Format(
                        CSContracts.Resources.GoToTable,
                        ContractsUtil.TableName(tDependency.Table.Name));
            }

            return string.Empty;
        }

        protected override void Open(DependencyBase dependency)
        {
            TableDependency tDependency = dependency as TableDependency;
            if (tDependency != null)
            {
                // Analysis mode is cleared before either selection branch runs.
                Global.ActiveModuleWindow.AnalysisMode = false;
                // In diagram mode the diagram holds the selection, otherwise the window does.
                if (Global.ActiveModuleWindow.DiagramMode)
                {
                    Global.ActiveModuleWindow.ModuleDiagram.SelectedObject = tDependency.Table;
                }
                else
                {
                    Global.ActiveModuleWindow.SelectedObject = tDependency.Table;
                }
            }
        }

        #endregion

        #region properties

        protected override string NoItemsMessage
        {
            get
            {
                return string.Format(CSContracts.Resources.HasNoTables, ModelName);
            }
        }

        #endregion
    }
}
