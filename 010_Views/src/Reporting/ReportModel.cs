using System.Windows.Controls;
using Views;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A tab of the workspace: it holds the tab's model objects in a workspace control and its
    /// report page, and shows the report page while the workspace is in editing mode.
    /// </summary>
    internal class ReportModel : TabItem
    {
        private Tab tab;
        private WorkspaceView view;
        private readonly TabWorkspaceControl workspace = new TabWorkspaceControl();
        private readonly ReportCanvasView reportPage = new ReportCanvasView();

        public ReportModel(WorkspaceView view, Tab tab, bool editingMode)
        {
            this.view = view;
            SetTab(tab);
            SetEditingMode(editingMode);
        }

        public Tab GetTab()
        {
            return tab;
        }

        public void SetTab(Tab value)
        {
            tab = value;
            Header = value?.Name;
        }

        public string GetHeader()
        {
            return (string)Header;
        }

        /// <summary>
        /// The name the tab's workspace panels show as their host.
        /// </summary>
        public string fxk()
        {
            return GetHeader();
        }

        public void SetView(WorkspaceView value)
        {
            view = value;
        }

        public TabWorkspaceControl GetWorkspace()
        {
            return workspace;
        }

        public ReportCanvasView GetReportPage()
        {
            return reportPage;
        }

        public void SetContextMenu(ContextMenu menu)
        {
            ContextMenu = menu;
        }

        public void SetEditingMode(bool editingMode)
        {
            Content = editingMode ? reportPage : workspace;
        }
    }
}
