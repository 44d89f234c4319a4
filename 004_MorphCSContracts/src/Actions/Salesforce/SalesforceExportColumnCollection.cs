/*
 * Holds the export column definitions for a Salesforce export as a list that can be saved to and
 * read from XML. It exposes the local column names and the Salesforce column names as projections
 * over the items, and builds deep copies through each column's own Clone.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions.Salesforce
{
    public class SalesforceExportColumnCollection : XmlPersistableCollection<SalesforceExportColumn>
    {
        public SalesforceExportColumnCollection()
            : base()
        {
        }

        public SalesforceExportColumnCollection(IEnumerable<SalesforceExportColumn> items)
            : base()
        {
            AddRange(items);
        }

        /// <summary>
        /// Both name properties are re-evaluated on each enumeration, so they reflect later
        /// additions or removals rather than a snapshot taken when first read.
        /// </summary>
        public IEnumerable<string> ColumnNames { get { return this.Select(x => x.ColumnName); } }

        public IEnumerable<string> SalesforceColumnNames { get { return this.Select(x => x.SalesforceColumnName); } }

        protected override string ElementName
        {
            get { return "SalesforceExportColumn"; }
        }

        public SalesforceExportColumnCollection Clone()
        {
            return new SalesforceExportColumnCollection(this.Select(x => x.Clone()));
        }
    }
}
