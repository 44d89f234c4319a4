using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Methods to replace a value in multiple fields.
    /// </summary>
    [DisplayName("Table-wide replace")]
    [HelpTopic("massreplace")]
    [MiniHelp("Remove or replace a value across selected columns.")]
    [ActionCategory("Transform", new[] { "Advanced" })]
    [ActionCapability(ActionCapability.CleanseData)]
    [ActionCapability(ActionCapability.ReplaceValues)]
    public partial class MassReplaceAction : ActionBase
	{
        private bool _allowPartialMatch;
        private bool _replaceMatchingPart;
        private string _searchValue = string.Empty;
        private string _replaceValue = string.Empty;
        private bool _replaceInAllColumns = true;
        private StringCollection _columnNames = [];

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MassReplaceAction() : base(ActionInputs.One, ActionOutputs.One)
        {
        }

        /// <summary>
        /// Pattern to search in the column(s).
        /// </summary>
        public string SearchValue
        {
            // Any non-empty string is accepted here; validation only requires a non-empty value.
            get { return _searchValue; }
            set { _searchValue = value; }
        }

        /// <summary>
        /// If true, then the search value will perform partial matches.
        /// In other words, <c>Foobar</c> will match the search value <c>Foo</c>.
        /// </summary>
        public bool AllowPartialMatch
        {
            get { return _allowPartialMatch; }
            set { _allowPartialMatch = value; }
        }

        /// <summary>
        /// The value to use to replace the found values in the column(s).
        /// </summary>
        /// <remarks>
        /// <para>Empty string = replace with nothing = delete.</para>
        /// <para>Null is not allowed.</para>
        /// </remarks>
        public string ReplaceValue
        {
            get { return _replaceValue; }
            set { _replaceValue = value; }
        }

        /// <summary>
        /// If true, then only the matching part (<see cref="AllowPartialMatch"/>) is replaced.
        /// The other parts of the existing text will remain.
        /// If false, then the existing text will be completely overwritten with the new text.
        /// </summary>
        public bool ReplaceMatchingPart
        {
            get { return _replaceMatchingPart; }
            set { _replaceMatchingPart = value; }
        }

        /// <summary>
        /// If true, search in all columns. If false, 
        /// search only in the specified columns.
        /// </summary>
        public bool ReplaceInAllColumns
        {
            get { return _replaceInAllColumns; }
            set { _replaceInAllColumns = value; }
        }

        /// <summary>
        /// List of columns in which we should search.
        /// </summary>
        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        /// <summary>
        /// Validates our properties.
        /// </summary>
        /// <param name="res">The ValidationResult object that we will return as a result.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The search value must be non-empty. The replace value is not validated, so an empty
            // one is allowed and means the match is removed.
            ValidationUtil.ValidateRequiredStringProperty(res, SearchValue, dw.alr(14785721), true);
            // An explicit column list is only required when the action is limited to chosen
            // columns.
            if (!ReplaceInAllColumns && !ColumnNames.Any())
                res.Add(dw.alr(14768336));

            // Column existence can only be checked once the first input's metadata is calculated.
            // Before that there is no dataset to compare the names against.
            if (IsFirstInputCalculated && !ReplaceInAllColumns)
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
        }

        /// <summary>
        /// Gets a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // The columns part of the description is either the all-columns text or a
                    // count of the chosen columns, built from ColumnNames.Count.
                    var columnsStr = ReplaceInAllColumns ? dw.alr(14770519) : ContractsUtil.QuantityString(ColumnNames.Count, dw.alr(14768412));

                    // A null or empty replace value gets the removal wording, and no replacement
                    // is quoted.
                    if (string.IsNullOrEmpty(ReplaceValue))
                        return dw.alr(14770844) + StringUtil.InDoubleQuotes(SearchValue) + dw.alr(14766532) + columnsStr;
                    else
                        return dw.alr(14779717) + StringUtil.InDoubleQuotes(SearchValue) + dw.alr(14775862) + StringUtil.InDoubleQuotes(ReplaceValue) + dw.alr(14766532) + columnsStr;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Collects all column names that are affected by this action.
        /// </summary>
        public override void CollectColumnNames()
        {
            // In all-columns mode no specific names are reported, even if ColumnNames still holds
            // entries.
            if (!ReplaceInAllColumns)
                CollectColumnNames(ColumnNames);
        }

        /// <summary>
        /// Reads data for this action from an XML element.
        /// </summary>
        /// <param name="data">The XML element that contains the data.</param>
        public override void ReadOverride(XElement data)
        {
            SearchValue = XmlUtil.GetXAttributeValue(data, dw.alr(14785676), true);
            AllowPartialMatch = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14785694));
            ReplaceValue = XmlUtil.GetXAttributeValue(data, dw.alr(14785782), true);
            ReplaceMatchingPart = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14785737));
            ReplaceInAllColumns = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14784746));
            // ReplaceInAllColumns must be read before this check. The list is loaded only in
            // chosen-columns mode and only when the element exists; otherwise the current
            // collection is left as it is.
            if (!ReplaceInAllColumns && data.Element(dw.alr(14768621)) != null)
                ColumnNames.Read(data.Element(dw.alr(14768621)));
        }

        /// <summary>
        /// Converts this object into XML inside the specified parent element.
        /// </summary>
        /// <param name="name">The name of the parent node to create.</param>
        /// <returns>The created element containing all the data.</returns>
        public override XElement Save(string name)
        {
            var xe = base.Save(name);
            // String attributes are written only when non-empty. The three flags are always
            // written.
            XmlUtil.AddStringAttributeIfNotEmpty(xe, dw.alr(14785676), SearchValue);
            XmlUtil.AddStringAttributeIfNotEmpty(xe, dw.alr(14785782), ReplaceValue);
            xe.Add(
                XmlUtil.CreateAttribute(dw.alr(14785694), AllowPartialMatch),
                XmlUtil.CreateAttribute(dw.alr(14785737), ReplaceMatchingPart),
                XmlUtil.CreateAttribute(dw.alr(14784746), ReplaceInAllColumns));
            // The column list is saved only in the mode that uses it, matching the read side. A
            // list kept while all-columns mode is on is not persisted.
            if (!ReplaceInAllColumns)
                xe.Add(ColumnNames.Save(dw.alr(14768621)));
            return xe;
        }

        /// <summary>
        /// Creates a clone (deep copy) of this ActionBase.
        /// </summary>
        /// <returns>
        /// A clone (deep copy) of this ActionBase.
        /// </returns>
		public override ActionBase Clone()
		{
            var res = base.Clone<MassReplaceAction>();
            res.SearchValue = SearchValue;
            res.AllowPartialMatch = AllowPartialMatch;
            res.ReplaceValue = ReplaceValue;
            res.ReplaceMatchingPart = ReplaceMatchingPart;
            res.ReplaceInAllColumns = ReplaceInAllColumns;
            // The list is cloned so the copy and the original do not share one collection.
            res.ColumnNames = ColumnNames.Clone();
            return res;
		}
    }
}
