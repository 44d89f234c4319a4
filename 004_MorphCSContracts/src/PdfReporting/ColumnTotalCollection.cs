using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The totals of a report table, keyed by column name: one total per column.
    /// </summary>
    public class ColumnTotalCollection : XmlPersistableKeyedCollection<string, ColumnTotal>
    {
        protected override string ElementName
        {
            get { return "columntotal"; }
        }

        /// <summary>
        /// The names of the columns that have a total, in order.
        /// </summary>
        public IEnumerable<string> ColumnNames
        {
            get { return this.Select(t => t.ColumnName); }
        }

        protected override string GetKeyForItem(ColumnTotal item)
        {
            return item.ColumnName;
        }

        /// <summary>
        /// A copy holding copies of the totals, so an editor can keep it as it was before an edit.
        /// </summary>
        public ColumnTotalCollection Clone()
        {
            ColumnTotalCollection result = new ColumnTotalCollection();
            foreach (ColumnTotal total in this)
            {
                result.Add(new ColumnTotal(total.ColumnName, total.Aggregation) { Result = total.Result });
            }
            return result;
        }
    }
}
