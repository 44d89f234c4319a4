using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Localization;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// A collection of database columns to column names/values mappings.
    /// </summary>
    public class MatchingDbColumnCollection : XmlPersistableCollection<MatchingDbColumn>
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public MatchingDbColumnCollection()
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public MatchingDbColumnCollection(IEnumerable<MatchingDbColumn> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Gets the XML element name when reading and writing the instance to XML.
        /// </summary>
        protected override string ElementName
        {
            get { return DisplayText.alr(14782596); }
        }

        /// <summary>
        /// Validates our properties.
        /// </summary>
        /// <param name="res">The ValidationResult object that we will return as a result.</param>
        /// <param name="parameters">List of all defined input parameters.</param>
        /// <param name="metaDataset">Internal computed metaDataset.</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // Unlike MatchingColumnCollection, an empty collection does not stop validation here;
            // the loop simply has nothing to check.
            if (Count == 0)
                res.Add(DisplayText.alr(14786518));
            foreach (var mdc in this)
                mdc.ValidateProperties(res, parameters, metaDataset);
            // Names are lowercased before the duplicate check, so "Id" and "ID" count as the same
            // database column. ToLower uses the current culture.
            ValidationUtil.ValidateDuplicateNames(res, DbColumnNamesInLowerCase, DisplayText.alr(14771744), false);
            // Only entries that are column names take part. Two rows mapping the same constant or
            // parameter are not reported as duplicates.
            ValidationUtil.ValidateDuplicateNames(res, ColumnNamesInLowerCase, DisplayText.alr(14770500), false);
        }

        /// <summary>
        /// Collect parameters.
        /// </summary>
        /// <param name="names">List to add the parameter names to.</param>
        public void CollectParameterNames(List<string> names)
        {
            // Appends without clearing or de-duplicating, so calling this twice adds the names
            // twice.
            names.AddRange(ParameterNames);
        }

        /// <summary>
        /// Collect columns.
        /// </summary>
        /// <param name="names">List to add the column names to.</param>
        public void CollectColumnNames(List<string> names)
        {
            names.AddRange(ColumnNames);
        }

        /// <summary>
        /// Gets all database column names.
        /// </summary>
        public IEnumerable<string> DbColumnNames
        {
            // These properties are lazy LINQ queries, so they reflect the collection's contents at
            // enumeration time.
            get { return this.Select(d => d.DbColumnName); }
        }

        /// <summary>
        /// Gets all database column names in lower case.
        /// </summary>
        public IEnumerable<string> DbColumnNamesInLowerCase
        {
            // Each DbColumnName must be non-null here, because ToLower is called on it.
            get { return DbColumnNames.Select(d => d.ToLower()); }
        }

        /// <summary>
        /// Gets all column names, not ordered.
        /// </summary>
        public IEnumerable<string> ColumnNames
        {
            get { return this.Where(d => d.ColumnNameOrValue.IsColumnName).Select(d => d.ColumnNameOrValue.Value); }
        }

        /// <summary>
        /// Gets name pair collection of column names (<c>ColumnName</c> -> <c>DbColumnName</c>)that the user has explicitly mapped.
        /// </summary>
        public NamePairCollection ColumnMappings
        {
            // A new NamePairCollection is built on each call, so changes to it do not affect this
            // collection.
            get { return new NamePairCollection(this.Where(d => d.ColumnNameOrValue.IsColumnName).Select(d => new NamePair(d.ColumnNameOrValue.Value, d.DbColumnName))); }
        }

        /// <summary>
        /// Gets all column names in lower case. Column names are not ordered.
        /// </summary>
        public IEnumerable<string> ColumnNamesInLowerCase
        {
            get { return ColumnNames.Select(d => d.ToLower()); }
        }

        /// <summary>
        /// Gets all parameter names.
        /// </summary>
        public IEnumerable<string> ParameterNames
        {
            get { return this.Where(d => d.ColumnNameOrValue.IsParameter).Select(d => d.ColumnNameOrValue.Value); }
        }

        /// <summary>
        /// Clone objects.
        /// </summary>
        /// <returns>Clone.</returns>
        public MatchingDbColumnCollection Clone()
        {
            return new MatchingDbColumnCollection(this.Select(p => p.Clone()));
        }

        /// <summary>
        /// Generates documentation.
        /// </summary>
        /// <param name="step">The step in which to create the content.</param>
        public void GenerateDocumentation(Step step)
        {
            // Two-column table: a header row, then one row per mapping in collection order.
            var tt = new Morph.CSContracts.Documentation.Table(2);
            tt.AddRow(DisplayText.alr(14782619), DisplayText.alr(14782531));
            foreach (var c in this)
                tt.AddRow(new Paragraph(c.DbColumnName), new Paragraph(c.ColumnNameOrValue.ToString(string.Empty, DisplayText.alr(14764031), true, string.Empty)));
            step.Items.Add(tt);
        }
    }
}
