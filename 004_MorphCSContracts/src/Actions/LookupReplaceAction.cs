/*
 * Configures a step that replaces substrings in text columns using find/replace pairs from a
 * second, lookup table, where one column holds the strings to find and another holds the
 * replacements. Assigning LookupTable sets the lookup table's output as SecondInput and caches the
 * table's name. The SecondTable overrides let base-class code reach that table and its name
 * through the same members. Validation, Description, CollectColumnNames, XML read/save, Clone and
 * documentation all branch on ReplaceInAllColumns, and they use ColumnNames only when it is false.
 * The column list is therefore saved and read only in the specific-columns mode.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Res = Morph.CSContracts.Properties.Resources;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Replace with lookup")]
    [HelpTopic("replacewithlookup")]
    [MiniHelp("Replace substrings in one or many columns using a lookup table.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.CleanseData)]
    [ActionCapability(ActionCapability.ReplaceValues)]
    public class LookupReplaceAction : ActionBase
    {
        /// <summary>
        /// Table holding the find/replace pairs; the LookupTable setter keeps SecondInput in step
        /// with it.
        /// </summary>
        private Table lookupTable;
        private string substringsColumnName = string.Empty;
        private string replaceColumnName = string.Empty;
        /// <summary>
        /// Cached name that LookupTableName returns while lookupTable is null; it keeps the last
        /// name seen after the table is cleared.
        /// </summary>
        private string lookupTableName = string.Empty;
        /// <summary>
        /// True by default, so a new action searches all text type columns and ColumnNames starts
        /// out unused.
        /// </summary>
        private bool replaceInAllColumns = true;
        private StringCollection columnNames = new StringCollection();

        #region Constructor

        /// <summary>
        /// The base receives 2 and 1; the second slot is filled through SecondInput when
        /// LookupTable is assigned.
        /// </summary>
        public LookupReplaceAction() : base(2, 1) {}

        #endregion

        #region Properties

        [PropertyDisplayName("Column with substrings to find")]
        [PropertyDescription("Strings in this column are searched and replaced. Case insensitive.")]
        public string SubstringsColumnName
        {
            get { return this.substringsColumnName; }
            set { this.substringsColumnName = value; }
        }

        [PropertyDisplayName("Column with replacement strings")]
        [PropertyDescription("Strings in this column replace the searched strings.")]
        public string ReplaceColumnName
        {
            get { return this.replaceColumnName; }
            set { this.replaceColumnName = value; }
        }

        [PropertyDisplayName("Apply to all text type columns")]
        [PropertyDescription("Active if all columns should be searched. Uncheck to select specific columns.")]
        public bool ReplaceInAllColumns
        {
            get { return this.replaceInAllColumns; }
            set { this.replaceInAllColumns = value; }
        }

        [PropertyDisplayName(Constants.ColumnNamesDisplayName)]
        [PropertyDescription(Constants.ColumnNamesDescriptionMultiple, "if ReplaceInAllColumns is False.")]
        public StringCollection ColumnNames
        {
            get { return this.columnNames; }
            set { this.columnNames = value; }
        }

        [PropertyDisplayName("Lookup table")]
        [PropertyDescription("The lookup table must have columns with substrings to find and the replacement strings.")]
        [PropertyType(CsPropertyType.Table)]
        public Table LookupTable
        {
            get { return this.lookupTable; }
            // Clearing the table also clears SecondInput but leaves lookupTableName as it was, so
            // LookupTableName still reports the old name.
            set
            {
                this.lookupTable = value;
                if (this.lookupTable != null)
                {
                    this.SecondInput = this.lookupTable.Output;
                    this.lookupTableName = this.lookupTable.Name;
                }
                else
                {
                    this.SecondInput = null;
                }
            }
        }

        [NonProperty]
        public string LookupTableName
        {
            // The live table's name wins over the cache, so a renamed table shows its current
            // name; the setter only changes the cache, which is read only while lookupTable is
            // null.
            get { return this.lookupTable != null ? this.lookupTable.Name : this.lookupTableName; }
            set { this.lookupTableName = value; }
        }

        /// <summary>
        /// SecondTable and SecondTableName forward to the lookup-table members, so setting
        /// SecondTable runs the same SecondInput wiring as LookupTable.
        /// </summary>
        public override Table SecondTable
        {
            get { return LookupTable; }
            set { LookupTable = value; }
        }

        public override string SecondTableName
        {
            get { return LookupTableName; }
            set { LookupTableName = value; }
        }

        public override string SecondTablePropertyName => nameof(LookupTable);

        public override string SecondTablePropertyDisplayName => nameof(LookupTable);

        #endregion

        #region Validation

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference comparison: only a rename of the table held here updates the cached name,
            // and while that table is set the getter still returns the table's own Name.
            if (table == SecondTable)
                LookupTableName = newName;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.SubstringsColumnName, "Column with substrings to find");
            ValidationUtil.ValidateRequiredStringProperty(res, this.ReplaceColumnName, "Column with replacement strings");

            // Ordinal, case-sensitive comparison, so names that differ only by case pass; two
            // empty names also match, which adds this error next to the two required-property
            // errors.
            if (this.SubstringsColumnName == this.ReplaceColumnName)
                res.AddError(new Error("Column with substrings to find and column with replacement strings must be two separate columns."));

            // ColumnNames is required only when the search is limited to specific columns.
            if (!this.ReplaceInAllColumns && CollectionUtil.IsListNullOrEmpty(this.ColumnNames))
                res.Add(Res.ValidationErrorNoColumns);

            // Column existence is checked against the lookup table's output dataset only once the
            // second input has been calculated; until then these two checks are skipped.
            if (this.IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, this.LookupTable.Output.Dataset, this.SubstringsColumnName, this.LookupTable.Name);
                ValidationUtil.ValidateColumnExistence(res, this.LookupTable.Output.Dataset, this.ReplaceColumnName, this.LookupTable.Name);
            }
        }

        #endregion

        #region Properties

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Null while properties are invalid; otherwise the text is "Replace strings in
                    // all text type columns, using lookup table " plus the formatted table name,
                    // or a column count from QuantityString in specific-columns mode.
                    string description1 = this.ReplaceInAllColumns ? "all text type columns" : ContractsUtil.QuantityString(this.ColumnNames.Count, "column");
                    string description2 = ContractsUtil.TableName(this.LookupTableName);

                    return "Replace strings in " + description1 + ", using lookup table " + description2;
                }
                return null;
            }
        }

        #endregion

        #region Input/Output Columns

        public override void CollectColumnNames()
        {
            // Registers the two lookup-table column names first, then the chosen target columns,
            // but only in specific-columns mode.
            CollectColumnNames(new[] { this.SubstringsColumnName, this.ReplaceColumnName });

            if (!this.ReplaceInAllColumns)
                CollectColumnNames(this.ColumnNames);
        }

        #endregion

        #region IO

        public override void ReadOverride(XElement data)
        {
            this.SubstringsColumnName = XmlUtil.GetXAttributeValue(data, "substringsColumnName", true);
            this.ReplaceColumnName = XmlUtil.GetXAttributeValue(data, "replaceColumnName", true);
            this.ReplaceInAllColumns = XmlUtil.GetXAttributeBoolValue(data, "replaceInAllColumns", true);
            // ColumnNames is read only in specific-columns mode, matching Save, which writes that
            // element only then; otherwise the list keeps its current contents.
            if (!this.ReplaceInAllColumns)
                this.ColumnNames.Read(data.Element("ColumnNames"));
        }

        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            // Empty column names are left out of the XML, while replaceInAllColumns is always
            // written.
            XmlUtil.AddStringAttributeIfNotEmpty(data, "substringsColumnName", this.SubstringsColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(data, "replaceColumnName", this.ReplaceColumnName);
            data.Add(XmlUtil.CreateAttribute("replaceInAllColumns", this.ReplaceInAllColumns));
            if (!this.ReplaceInAllColumns)
                data.Add(this.ColumnNames.Save("ColumnNames"));

            return data;
        }

        #endregion

        #region Clone

        public override ActionBase Clone()
        {
            LookupReplaceAction result = Clone<LookupReplaceAction>();

            result.SubstringsColumnName = this.SubstringsColumnName;
            result.ReplaceColumnName = this.ReplaceColumnName;
            result.ReplaceInAllColumns = this.ReplaceInAllColumns;
            // ColumnNames is cloned so that the copy and the original do not share one collection;
            // the lookup table is not assigned in this method.
            result.ColumnNames = this.ColumnNames.Clone();

            return result;
        }

        #endregion

        #region Documentation

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            Paragraph description = step.Description;

            // In specific-columns mode the sentence just says "columns", and the chosen names
            // follow as an unordered list.
            string columns = this.ReplaceInAllColumns ? "all text type columns" : "columns";
            description.AddText("Find and replace substrings in " + columns + ", using lookup table ");
            description.AddTableName(this.LookupTableName);
            description.AddText($"(search column {ContractsUtil.ColumnName(this.SubstringsColumnName)}, replace column {ContractsUtil.ColumnName(this.ReplaceColumnName)}).");

            if (!this.ReplaceInAllColumns)
                step.Items.Add(new List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
        }

        #endregion
    }
}
