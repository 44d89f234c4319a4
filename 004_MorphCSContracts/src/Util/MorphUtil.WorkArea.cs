using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;

namespace Morph.CSContracts.Util
{
    public static partial class MorphUtil
    {
        /// <summary>
        /// Whether the action still stands in the project: it is in its table's actions, and its module is one of
        /// the project's modules (an action kept by a list may have been removed since).
        /// </summary>
        public static bool ActionBelongsToModel(ActionBase action, Project project)
        {
            return action != null && project != null && action.Table != null && action.Table.Actions.Contains(action)
                && action.Module != null && project.Modules.Contains(action.Module);
        }

        /// <summary>
        /// Whether a page of the PDF report of the table's module shows the table.
        /// </summary>
        public static bool ModelTableHasPdfReportTables(Table table)
        {
            Report report = table?.Group?.Module?.Report;
            return report != null && report.Pages.Any(page => page.ReportObjects.OfType<ReportTable>().Any(t => t.Table == table));
        }

        /// <summary>
        /// The report tables on the pages of the PDF report of the table's module that show the table (the ones
        /// ModelTableHasPdfReportTables looks for); none without a report.
        /// </summary>
        public static List<ReportTable> FindPdfReportTablesForModelTable(Table table)
        {
            Report report = table?.Group?.Module?.Report;
            return report == null
                ? new List<ReportTable>()
                : report.Pages.SelectMany(page => page.ReportObjects.OfType<ReportTable>()).Where(t => t.Table == table).ToList();
        }
    }
}
