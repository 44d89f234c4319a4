/*
 * Configures a filter step that keeps or removes rows depending on whether one column's values
 * contain, start with, end with or match a search text, which may refer to project parameters. The
 * chosen SearchType drives several places: the validation caption, the Description wording, and
 * whether case sensitivity is saved, read and documented at all. Case sensitivity is skipped
 * throughout for regular expressions. Description is reused as the opening text of the generated
 * documentation.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    [DisplayName("Filter by search"), Tags("Filters"), HelpTopic("searchfilter"), MiniHelp("Search column values and keep or remove only matching ones.")]
    public class SearchFilterTransformation : TransformationBase
    {
        private string column;
        private SearchType searchType;
        private TypifiedText searchString;
        private bool isCaseSensitive;
        private bool removeMatching;
        public SearchFilterTransformation()
          : base(1, 1)
        {
            // SearchType stays at its enum default and both flags stay false; ReadOverride falls
            // back to Contains when the Type attribute is absent.
            ColumnName = String.Empty;
            SearchString = new TypifiedText(TypifiedTextType.Text);
        }

        public string ColumnName
        {
            get { return column; }
            set { column = value; }
        }
        public SearchType SearchType
        {
            get { return searchType; }
            set { searchType = value; }
        }
        public TypifiedText SearchString
        {
            get { return searchString; }
            set { searchString = value; }
        }
        public bool IsCaseSensitive
        {
            get { return isCaseSensitive; }
            set { isCaseSensitive = value; }
        }
        public bool RemoveMatching
        {
            get { return removeMatching; }
            set { removeMatching = value; }
        }
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Only the presence of a column name is checked; it is not checked against the input's
            // columns.
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            // The caption only changes the wording of errors: "Regular expression" for regex
            // searches, "Search string" otherwise.
            var searchStringCaption = (this.searchType == SearchType.RegularExpression) ? "Regular expression" : "Search string";
            searchString.ValidateProperties(res, searchStringCaption, true, proj.Parameters);
        }
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    string removeCaption = (removeMatching) ? "Remove" : "Keep";
                    string searchCriterion = "";
                    // The substring modes render the search text with the "substring" label and
                    // regex mode with an empty label; a SearchType outside these four cases leaves
                    // the criterion empty.
                    switch (searchType)
                    {
                        case SearchType.Contains: searchCriterion = "contain " + searchString.ToString("substring") + ""; break;
                        case SearchType.StartsWith: searchCriterion = "start with " + searchString.ToString("substring") + ""; break;
                        case SearchType.EndsWith: searchCriterion = "end with " + searchString.ToString("substring") + ""; break;
                        case SearchType.RegularExpression: searchCriterion = "match regular expression " + searchString.ToString(String.Empty) + ""; break;
                    }
                    // With RemoveMatching false and a StartsWith search this yields "Keep rows,
                    // where column " plus the formatted name, " values start with ", then the
                    // rendered search text.
                    return $"{removeCaption} rows, where column {ContractsUtil.ColumnName(ColumnName)} values {searchCriterion}";
                }
                else
                {
                    return null;
                }
            }
        }
        public override void CollectParameterNames()
        {
            searchString.CollectParameterNames(RefParameterNames);
        }
        public override void CollectColumnNames()
        {
            CollectColumnNames(new string[] { ColumnName });
        }
        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, "Column", true);
            // Type must be read before IsCaseSensitive because it decides whether that attribute
            // is read at all; for a regex step IsCaseSensitive keeps its current value, false on a
            // new instance.
            searchType = XmlUtil.GetXAttributeEnumValue(data, "Type", SearchType.Contains);
            searchString.Read(data.Element("SearchString"));
            if (searchType != SearchType.RegularExpression)
            {
                IsCaseSensitive = XmlUtil.GetXAttributeBoolValue(data, "IsCaseSensitive", false);
            }
            RemoveMatching = XmlUtil.GetXAttributeBoolValue(data, "RemoveMatching", false);
        }
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "Column", ColumnName);
            res.Add(new XAttribute("Type", searchType));
            res.Add(searchString.Save("SearchString"));
            // Case sensitivity is not written for regex searches, matching ReadOverride.
            if (searchType != SearchType.RegularExpression)
            {
                res.Add(new XAttribute("IsCaseSensitive", isCaseSensitive));
            }
            res.Add(new XAttribute("RemoveMatching", RemoveMatching));
            return res;
        }
        public override TransformationBase Clone()
        {
            // SearchString is passed through Clone; the other members are a string, an enum and
            // two bools.
            return new SearchFilterTransformation()
            {
                ColumnName = ColumnName,
                SearchType = searchType,
                SearchString = searchString.Clone(),
                IsCaseSensitive = isCaseSensitive,
                RemoveMatching = RemoveMatching,
            };
        }
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(Description);
            // Regex steps get no case-sensitivity note, consistent with Save and ReadOverride
            // skipping that flag for them.
            if (searchType != SearchType.RegularExpression)
            {
                step.Description.AddText(isCaseSensitive ? " (Search is case sensitive)" : " (Search is case insensitive)");
            }
        }
    }
}
