/*
 * Defines a single-input action that finds a search value and removes it, or replaces it, either
 * in every column or in a listed set of columns. AllowPartialMatch and ReplaceMatchingPart are
 * stored, saved and used to word the documentation; an empty ReplaceValue turns the action into a
 * removal. The column list counts only when ReplaceInAllColumns is false, and validation, column
 * collection, reading, saving and documentation all skip it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    [MiniHelp("Remove or replace a value across selected columns."), DisplayName("Table-wide replace"), ActionCategory("Transform", "Advanced")]
    [HelpTopic("massreplace")]
    public class MassReplaceTransformation : ActionBase
    {
        #region Properties

        private string searchValue = string.Empty;
        private bool allowPartialMatch;
        private string replaceValue = string.Empty;
        private bool replaceMatchingPart = false;
        /// <summary>
        /// Starts as true, so a new action applies to all columns and the column list is ignored.
        /// </summary>
        private bool replaceInAllColumns = true;
        /// <summary>
        /// Used only when ReplaceInAllColumns is false.
        /// </summary>
        private StringCollection columnNames = new StringCollection();

        public MassReplaceTransformation() : base(1, 1) { }

        public string SearchValue
        {
            get { return searchValue; }
            set { searchValue = value; }
        }

        public bool AllowPartialMatch
        {
            get { return allowPartialMatch; }
            set { allowPartialMatch = value; }
        }

        public string ReplaceValue
        {
            get { return replaceValue; }
            set { replaceValue = value; }
        }

        public bool ReplaceMatchingPart
        {
            get { return replaceMatchingPart; }
            set { replaceMatchingPart = value; }
        }

        public bool ReplaceInAllColumns
        {
            get { return replaceInAllColumns; }
            set { replaceInAllColumns = value; }
        }

        public StringCollection ColumnNames
        {
            get { return columnNames; }
            set { columnNames = value; }
        }
        #endregion

        #region ActionBase members

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The extra true argument is passed on to ValidationUtil; SearchValue is the only
            // required string here.
            ValidationUtil.ValidateRequiredStringProperty(res, SearchValue, "SearchValue", true);
            // Choosing specific columns with an empty list is an error; with ReplaceInAllColumns
            // set, an empty list is fine.
            if (!ReplaceInAllColumns && !ColumnNames.Any()) res.Add("Column names list must have at least one column if transformation doesn't apply to all columns.");
            if (IsFirstInputCalculated)
            {
                // Listed columns are checked against the input only once it has been calculated.
                if (!ReplaceInAllColumns) ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
            }
        }

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid) return null;
                // Chooses the wording from the list size; for example, three listed columns give
                // "3 given columns" and one gives "a given column".
                string what = ReplaceInAllColumns ? "any column" : ColumnNames.Count == 1 ? "a given column" : ColumnNames.Count + " given columns";
                // An empty or null ReplaceValue means removal, so the description says "Remove"
                // rather than "Replace".
                if (String.IsNullOrEmpty(ReplaceValue))
                    return "Remove value " + StringUtil.InDoubleQuotes(SearchValue) + " in " + what; // delete
                else
                    return "Replace value " + StringUtil.InDoubleQuotes(SearchValue) + " with " + StringUtil.InDoubleQuotes(ReplaceValue) + " in " + what; // replace
            }
        }

        public override void CollectColumnNames()
        {
            // Only listed columns are reported; in all-columns mode no column names are collected.
            if (!ReplaceInAllColumns) CollectColumnNames(ColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            
            SearchValue = data.GetXAttributeValue("searchValue", true);
            AllowPartialMatch = data.GetXAttributeBoolValue("allowPartialMatch", false);
            ReplaceValue = data.GetXAttributeValue("replaceValue", true);
            ReplaceMatchingPart = data.GetXAttributeBoolValue("replaceMatchingPart", false);
            // A missing attribute reads as false here, not as the field's default of true. Save
            // always writes this attribute, so elements produced by Save carry the real setting.
            ReplaceInAllColumns = data.GetXAttributeBoolValue("replaceInAllColumns", false);
            // The column list is read only in selected-columns mode and only when the element is
            // present; otherwise ColumnNames keeps whatever it already held.
            if (!ReplaceInAllColumns && data.Element("ColumnNames") != null)
                ColumnNames.Read(data.Element("ColumnNames"));
        }

        public override XElement Save(string name)
        {
            XElement saveElement = base.Save(name);
            saveElement.AddStringAttributeIfNotEmpty("searchValue", SearchValue, false);
            saveElement.AddStringAttributeIfNotEmpty("replaceValue", ReplaceValue, false);
            // The three flags are always written, whatever their value.
            saveElement.Add(
                new XAttribute("allowPartialMatch", AllowPartialMatch),
                new XAttribute("replaceMatchingPart", ReplaceMatchingPart),
                new XAttribute("replaceInAllColumns", ReplaceInAllColumns)
           );
            // A column list set while all-columns mode is on is not persisted.
            if (!ReplaceInAllColumns) saveElement.Add(ColumnNames.Save("ColumnNames"));
            return saveElement;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            string what = ReplaceInAllColumns ? "all columns" : "selected columns";
            string replaceHow = ReplaceMatchingPart ? "matching part of the value" : "the whole value";
            string desc = null;
            // Produces, for example, "Remove value X from all columns." When ReplaceValue is
            // empty, the partial-match flags do not affect the wording.
            if (String.IsNullOrEmpty(ReplaceValue))
                desc = String.Format("Remove value {0} from {1}.", ContractsUtil.FormatValue(SearchValue), what); // delete
            else
                desc = String.Format("Replace {0}value {1} with {2} by replacing {3} in {4}.",
                    AllowPartialMatch ? "partially matching " : null, ContractsUtil.FormatValue(SearchValue), ContractsUtil.FormatValue(ReplaceValue), replaceHow, what); // replace
            step.Description.AddText(desc);
            // In selected-columns mode, the chosen columns follow the sentence as a bulleted list.
            if (!ReplaceInAllColumns) step.Items.Add(new List(ListType.Unordered, ColumnNames));
        }
        #endregion
    }
}
