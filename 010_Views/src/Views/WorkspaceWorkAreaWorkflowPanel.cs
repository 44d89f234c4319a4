using Morph.Filters;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;
using System.Threading.Tasks;

namespace Views
{
    internal sealed class WorkspaceWorkAreaWorkflowPanel : FilterPanelControl
    {
        private WorkspaceTableControl _table;
        public WorkspaceWorkAreaWorkflowPanel()
        {
        }

        public WorkspaceTableControl Table()
        {
            return _table;
        }

        public void SetTable(WorkspaceTableControl table)
        {
            _table = table;
        }

        public WorkAreaControl WorkAreaControl()
        {
            // Null until SetTable is called; every override below tolerates that.
            return Table()?.WorkArea;
        }

        protected override FiltersPanel GetFiltersPanel()
        {
            // Returns null when there is no table, work area or analysis
            // panel.
            return WorkAreaControl()?.AnalysisPanel?.GetFiltersPanel();
        }

        protected override void ResetFilterState()
        {
            WorkAreaControl()?.ShowFiltersPanel();
        }

        protected override async Task RefreshAsync()
        {
            // The add button lands here: the analysis panel asks for the columns to filter and adds
            // them. Finishes at once when there is no table, work area or analysis panel.
            Task recalculation = WorkAreaControl()?.AnalysisPanel?.AddFiltersAsync();
            if (recalculation != null)
            {
                await recalculation;
            }
        }

    }

}
