using System.Windows.Controls;
using Editors;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// The layout of one group of a module: the sheet that shows the group's tables and charts,
    /// and the report designer that lays out the group's report page.
    /// </summary>
    internal class ReportLayout : TabItem
    {
        private readonly Group group;
        private readonly WorkspaceSheet sheet;
        private readonly ReportDesignerControl reportDesigner;

        public ReportLayout(Group group, WorkspaceSheet sheet, ReportDesignerControl reportDesigner)
        {
            this.group = group;
            this.sheet = sheet;
            this.reportDesigner = reportDesigner;
            Header = group.Name;
        }

        public Group GetGroup()
        {
            return group;
        }

        public WorkspaceSheet GetSheet()
        {
            return sheet;
        }

        public ReportDesignerControl GetReportDesigner()
        {
            return reportDesigner;
        }
    }
}
