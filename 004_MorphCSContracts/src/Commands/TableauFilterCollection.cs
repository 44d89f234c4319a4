/*
 * Holds a list of TableauFilter items and applies each operation to every item. Validation,
 * column-name collection and parameter-name collection loop over the filters, and each adds to the
 * shared result list. Clone builds a new collection from cloned filters. The documentation is a
 * three-column table of name, type and value. Persistence comes from XmlPersistableCollection,
 * with "Filters" as the element name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    using Table = Morph.CSContracts.Documentation.Table;
    public class TableauFilterCollection : XmlPersistableCollection<TableauFilter>
    {
        #region Constructors

        public TableauFilterCollection()
            : base()
        {
        }

        public TableauFilterCollection(IEnumerable<TableauFilter> items)
            : base()
        {
            // The items are enumerated once here, so a lazy sequence such as the one from Clone
            // runs at this point.
            this.AddRange(items);
        }

        #endregion

        #region Overridden Methods

        protected override string ElementName
        {
            // The element name supplied to the persistable base class.
            get { return "Filters"; }
        }

        #endregion

        #region Public Methods

        public IEnumerable<string> Names
        {
            // Lazily evaluated, so each enumeration reflects the collection's current contents.
            get { return this.Select(filter => filter.Name); }
        }

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            foreach (var filter in this)
            {
                // Every filter adds its errors to the same ErrorCollection, so no error from one
                // filter stops the others.
                filter.ValidateProperties(res, parameters, metaDataset);
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            foreach (var filter in this)
            {
                filter.CollectColumnNames(refColumnNames);
            }
        }

        public void CollectParameterNames(List<string> refParameterNames)
        {
            foreach (var filter in this)
            {
                filter.CollectParameterNames(refParameterNames);
            }
        }

        public TableauFilterCollection Clone()
        {
            // Each filter is cloned, so the copy shares no filter instances with this collection.
            return new TableauFilterCollection(this.Select(filter => filter.Clone()));
        }

        public void GenerateDocumentation(Step step)
        {
            // Header row first, then one row per filter, with values formatted as in
            // TableauFilter.DisplayName.
            var table = new Table(3);
            table.AddRow("Name", "Type", "Value");

            foreach (TableauFilter filter in this)
            {
                table.AddRow(filter.Name, filter.TypeHint.GetEnumDescription(), filter.Value.ToString("Quote list elements", "; ", false, string.Empty));
            }

            step.Items.Add(table);
        }
        #endregion
    }
}
