/*
 * Defines a two-input action that selects columns whose names match values in a column of a
 * second, lookup table. Attaching a Table through LookupTable also sets SecondInput and copies the
 * table's name. LookupTableName then prefers the attached table's live name over the stored
 * string. The SecondTable overrides route the base class's generic second-table handling to these
 * properties. Only LookupColumnName and IgnoreCase are read and saved here, and IgnoreCase is used
 * only in the generated documentation.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [Attributes.MiniHelp("Select columns which names exist in another table.")]
    [Attributes.ActionCategory("Transform", "Advanced")]
    [Attributes.DisplayName("Select by lookup")]
    [Attributes.HelpTopic("selectbylookup")]
    public class SelectColumnsWithLookupTransformation : ActionBase
    {
        public SelectColumnsWithLookupTransformation()
            : base(2, 1)
        { }

        private string _lookupColumnName = string.Empty;
        private bool _ignoreCase;

        public string LookupColumnName
        {
            get { return _lookupColumnName; }
            set { _lookupColumnName = value; }
        }

        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }

        /// <summary>
        /// Setting a table wires its Output in as the second input and records its name. Setting
        /// null clears the second input but keeps the last stored name in _lookupTableName.
        /// </summary>
        private Table _lookupTable;
        public Table LookupTable
        {
            get { return _lookupTable; }
            set
            {
                _lookupTable = value;
                if (_lookupTable != null)
                {
                    this.SecondInput = _lookupTable.Output;
                    this.LookupTableName = _lookupTable.Name;
                }
                else
                    this.SecondInput = null;
            }
        }

        /// <summary>
        /// Fallback name used only while no table is attached. The getter below ignores it whenever
        /// _lookupTable is set.
        /// </summary>
        private string _lookupTableName = string.Empty;
        public string LookupTableName
        {
            get { return _lookupTable != null ? _lookupTable.Name : _lookupTableName; }
            set { _lookupTableName = value; }
        }

        public override Table SecondTable
        {
            get { return this.LookupTable; }
            set { this.LookupTable = value; }
        }

        public override string SecondTableName
        {
            get { return this.LookupTableName; }
            set { this.LookupTableName = value; }
        }

        /// <summary>
        /// Returns the property name as a string, so renaming LookupTableName requires updating
        /// this literal.
        /// </summary>
        public override string SecondTablePropertyName
        {
            get { return "LookupTableName"; }
        }
        
        /// <summary>
        /// Stores the new name only for the attached lookup table; renames of other tables are
        /// ignored. While the table stays attached, the getter already returns its live Name, so
        /// the stored copy matters after it is detached.
        /// </summary>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            if (table == SecondTable)
                LookupTableName = newName;
        }

        /// <summary>
        /// The lookup column name is always required. Its existence is checked against the lookup
        /// table's output dataset only once the second input has been calculated.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "LookupColumnName", false);
            if (this.IsSecondInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, this.LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
        }

        public override string Description
        {
            get 
            {
                // Built only when properties are valid; otherwise null. The table name comes from
                // LookupTableName, so it may be the stored name when no table is attached.
                if (ArePropertiesValid)
                {
                    return "Select columns which names match a value in column " + ContractsUtil.ColumnName(LookupColumnName) +
                        " in " + ContractsUtil.TableName(LookupTableName) + ".";
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(LookupColumnName);
        }

        /// <summary>
        /// A missing IgnoreCase attribute reads as false, matching the attribute Save always
        /// writes.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            LookupColumnName = XmlUtil.GetXAttributeValue(data, "LookupColumnName", true, false);
            IgnoreCase = XmlUtil.GetXAttributeBoolValue(data, "IgnoreCase", false);
        }

        public override XElement Save(string name)
        {
            var result = base.Save(name);
            // An empty LookupColumnName is left out of the element rather than written as an empty
            // attribute.
            XmlUtil.AddStringAttributeIfNotEmpty(result, "LookupColumnName", LookupColumnName, false);
            result.Add(new XAttribute("IgnoreCase", IgnoreCase));
            return result;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            var par = step.Description;
            par.AddText("Select columns which names match a value in column ");
            par.AddColumnName(LookupColumnName);
            par.AddText(" in ");
            // Uses LookupTableName, so a stored name is used when no table is attached.
            par.AddTableName(LookupTableName, true);
            par.AddText(".");
            if (IgnoreCase)
                par.AddText(" (ignoring case)");
        }
    }
}
