using Morph.CSContracts.Errors;
using Morph.CSContracts.Attributes;
using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Third type of macro item used in the flow model to find out if values of a column match values in another table.
    /// </summary>
    [DisplayName("Match")]
    [HelpTopic("match")]
    [MiniHelp("Find if values of a column match values in another table.")]
    [ActionCategory("Transform", new[] { "Advanced" })]
    [ActionCapability(ActionCapability.Match)]
    public class MatchAction : ActionBase, IActionWithInitializableColumn
	{
        private string _columnName = string.Empty;
        private string _lookupColumnName = string.Empty;
        private MatchMode _matchMode;
        private bool _caseSensitive;
        private string _lookupTableName = string.Empty;
        private Table _lookupTable;
        private NoMatchOption _noMatchOption;
        // Starts as a constant expression so it is never null by default. Validation, parameter
        // collection, save and clone all dereference it.
        private TypifiedExpression _defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
        // This default of 1 applies only to new instances. ReadOverride falls back to 0 when a
        // fuzzy action has no stored distance.
        private int _editDistance = 1;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MatchAction() : base(ActionInputs.Two, ActionOutputs.One)
        {
        }

        /// <summary>
        /// Gets/sets the name of the column whose value we are matching.
        /// </summary>
        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        /// <summary>
        /// Gets/sets the name of the column of the lookup table that we check for matching column values.
        /// </summary>
        public string LookupColumnName
        {
            get { return _lookupColumnName; }
            set { _lookupColumnName = value; }
        }

        /// <summary>
        /// Gets/sets what kind of matching should be performed.
        /// </summary>
        public MatchMode MatchMode
        {
            get { return _matchMode; }
            set { _matchMode = value; }
        }

        /// <summary>
        /// Gets/sets if case matters for at least one partial match. False by default.
        /// </summary>
        public bool CaseSensitive
        {
            get { return _caseSensitive; }
            set { _caseSensitive = value; }
        }

        /// <summary>
        /// Set the option to use when no match were found in the lookup table.
        /// </summary>
        public NoMatchOption NoMatchOption
        {
            get { return _noMatchOption; }
            set { _noMatchOption = value; }
        }

        /// <summary>
        /// Use this default value if <c>NoMatchOption</c> is set to <c>UseDefault</c>. May be null otherwise.
        /// </summary>
        public TypifiedExpression DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Sets the minimum edit distance to used when <c>MatchMode</c> is set to Fuzzy.
        /// </summary>
        public int EditDistance
        {
            get { return _editDistance; }
            set { _editDistance = value; }
        }

        /// <summary>
        /// Internal lookup table to use in the match.
        /// </summary>
        public Table LookupTable
        {
            get { return _lookupTable; }
            set 
            { 
                // Keeps SecondInput in step with the lookup table: it becomes the table's output,
                // and assigning null clears it.
                _lookupTable = value;
                if (_lookupTable != null)
                {
                    SecondInput = _lookupTable.Output;
                    LookupTableName = _lookupTable.Name;
                }
                else
                    SecondInput = null;
            }
        }

        /// <summary>
        /// The name of the internal table to lookup in.
        /// </summary>
        public string LookupTableName
        {
            // While a table is attached, its own name wins. The stored name is returned only when
            // no table is attached.
            get { return _lookupTable != null ? _lookupTable.Name : _lookupTableName; }
            set { _lookupTableName = value;}
        }

        /// <summary>
        /// Internal lookup table to use in the match. Same as <see cref="LookupTable"/>.
        /// </summary>
        public override Table SecondTable
        {
            // Forwards to LookupTable, so setting the second table through the base property also
            // updates SecondInput.
            get { return LookupTable; }
            set { LookupTable = value; }
        }

        /// <summary>
        /// The name of the internal table to lookup in. Same as <see cref="LookupTableName"/>.
        /// </summary>
        public override string SecondTableName
        {
            get { return LookupTableName; }
            set { LookupTableName = value; }
        }

        /// <summary>
        /// See base class. Name of the editor field for the second table.
        /// </summary>
        public override string SecondTablePropertyName => dw.alr(14779680);

        /// <summary>
        /// See base class. Display name of the editor field for the second table.
        /// </summary>
        public override string SecondTablePropertyDisplayName => dw.alr(14779702);

        /// <summary>
        /// The second table has been renamed. Find the property that references this table
        /// (by previous name) and rename as well.
        /// </summary>
        /// <param name="table">Table which was renamed.</param>
        /// <param name="newName">New name of table.</param>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // The table is matched by reference, not by name, so another table with the same old
            // name is not affected.
            if (ReferenceEquals(table, SecondTable))
                LookupTableName = newName;
        }

        /// <summary>
        /// See <see cref="IActionWithInitializableColumn.InitializeColumnName"/>
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            // Only fills a blank column name and never overwrites one already chosen.
            if (string.IsNullOrEmpty(ColumnName))
                ColumnName = columnName;
        }

        /// <summary>
        /// Validates our properties
        /// </summary>
        /// <param name="res">The ValidationResult object that we will return as a result.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, dw.alr(14774851));
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, dw.alr(14779657));
            // The default value is validated only when it will actually be used.
            if (NoMatchOption == NoMatchOption.UseDefault)
                DefaultValue.ValidateProperties(res, dw.alr(14779761), true);
            
            // Column existence is checked only after the matching input's metadata is calculated.
            // The lookup check passes the table name for the message.
            if (IsFirstInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
            
            if (IsSecondInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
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
                    // Fuzzy gets its own wording; every other mode shares one.
                    var type = MatchMode == MatchMode.Fuzzy ? dw.alr(14786000) : dw.alr(14786043);
                    return type + ContractsUtil.ColumnName(ColumnName) + dw.alr(14775862) + ContractsUtil.ColumnName(LookupColumnName) + dw.alr(14766532) + ContractsUtil.TableName(LookupTableName);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Collects all parameters that are referenced in this action.
        /// </summary>
        public override void CollectParameterNames()
        {
            if (NoMatchOption == NoMatchOption.UseDefault)
                DefaultValue.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collects all column names that are affected by this action.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Both the input column and the lookup column are reported as used by this action.
            CollectColumnNames(new[] { ColumnName, LookupColumnName });
        }

        /// <summary>
        /// Reads data for this action from an XML element.
        /// </summary>
        /// <param name="data">The XML element that contains the data.</param>
        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14763378), true);
            LookupColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14797276), true);
            // Missing attributes fall back to Contains and KeepOriginal.
            MatchMode = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14786013), MatchMode.Contains);
            CaseSensitive = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14786093));
            NoMatchOption = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14786049), NoMatchOption.KeepOriginal);
            // The default value element is read only in UseDefault mode, mirroring Save; otherwise
            // DefaultValue keeps its current value.
            if (NoMatchOption == NoMatchOption.UseDefault)
                DefaultValue.Read(data.Element(dw.alr(14779900)));
            // The edit distance is read only in Fuzzy mode. A missing attribute yields 0, not the
            // constructor default of 1.
            if (MatchMode == MatchMode.Fuzzy)
                EditDistance = XmlUtil.GetXAttributeIntValue(data, dw.alr(14786069), 0);
        }

        /// <summary>
        /// Converts this object into XML inside the specified parent element.
        /// </summary>
        /// <param name="name">The name of the parent node to create.</param>
        /// <returns>The created element containing all the data.</returns>
        public override XElement Save(string name)
        {
            var xe = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(xe, dw.alr(14763378), ColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(xe, dw.alr(14797276), LookupColumnName);
            // Enum and bool attributes are always written. Only the two column names are omitted
            // when empty.
            xe.Add(XmlUtil.CreateAttribute(dw.alr(14786013), MatchMode));
            xe.Add(XmlUtil.CreateAttribute(dw.alr(14786093), CaseSensitive));
            xe.Add(XmlUtil.CreateAttribute(dw.alr(14786049), NoMatchOption));
            // The default value and edit distance are written under the same conditions
            // ReadOverride uses to read them.
            if (NoMatchOption == NoMatchOption.UseDefault)
                xe.Add(DefaultValue.Save(dw.alr(14779900)));
            if (MatchMode == MatchMode.Fuzzy)
                xe.Add(XmlUtil.CreateAttribute(dw.alr(14786069), EditDistance));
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
            // Lookup table fields are not set in this method; anything beyond the listed
            // properties comes from the base clone.
            var res = base.Clone<MatchAction>();
            res.ColumnName = ColumnName;
            res.LookupColumnName = LookupColumnName;
            res.MatchMode = MatchMode;
            res.CaseSensitive = CaseSensitive;
            res.NoMatchOption = NoMatchOption;
            // DefaultValue is cloned so the copy does not share the expression object.
            res.DefaultValue = DefaultValue.Clone();
            res.EditDistance = EditDistance;
            return res;
        }

        /// <summary>
        /// Generate documentation for this action and write the result
        /// in the step.
        /// </summary>
        /// <param name="step">The step element to write the result to.</param>
        /// <param name="appendices">Appendices object in which to store appendix data.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            var p1 = step.Description;
            p1.AddText(dw.alr(14786152) + ContractsUtil.ColumnName(ColumnName) + dw.alr(14774246));
            // Choose picks by the enum's integer value, so this list must follow MatchMode's
            // numeric order. For example, value 3 picks the fourth entry, the one that includes
            // EditDistance.
            p1.AddText(HelperUtil.Choose((int)MatchMode, [dw.alr(14786119), dw.alr(14786133), dw.alr(14786214), dw.alr(14786229) + EditDistance + dw.alr(14786292)]));
            p1.AddText(dw.alr(14786300) + ContractsUtil.ColumnName(LookupColumnName) + dw.alr(14766532));
            p1.AddTableName(LookupTableName, true);

            var text2 = (MatchMode == MatchMode.Fuzzy ? dw.alr(14786306) : dw.alr(14786260));
            // The three entries are indexed by NoMatchOption's integer value and must stay in that
            // enum's order.
            text2 += HelperUtil.Choose((int)NoMatchOption, [dw.alr(14786419), dw.alr(14786382), dw.alr(14786474)]);
            text2 += dw.alr(14763319);
            p1.AddText(text2);

            step.AddParagraph(CaseSensitive ? dw.alr(14786548) : dw.alr(14786448));

            if (NoMatchOption == NoMatchOption.UseDefault)
                step.AddParagraph(new ParagraphItemBase[] { new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant) });
        }
    }
}
