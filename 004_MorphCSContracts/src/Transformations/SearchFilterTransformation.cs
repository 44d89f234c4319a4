/*
 * Configures a row filter that tests one column's values against a search text by contains,
 * starts-with, ends-with or regular-expression matching, then keeps or removes the matching rows.
 * SearchType sets the validation label, the description wording and quoting, and whether case
 * sensitivity is read, saved and documented; regex mode skips that flag. SearchString can refer to
 * parameters, so it feeds parameter collection and is validated against the project's parameters.
 * GenerateDocumentation reuses Description and adds a case-sensitivity sentence.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory(Transform.Filters)]
    [DisplayName("Filter by search")]
    [HelpTopic("searchfilter")]
    [MiniHelp("Search column values and keep or remove only the matching ones.")]
    public class SearchFilterTransformation : ActionBase
    {
        //==============================================================================
        private string _columnName = string.Empty;
        /// <summary>
        /// Contains is both the initial value and the fallback when the attribute is missing on
        /// read.
        /// </summary>
        private SearchType _searchType = SearchType.Contains;
        /// <summary>
        /// Starts as plain text; Read replaces its contents from the "value" element.
        /// </summary>
        private TypifiedText _searchString = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Ignored in regex mode: it is not saved or documented there, and Read leaves it at its
        /// previous value.
        /// </summary>
        private bool _caseSensitive;
        private bool _removeMatching;

        //==============================================================================
        public SearchFilterTransformation() : base(1, 1) { }

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public SearchType SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        public TypifiedText SearchString
        {
            get { return _searchString; }
            set { _searchString = value; }
        }

        public bool IsCaseSensitive
        {
            get { return _caseSensitive; }
            set { _caseSensitive = value; }
        }

        public bool RemoveMatching
        {
            get { return _removeMatching; }
            set { _removeMatching = value; }
        }

        //==============================================================================
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            // The label changes for regex mode, so error messages name a regular expression
            // instead of a search string.
            string searchLabel = this.SearchType == SearchType.RegularExpression ? "Regular expression" : "Search string";
            SearchString.ValidateProperties(res, searchLabel, true, proj.Parameters);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Non-regex search text is quoted by passing a double quote to ToString, while
                    // a regex gets an empty string and is shown unquoted. A type not listed in the
                    // switch leaves the phrase empty.
                    var actionType = RemoveMatching ? "Remove rows" : "Keep rows";
                    string searchType = string.Empty;
                    switch (this.SearchType)
                    {
                        case SearchType.Contains:
                            searchType = " containing " + SearchString.ToString("\""); break;
                        case SearchType.StartsWith:
                            searchType = " starting with " + SearchString.ToString("\""); break;
                        case SearchType.EndsWith:
                            searchType = " ending with " + SearchString.ToString("\""); break;
                        case SearchType.RegularExpression:
                            searchType = " matching regex " + SearchString.ToString(string.Empty); break;
                    }
                    return actionType + " where column "
                        + ContractsUtil.ColumnName(ColumnName)
                        + " contains a value " + searchType + ".";
                }
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            SearchString.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            // Only the single filtered column is referenced.
            CollectColumnNames(new[] { ColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, "columnName", true, false);
            this.SearchType = XmlUtil.GetXAttributeEnumValue<SearchType>(data, "searchType", SearchType.Contains);
            SearchString.Read(data.Element("value"));
            // Case sensitivity is read only for non-regex types, matching the condition Save uses.
            if (this.SearchType != SearchType.RegularExpression)
                IsCaseSensitive = XmlUtil.GetXAttributeBoolValue(data, "caseSensitive", false);
            RemoveMatching = XmlUtil.GetXAttributeBoolValue(data, "removeMatching", false);
        }

        public override XElement Save(string name)
        {
            var action = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(action, "columnName", ColumnName, false);
            action.Add(new XAttribute("searchType", this.SearchType));
            action.Add(SearchString.Save("value"));
            // Skipped for regex, so regex steps carry no caseSensitive attribute.
            if (this.SearchType != SearchType.RegularExpression)
                action.Add(new XAttribute("caseSensitive", IsCaseSensitive));
            action.Add(new XAttribute("removeMatching", RemoveMatching));
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The documentation text is the Description string, followed by the case sentence for
            // non-regex searches.
            step.Description.AddText(Description);
            if (this.SearchType != SearchType.RegularExpression)
                step.Description.AddText(IsCaseSensitive ? " Search is case sensitive." : " Search is not case sensitive.");
        }
    }
}
