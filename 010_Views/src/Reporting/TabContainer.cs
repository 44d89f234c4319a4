using System.Windows.Controls;
using Editors;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A tab of the module view: it holds the tab's workspace and its report designer, and shows
    /// the report designer while the view is in report mode.
    /// </summary>
    internal class TabContainer : TabItem
    {
        private Tab tab;
        private WorkspaceView2 owner;
        private readonly WorkspaceView workspace;
        private readonly PdfTabExporter reportDesigner = new PdfTabExporter();

        public TabContainer(WorkspaceView2 owner, Tab tab, bool reportMode)
        {
            this.owner = owner;
            workspace = new WorkspaceView(owner, tab);
            SetTab(tab);
            SetReportMode(reportMode);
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

        public string GetTabName()
        {
            return (string)Header;
        }

        public void SetOwner(WorkspaceView2 value)
        {
            owner = value;
        }

        public WorkspaceView GetWorkspace()
        {
            return workspace;
        }

        public PdfTabExporter GetReportDesigner()
        {
            return reportDesigner;
        }

        public void SetContextMenu(ContextMenu menu)
        {
            ContextMenu = menu;
        }

        public void SetReportMode(bool reportMode)
        {
            Content = reportMode ? reportDesigner : workspace;
        }
    }
}
