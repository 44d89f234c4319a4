using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The pages of a report, keyed by name. Adding a page attaches it to the report.
    /// </summary>
    public class ReportPageCollection : XmlPersistableKeyedCollection<string, ReportPage>
    {
        public ReportPageCollection()
        {
        }

        public ReportPageCollection(Report report)
        {
            this.Report = report;
        }

        /// <summary>
        /// A collection of the report holding the given pages, in their order.
        /// </summary>
        public ReportPageCollection(Report report, IEnumerable<ReportPage> pages)
            : this(report)
        {
            this.AddRange(pages);
        }

        public Report Report { get; set; }

        public IEnumerable<string> Names => this.Select(p => p.Name);

        protected override string ElementName
        {
            get { return "Page"; }
        }

        protected override string GetKeyForItem(ReportPage item)
        {
            return item.Name;
        }

        /// <summary>
        /// Moves the page to the given position.
        /// </summary>
        public void MoveItem(ReportPage item, int newIndex)
        {
            int oldIndex = this.IndexOf(item);
            if (oldIndex < 0 || oldIndex == newIndex)
            {
                return;
            }

            this.RemoveAt(oldIndex);
            this.Insert(newIndex, item);
        }

        protected override void InsertItem(int index, ReportPage item)
        {
            if (this.Contains(item.Name))
            {
                throw new Exception("A page cannot be added, because a page with the specified name already exists.");
            }

            if (this.Report != null)
            {
                item.Report = this.Report;
            }

            base.InsertItem(index, item);
        }
    }
}
