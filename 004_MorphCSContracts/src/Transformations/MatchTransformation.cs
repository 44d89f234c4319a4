/*
 * Defines a two-input action that checks whether each value of ColumnName matches any value in
 * LookupColumnName of a lookup table. MatchMode chooses the kind of match, with Fuzzy also using
 * EditDistance, and NoMatchOption decides how non-matching rows are marked, with UseDefault
 * bringing in the DefaultValue expression. EditDistance and DefaultValue are validated, saved and
 * read only under their triggering mode or option. The lookup table is held as a live reference
 * plus a stored name, and the ActionBase second-table members forward to them as in the other
 * lookup actions.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [DisplayName("Match"), MiniHelp("Find if values of a column match values in another table.")]
    [ActionCategory("Transform", "Advanced"), HelpTopic("match")]
    public class MatchTransformation : ActionBase
    {
        private string columnName = string.Empty;
        private string lookupColumnName = string.Empty;
        /// <summary>
        /// Affects the description and documentation wording, and decides whether EditDistance is
        /// saved and read.
        /// </summary>
        private MatchMode matchMode;
        private bool caseSensitive;
        private NoMatchOption noMatchOption;
        private Table lookupTable;
        private string lookupTableName = string.Empty;
        private TypifiedExpression defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
        /// <summary>
        /// Starts at 1; it is written and read back only in Fuzzy mode.
        /// </summary>
        private int editDistance = 1;

        public MatchTransformation() : base(2, 1) { }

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

        public MatchMode MatchMode
        {
            get { return matchMode; }
            set { matchMode = value; }
        }

        public bool CaseSensitive
        {
            get { return caseSensitive; }
            set { caseSensitive = value; }
        }

        public NoMatchOption NoMatchOption
        {
            get { return noMatchOption; }
            set { noMatchOption = value; }
        }

        public TypifiedExpression DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public int EditDistance
        {
            get { return editDistance; }
            set { editDistance = value; }
        }

        public Table LookupTable
        {
            get { return lookupTable; }
            // Attaching sets the second input from the table's output and copies its name;
            // detaching clears only the input, so the last name remains for display.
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
            // A live table's name takes precedence over the stored copy.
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
            // Must stay equal to the LookupTable property's name.
            get { return "LookupTable"; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Only a rename of the exact table instance held here updates the stored name.
            if (table == SecondTable) LookupTableName = newName;
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "ColumnName");
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "LookupColumnName");
            // The default expression is validated only when UseDefault is chosen.
            if (NoMatchOption == NoMatchOption.UseDefault) DefaultValue.ValidateProperties(res, "DefaultValue", true);
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
            }
            // Only LookupColumnName is checked against the lookup table, and only after its output
            // has been calculated.
            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
            }
        }

        public override string Description
        {
            get
            {
                // Fuzzy mode gets its own phrase; every other mode shares "Check match".
                string simpleSpoken = MatchMode == MatchMode.Fuzzy  ? "Check fuzzy match" : "Check match";
                // Null is returned for invalid settings even though the phrase was chosen first.
                if (!ArePropertiesValid) return null;
                // A space separates the phrase and the column name.
                return simpleSpoken + " " + ContractsUtil.ColumnName(ColumnName) + " with " + ContractsUtil.ColumnName(LookupColumnName) + " in " + ContractsUtil.TableName(LookupTableName);
            }
        }

        public override void CollectParameterNames()
        {
            // Default-value parameters count as referenced only under UseDefault.
            if (NoMatchOption == NoMatchOption.UseDefault) DefaultValue.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(new string[] { ColumnName, LookupColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue("columnName", true);
            LookupColumnName = data.GetXAttributeValue("lookupColumnName", true);
            // Missing attributes fall back to Contains, false and KeepOriginal.
            MatchMode = data.GetXAttributeEnumValue("matchMode", MatchMode.Contains);
            CaseSensitive = data.GetXAttributeBoolValue("caseSensitive", false);
            NoMatchOption = data.GetXAttributeEnumValue("noMatchOption", NoMatchOption.KeepOriginal);
            // These reads mirror Save. The default expression and the edit distance are read only
            // under UseDefault and Fuzzy respectively; otherwise the existing values stay as they
            // are.
            if (NoMatchOption == NoMatchOption.UseDefault) DefaultValue.Read(data.Element("DefaultValue"));
            // If a Fuzzy element has no editDistance attribute, the value read is 0, not the
            // field's starting 1.
            if (MatchMode == MatchMode.Fuzzy) EditDistance = data.GetXAttributeIntValue("editDistance", 0);
        }

        public override XElement Save(string name)
        {
            XElement saveElement = base.Save(name);
            saveElement.AddStringAttributeIfNotEmpty("columnName", ColumnName, false);
            saveElement.AddStringAttributeIfNotEmpty("lookupColumnName", LookupColumnName, false);
            // The mode, case flag and option are always written as attributes.
            saveElement.Add(new XAttribute("matchMode", MatchMode));
            saveElement.Add(new XAttribute("caseSensitive", CaseSensitive));
            saveElement.Add(new XAttribute("noMatchOption", NoMatchOption));
            if (NoMatchOption == NoMatchOption.UseDefault) saveElement.Add(DefaultValue.Save("DefaultValue"));
            // The edit distance is persisted only for fuzzy matching.
            if(MatchMode == MatchMode.Fuzzy) saveElement.Add(new XAttribute("editDistance", EditDistance));
            return saveElement;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            Paragraph p = step.Description;
            p.AddText("Check if value(s) in column ");
            p.AddColumnName(ColumnName);
            // The phrase is picked by passing MatchMode's integer value together with four
            // candidate phrases; the fuzzy one embeds the current EditDistance, for example "(the
            // maximum edit distance = 2)".
            string matchType = HelperUtil.Choose((int)MatchMode, " value is among values", " value contains a value",
                " value contains a word",  " value has a fuzzy match with a value (the maximum edit distance = " + EditDistance + ")");
            p.AddText(matchType);
            p.AddText(" from column ");
            p.AddColumnName(LookupColumnName);
            p.AddText(" in ");
            p.AddTableName(LookupTableName);
            // Forms a second sentence, for example " If a match is found, mark it as \"Yes\",
            // otherwise leave it unchanged.", with the closing part picked by NoMatchOption's
            // integer value.
            string q = this.MatchMode == MatchMode.Fuzzy ? " If a value is found (for a given fuzzy match threshold), mark it as " : " If a match is found, mark it as ";
            q += HelperUtil.Choose<string>((int)NoMatchOption, "\"Yes\", otherwise leave it unchanged", "\"Yes\", otherwise mark it as \"No\"", "\"Yes\", otherwise mark as default value");
            q += ".";
            p.AddText(q);
            // Under UseDefault, the default expression follows as its own paragraph, flagged by
            // whether it is a constant.
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
            }
        }      
        #endregion
    }
}
