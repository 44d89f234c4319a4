/*
 * Base for the three views of a ReportTable. Each view keeps a link to its owner and reads Table
 * and the active analysis object through it on every access, so it always sees the owner's current
 * references.
 */
using System.Xml.Linq;

namespace Morph.CSContracts.PdfReporting
{
    public abstract class ReportViewBase
    {
        private ReportTable _reportTable;

        public ReportViewBase(ReportTable reportTable)
        {
            this.ReportTable = reportTable;
        }

        public ReportTable ReportTable
        {
            get => this._reportTable;
            set => this._reportTable = value;
        }

        public Table Table
        {
            get => this.ReportTable.Table;
        }

        public Analysis.AnalysisObject AnalysisObject
        {
            get => this.ReportTable.ActiveAnalysisObject;
        }

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);
    }
}
