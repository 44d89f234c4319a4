/*
 * Holds the settings for a single-input step that searches for SearchValue and replaces it with
 * ReplaceValue, across every column or across the ColumnNames list. An empty ReplaceValue switches
 * Description and GenerateDocumentation to a shorter text with no replacement value.
 * ReplaceInAllColumns gates the column list throughout: validation, column collection, persistence
 * and the documentation list use it only when the flag is false.
 */
using System.Xml.Linq;
using System.ComponentModel;
using System.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Replace or remove a specified value across all or selected columns.
    /// </summary>
    [DisplayName("Table-wide replace")]
    [Tags(new[] { "Advanced" })]
    [HelpTopic("massreplace")]
    [MiniHelp("Remove or replace a value across selected columns.")]
    public class MassReplaceTransformation : TransformationBase
    {
        private string _searchValue;
        // In this class it only shapes the documentation text, adding a format argument when a
        // replacement is given.
        private bool _allowPartialMatch;
        private string _replaceValue;
        // Selects the suffix used in the documentation text for the replace form.
        private bool _replaceMatchingPart;
        // Set to true by the constructor, but ReadOverride falls back to false when the attribute
        // is missing.
        private bool _replaceInAllColumns;
        private StringCollection _columnNames;

        #region Constructor

        public MassReplaceTransformation()
            : base(1, 1)
        {
			_searchValue = string.Empty;
			_replaceValue = string.Empty;
            _replaceInAllColumns = true;
            _columnNames = new StringCollection();
        }
        #endregion

        #region Properties
        
        public string SearchValue
        {
            get { return _searchValue; }
            set { _searchValue = value; }
        }
        
        public bool AllowPartialMatch
        {
            get { return _allowPartialMatch; }
            set { _allowPartialMatch = value; }
        }

        public string ReplaceValue
        {
            get { return _replaceValue; }
            set { _replaceValue = value; }
        }

        public bool ReplaceMatchingPart
        {
            get { return _replaceMatchingPart; }
            set { _replaceMatchingPart = value; }
        }
        
        public bool ReplaceInAllColumns
        {
            get { return _replaceInAllColumns; }
            set { _replaceInAllColumns = value; }
        }

        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }
        #endregion

        #region Validation

        #region Overrides of TransformationBase
        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, SearchValue, r.ia(-1102641490), true);
			
            // A selected-columns replace needs at least one column; the all-columns mode ignores
            // the list.
            if (!ReplaceInAllColumns && !ColumnNames.Any())
                res.Add(r.ia(-1102604565));

            // Listed columns are checked in the first input only in selected-columns mode and only
            // once that input is calculated.
            if (IsFirstInputCalculated && !ReplaceInAllColumns)
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames, null);
        }
        #endregion
        #endregion

        #region Overrides

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                    return null;
                // Worked case: with two listed columns, the target is the count 2 joined to a
                // fixed text. A single column uses a separate text of its own.
                string target = ReplaceInAllColumns ? r.ia(-1102584927) : 
                    (ColumnNames.Count == 1 ? r.ia(-1102581222) : ColumnNames.Count + r.ia(-1102581237));

                // string.IsNullOrEmpty sends both a null and an empty ReplaceValue down the
                // shorter branch with no replacement.
                if (string.IsNullOrEmpty(ReplaceValue))
                    return r.ia(-1102582010) + Util.InDoubleQuotes(SearchValue) + r.ia(-1102585044) + target;
                else
                    return r.ia(-1102643166) + Util.InDoubleQuotes(SearchValue) + r.ia(-1102608306) + Util.InDoubleQuotes(ReplaceValue) + r.ia(-1102585044) + target;
            }
        }

        public override void CollectColumnNames()
        {
            // In all-columns mode no names are reported, even if the list still holds some.
            if (!ReplaceInAllColumns)
                CollectColumnNames(ColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            SearchValue = XmlUtil.GetXAttributeValue(data, r.ia(-1102641479), true);
            AllowPartialMatch = XmlUtil.GetXAttributeBoolValue(data, r.ia(-1102641525), false);
            ReplaceValue = XmlUtil.GetXAttributeValue(data, r.ia(-1102641437), true);
            ReplaceMatchingPart = XmlUtil.GetXAttributeBoolValue(data, r.ia(-1102641410), false);
            ReplaceInAllColumns = XmlUtil.GetXAttributeBoolValue(data, r.ia(-1102641456), false);
            // The list is read only in selected-columns mode and only when its element exists.
            if (!ReplaceInAllColumns)
                if (data.Element(r.ia(-1102585285)) != null)
                    ColumnNames.Read(data.Element(r.ia(-1102585285)));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102641479), SearchValue);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102641437), ReplaceValue);
            // The three flags are always written, so the false fallback in ReadOverride applies
            // only to elements that lack them.
            res.Add(new XAttribute(r.ia(-1102641525), AllowPartialMatch), new XAttribute(r.ia(-1102641410), ReplaceMatchingPart), new XAttribute(r.ia(-1102641456), ReplaceInAllColumns));
            // The list is saved only in selected-columns mode, mirroring ReadOverride.
            if (!ReplaceInAllColumns)
                res.Add(ColumnNames.Save(r.ia(-1102585285)));
            return res;
        }

        public override TransformationBase Clone()
        {
            // ColumnNames is set to ColumnNames.Clone() instead of the original reference; the
            // other members are assigned directly.
            return new MassReplaceTransformation
                       {
                           SearchValue = SearchValue,
                           ReplaceValue = ReplaceValue,
                           AllowPartialMatch = AllowPartialMatch,
                           ReplaceMatchingPart = ReplaceMatchingPart,
                           ReplaceInAllColumns = ReplaceInAllColumns,
                           ColumnNames = ColumnNames.Clone(),
                       };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Target and suffix are chosen up front, though the suffix appears only in the replace
            // form.
            var target = ReplaceInAllColumns ? r.ia(-1102641656) : r.ia(-1102641622);
            var suffix = ReplaceMatchingPart ? r.ia(-1102641537) : r.ia(-1102641564);

            string text = null;
            // The removal form fills two format slots, the search value and the target. The
            // replace form fills five, and its first argument is null when AllowPartialMatch is
            // false, which string.Format renders as an empty string.
            if (string.IsNullOrEmpty(ReplaceValue))
                text = string.Format(r.ia(-1102641576), ContractsUtil.FormatValue(SearchValue), target);
            else
                text = string.Format(r.ia(-1102641232), AllowPartialMatch ? r.ia(-1102641180) : null, ContractsUtil.FormatValue(SearchValue), ContractsUtil.FormatValue(ReplaceValue), suffix, target);
            
            step.Description.AddText(text);

            if (!ReplaceInAllColumns)
            {
                // Selected columns are listed under the sentence as an unordered list.
                step.Items.Add(new List(ListType.Unordered, ColumnNames));
            }
        }
        #endregion
    }
}
