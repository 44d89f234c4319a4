/*
 * Defines a two-input action that works like a spreadsheet VLOOKUP. For each row, the value in
 * ColumnName is searched for in LookupColumnName of a lookup table, and the value from
 * ReturnColumnName of the first matching row either replaces the target value or goes into a new
 * column. ValueNotFoundOption decides what happens when nothing matches. Only the UseDefault
 * choice brings in the DefaultValue expression, which is then validated, scanned for parameters,
 * read and saved. As in the other lookup actions, the table is tracked both as a live reference
 * and as a stored name, and the ActionBase second-table members forward to them.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [DisplayName("Lookup"), ActionCategory("Transform", "Basic"), HelpTopic("lookup")]
    [MiniHelp("Add or replace a column using a lookup table. It's similar to VLOOKUP function in Excel.")]
    public class LookupTransformation : ActionBase
    {
        /// <summary>
        /// Column of the first input whose values are looked up and, unless CreateNewColumn is set,
        /// overwritten.
        /// </summary>
        private string columnName = string.Empty;
        /// <summary>
        /// Column of the lookup table that is compared with the value from ColumnName.
        /// </summary>
        private string lookupColumnName = string.Empty;
        /// <summary>
        /// Column of the lookup table whose value is returned; it also names the new column when
        /// CreateNewColumn is true.
        /// </summary>
        private string returnColumnName = string.Empty;
        private Table lookupTable;
        private bool createNewColumn;
        private NoMatchOption valueNotFoundOption;
        private string lookupTableName = string.Empty;
        /// <summary>
        /// Starts as a constant expression, so a default value is always present even when
        /// UseDefault has never been chosen.
        /// </summary>
        private TypifiedExpression defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);

        public LookupTransformation() : base(2, 1) { }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public string LookupColumnName
        {
            get { return lookupColumnName; }
            set { lookupColumnName = value; }
        }

        public string ReturnColumnName
        {
            get { return returnColumnName; }
            set { returnColumnName = value; }
        }

        public bool CreateNewColumn
        {
            get { return createNewColumn; }
            set { createNewColumn = value; }
        }

        public NoMatchOption ValueNotFoundOption
        {
            get { return valueNotFoundOption; }
            set { valueNotFoundOption = value; }
        }

        public TypifiedExpression DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public Table LookupTable
        {
            get { return lookupTable; }
            // Attaching a table sets the second input to its output and copies its name. Setting
            // null clears only the input and leaves the copied name in place.
            set
            {
                lookupTable = value;
                
                if (lookupTable != null)
                {
                    SecondInput = lookupTable.Output;
                    LookupTableName = lookupTable.Name;
                }
                else SecondInput = null;
            }
        }

        public string LookupTableName
        {
            // Returns the attached table's current name in preference to the stored one.
            get { if (lookupTable != null) return lookupTable.Name; else return lookupTableName; }
            set { lookupTableName = value; }
        }

        #region ActionBase members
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

        public override string SecondTablePropertyName
        {
            // Has to equal the name of the LookupTable property.
            get { return "LookupTable"; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference comparison: renaming any other table leaves this action untouched.
            if (table == SecondTable) LookupTableName = newName;
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The target column is reported under the name "TargetColumn", not "ColumnName".
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "TargetColumn");
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "LookupColumnName");
            ValidationUtil.ValidateRequiredStringProperty(res, ReturnColumnName, "ReturnColumnName");
            
            // The default expression is checked only when it will actually be used, so a stale or
            // invalid default is ignored under the other options.
            if (ValueNotFoundOption == NoMatchOption.UseDefault)
            {
                DefaultValue.ValidateProperties(res, "DefaultValue", true);
            }
            
            // ColumnName must exist in the first input's dataset, while the lookup and return
            // columns must exist in the lookup table's output. Each check runs only once its input
            // has been calculated.
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
            }

            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, ReturnColumnName, LookupTable.Name);
            }
        }

        public override string Description
        {
            get
            {
                // When CreateNewColumn is set, the phrase names the return column, because that is
                // the column being created; otherwise it names the column being replaced.
                string verb = CreateNewColumn ? "Lookup and create a new column " + ContractsUtil.ColumnName(ReturnColumnName) :
                    "Replace value " + ContractsUtil.ColumnName(ColumnName);
                // Invalid settings give a null description even though the phrase has already been
                // built.
                if (!ArePropertiesValid) return null;
                return verb + " using rows of table " + ContractsUtil.ColumnName(LookupColumnName) + " of table " + ContractsUtil.TableName(LookupTableName);
            }
        }
        
        public override void CollectParameterNames()
        {
            // Parameters used inside the default expression are added to RefParameterNames only
            // while UseDefault is selected.
            if (ValueNotFoundOption == NoMatchOption.UseDefault) DefaultValue.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(new string[] { ColumnName, LookupColumnName, ReturnColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue("columnName", true);
            LookupColumnName = data.GetXAttributeValue("lookupColumnName", true);
            ReturnColumnName = data.GetXAttributeValue("returnColumnName", true);
            // Missing attributes fall back to false and KeepOriginal.
            CreateNewColumn = data.GetXAttributeBoolValue("createNewColumn", false);
            ValueNotFoundOption = data.GetXAttributeEnumValue("valueNotFoundOption", NoMatchOption.KeepOriginal);
            // The DefaultValue element is read only under UseDefault, which mirrors Save. Under
            // any other option, the in-memory default keeps its previous value.
            if (ValueNotFoundOption == NoMatchOption.UseDefault) DefaultValue.Read(data.Element("DefaultValue"));
        }

        public override XElement Save(string name)
        {
            XElement saveElement = base.Save(name);
            saveElement.AddStringAttributeIfNotEmpty("columnName", ColumnName, false);
            saveElement.AddStringAttributeIfNotEmpty("lookupColumnName", LookupColumnName, false);
            saveElement.AddStringAttributeIfNotEmpty("returnColumnName", ReturnColumnName, false);
            // Unlike the string attributes, the flag and the option are always written, as the
            // bool's text and the enum member's name.
            saveElement.Add(new XAttribute("createNewColumn", CreateNewColumn));
            saveElement.Add(new XAttribute("valueNotFoundOption", ValueNotFoundOption));
            // Written as a child element, not an attribute, and only when it will be used.
            if (ValueNotFoundOption == NoMatchOption.UseDefault) saveElement.Add(DefaultValue.Save("DefaultValue"));

            return saveElement;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // Builds one sentence, for example: "Search for a value matching column Code in rows
            // of table Prices, searching for all rows where its column Key matches column's value.
            // Replace values in column Code with data from the first matching row."
            Paragraph p = step.Description;
            p.AddText("Search for a value matching column ");
            p.AddColumnName(ColumnName);
            p.AddText(" in rows of table ");
            // Uses LookupTableName, so a stored name is used when no table is attached.
            p.AddTableName(LookupTableName);
            p.AddText(", searching for all rows where its column ");
            p.AddColumnName(LookupColumnName);
            p.AddText(" matches column's value. ");
            if (CreateNewColumn) { p.AddText("Create new column "); p.AddColumnName(ReturnColumnName); }
            else { p.AddText("Replace values in column "); p.AddColumnName(ColumnName); }
            p.AddText(" with data from the first matching row. ");
            // The default branch handles UseDefault and any other value not listed above. It adds
            // a separate paragraph that shows the default expression, flagged by whether that
            // expression is a constant.
            switch (ValueNotFoundOption)
            {
                case NoMatchOption.KeepOriginal: p.AddText("An error will be raised if no matching row is found."); break;
                case NoMatchOption.MakeEmpty: p.AddText("If there are no matches found in lookup table, value in target column would be emptied."); break;
                default:
                    p.AddText("If there are no matches found in lookup table, the specified value will be used: ");
                    step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
                    break;
            }
        }
        #endregion
    }
}
