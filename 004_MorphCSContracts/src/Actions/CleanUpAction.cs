/*
 * Holds the settings of a clean-up step: which columns it applies to and which removal rules are
 * on. It turns them into validation errors, a one-line description, XML and documentation text.
 * ColumnsMode decides which column field matters: Single uses ColumnName, Selected uses
 * ColumnNames, and All uses neither. NumberOfRules counts the seven rule flags, and that count
 * drives both Description and GenerateDocumentation. ReadOverride and Save use the same attribute
 * keys, and both handle the particular-values settings and the Values set only in Single mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    // Remove values from a column using one or more rules
    // Unlike Filter, it doesn't remove rows but makes cells empty
    [ActionCategory("Transform", new string[] { "Basic" })]
    [DisplayName("Clean up")]
    [MiniHelp("Remove values from a column using one or more rules. Unlike Filter, it doesn't remove rows but makes cells empty.")]
    [HelpTopic("cleanup")]
    [ActionCapability(ActionCapability.CleanseData)]
    public class CleanUpAction : ActionBase, IActionWithInitializableColumn
    {
        // Decides whether columnName or columnNames is read by validation, persistence, column
        // collection and Description.
        private CleanUpColumnsMode columnsMode;

        private string columnName;

        // Used only in Selected mode; the constructor makes it an empty collection rather than
        // null.
        private StringCollection columnNames;
        
        private bool removeNumbers;

        private bool removeAllButNumbers;

        private bool removeText;

        private bool removeAllButText;

        private bool removeWhitespaceOnly;

        private bool removeErrors;

        private bool removeParticularValues;

        // Not counted by NumberOfRules, so it is not a rule of its own; it only switches which
        // texts Description and GenerateDocumentation use for the particular-values rule.
        private bool removeSelectedParticularValues;

        // The cell values the particular-values rule works with; only Single mode reads and saves
        // them.
        private CellSet values;

        // Gives the string and both collections non-null starting values. All rule flags start
        // false except removeSelectedParticularValues, which starts true.
        public CleanUpAction()
            : base(1, 1)
        {
            this.columnName = string.Empty;
            this.columnNames = new StringCollection();
            this.removeSelectedParticularValues = true;
            this.values = new CellSet();
        }

        public CleanUpColumnsMode ColumnsMode
        {
            get { return this.columnsMode; }
            set { this.columnsMode = value; }
        }

        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        public StringCollection ColumnNames
        {
            get { return this.columnNames; }
            set { this.columnNames = value; }
        }

        public bool RemoveNumbers
        {
            get { return this.removeNumbers; }
            set { this.removeNumbers = value; }
        }

        public bool RemoveAllButNumbers
        {
            get { return this.removeAllButNumbers; }
            set { this.removeAllButNumbers = value; }
        }

        public bool RemoveText
        {
            get { return this.removeText; }
            set { this.removeText = value; }
        }

        public bool RemoveAllButText
        {
            get { return this.removeAllButText; }
            set { this.removeAllButText = value; }
        }

        public bool RemoveWhitespaceOnly
        {
            get { return this.removeWhitespaceOnly; }
            set { this.removeWhitespaceOnly = value; }
        }

        public bool RemoveErrors
        {
            get { return this.removeErrors; }
            set { this.removeErrors = value; }
        }

        public bool RemoveParticularValues
        {
            get { return this.removeParticularValues; }
            set { this.removeParticularValues = value; }
        }

        public bool RemoveSelectedParticularValues
        {
            get { return this.removeSelectedParticularValues; }
            set { this.removeSelectedParticularValues = value; }
        }

        public CellSet Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

        // Methods
        public void InitializeColumnName(string columnName)
        {
            // Fills ColumnName only in Single mode and only while it is null or empty, so a column
            // already chosen is never overwritten; in other modes the argument is ignored.
            if ((this.ColumnsMode == CleanUpColumnsMode.Single) && string.IsNullOrEmpty(this.ColumnName))
                this.ColumnName = columnName;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Only the fields used by the current mode are checked, so All mode adds no errors
            // here.
            if (this.ColumnsMode == CleanUpColumnsMode.Single)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, dw.alr(14769715), false);
                // Whether the column exists can only be checked once the first input is
                // calculated; before that only the name itself is required.
                if (this.IsFirstInputCalculated)
                    ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, this.ColumnName, null);                
            }
            else if (this.ColumnsMode == CleanUpColumnsMode.Selected)
            {
                // An empty or null list adds one error, and the duplicate-name check then runs as
                // well.
                if (CollectionUtil.IsListNullOrEmpty(this.ColumnNames))
                    res.Add(dw.alr(14768336));
                ValidationUtil.ValidateDuplicateNames(res, this.ColumnNames, dw.alr(14770500), false);
                if (this.IsFirstInputCalculated)
                    ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.ColumnNames, null);
            }            
        }

        // Gives a value from 0 to 7. Example: with RemoveText and RemoveErrors set it returns 2,
        // so Description uses the several-rules form instead of naming a rule.
        private int NumberOfRules
        {
            get
            {
                int num = 0;
                if (this.RemoveNumbers)
                    num += 1;
                if (this.RemoveAllButNumbers)
                    num += 1;
                if (this.RemoveText)
                    num += 1;
                if (this.RemoveAllButText)
                    num += 1;
                if (this.RemoveWhitespaceOnly)
                    num += 1;
                if (this.RemoveErrors)
                    num += 1;
                if (this.RemoveParticularValues)
                    num += 1;
                return num;
            }
        }

        public override string Description
        {
            get
            {
                // Returns null whenever the properties are invalid, so a step that fails
                // validation has no description.
                if (ArePropertiesValid)
                {
                    // str1 is the column part that ends every returned description; in Selected
                    // mode with an empty list it stays empty.
                    var str1 = string.Empty;
                    if (ColumnsMode == CleanUpColumnsMode.Single)
                        str1 = ContractsUtil.ColumnName(this.ColumnName);
                    else if (ColumnsMode == CleanUpColumnsMode.All)
                        str1 = dw.alr(14770519);
                    else if (ColumnsMode == CleanUpColumnsMode.Selected)
                    {
                        // Example: ColumnNames [A, B, C] gives the formatted name of A, a joining
                        // text, then ContractsUtil.QuantityString for 3 - 1 = 2 further columns.
                        if (ColumnNames.Count == 1)
                            str1 = ContractsUtil.ColumnName(ColumnNames[0]);
                        else if (ColumnNames.Count > 1)
                            str1 = ContractsUtil.ColumnName(ColumnNames[0]) + dw.alr(14762970) + ContractsUtil.QuantityString(ColumnNames.Count - 1, dw.alr(14770601));
                    }
                    // With no rules or with several, no rule is named: a fixed prefix, plus a
                    // suffix in the several-rules case, surrounds the column part.
                    if (this.NumberOfRules == 0)
                        return dw.alr(14770619) + str1;
                    if (this.NumberOfRules > 1)
                        return dw.alr(14770582) + str1 + dw.alr(14770672);
                    var str2 = string.Empty;
                    // Exactly one flag is set at this point, so the else-if order only finds which
                    // one it is.
                    if (this.RemoveNumbers)
                        str2 = dw.alr(14770636);
                    else if (this.RemoveAllButNumbers)
                        str2 = dw.alr(14770727);
                    else if (this.RemoveText)
                        str2 = dw.alr(14770691);
                    else if (this.RemoveAllButText)
                        str2 = dw.alr(14770786);
                    else if (this.RemoveWhitespaceOnly)
                        str2 = dw.alr(14770754);
                    else if (this.RemoveErrors)
                        str2 = dw.alr(14770865);
                    else if (this.RemoveParticularValues)
                    {
                        str2 = this.RemoveSelectedParticularValues ? dw.alr(14770844) : dw.alr(14770827);
                        // An empty value list gets its own text. One or two values are shown in
                        // full; with more, the first two values are followed by a count of the rest.
                        if (this.Values.Count == 0)
                            str2 = str2 + dw.alr(14770922);
                        else
                        {
                            // Example: values x, y, z, w give x and y, each formatted by
                            // ContractsUtil.CellValue and followed by the same closing text, then
                            // the count 4 - 2 = 2.
                            str2 = str2 + ContractsUtil.CellValue(this.Values.First()) + dw.alr(14774246);
                            if (this.Values.Count >= 2)
                                str2 = str2 + dw.alr(14770937) + ContractsUtil.CellValue(this.Values.ElementAt(1)) + dw.alr(14774246);
                            if (this.Values.Count > 2)
                                str2 = str2 + dw.alr(14770937) + (this.Values.Count - 2).ToString() + dw.alr(14770884);
                        }
                        // The closing text depends on RemoveSelectedParticularValues in the same
                        // way as the opening text chosen above.
                        str2 = str2 + (this.RemoveSelectedParticularValues ? dw.alr(14770978) : dw.alr(14770904));
                    }
                    // The rule text comes first and the column part last.
                    return str2 + str1;
                }
                return null;
            }
        }

        // Other Methods
        public override void CollectColumnNames()
        {
            // Reports only the columns that the current mode refers to; All mode adds none.
            if (this.ColumnsMode == CleanUpColumnsMode.Single)
                CollectColumnNames(this.ColumnName);
            else if (this.ColumnsMode == CleanUpColumnsMode.Selected)
                CollectColumnNames(this.ColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // XML without a mode attribute is read as Single mode.
            ColumnsMode = XmlUtil.GetXAttributeEnumValue<CleanUpColumnsMode>(data, dw.alr(14770990), CleanUpColumnsMode.Single);
            // Only the column field for the mode is read; the other one keeps the value it already
            // had.
            if (ColumnsMode == CleanUpColumnsMode.Single)
                ColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14763378), true, false);
            else if (ColumnsMode == CleanUpColumnsMode.Selected)                
                ColumnNames.Read(data.Element(dw.alr(14768621)));
            // Each of these flags becomes false when its attribute is absent.
            RemoveNumbers = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14770944), false);
            RemoveAllButNumbers = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14770964), false);
            RemoveText = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771054), false);
            RemoveAllButText = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771071), false);
            RemoveWhitespaceOnly = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771030), false);
            RemoveErrors = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771121), false);
            // The particular-values settings are read only in Single mode, as Save writes them. In
            // other modes RemoveParticularValues, RemoveSelectedParticularValues and Values keep
            // their current values.
            if (ColumnsMode == CleanUpColumnsMode.Single)
            {
                RemoveParticularValues = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771076), false);
                if (RemoveParticularValues)
                {
                    // Here an absent attribute gives false, whereas the constructor starts this
                    // flag as true.
                    RemoveSelectedParticularValues = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14771169), false);
                    Values.Read(data.Element(dw.alr(14771142)));
                }
            }
        }

        public override XElement Save(string name)
        {
            // The mode and six rule flags are always added to the base element; their keys must
            // stay the same as the ones ReadOverride looks up.
            var res = base.Save(name);
            res.Add(XmlUtil.CreateAttribute(dw.alr(14770990), this.ColumnsMode),
                    XmlUtil.CreateAttribute(dw.alr(14770944), this.RemoveNumbers),
                    XmlUtil.CreateAttribute(dw.alr(14770964), this.RemoveAllButNumbers),
                    XmlUtil.CreateAttribute(dw.alr(14771054), this.RemoveText),
                    XmlUtil.CreateAttribute(dw.alr(14771071), this.RemoveAllButText),
                    XmlUtil.CreateAttribute(dw.alr(14771030), this.RemoveWhitespaceOnly),
                    XmlUtil.CreateAttribute(dw.alr(14771121), this.RemoveErrors));            
            // An empty ColumnName writes no attribute at all.
            if (this.ColumnsMode == CleanUpColumnsMode.Single)
                XmlUtil.AddStringAttributeIfNotEmpty(res, dw.alr(14763378), this.ColumnName, false);
            else if (this.ColumnsMode == CleanUpColumnsMode.Selected)
                res.Add(this.ColumnNames.Save(dw.alr(14768621)));
            // The particular-values flag is written only in Single mode. The selected flag and the
            // Values element are written only when that rule is also on.
            if (this.ColumnsMode == CleanUpColumnsMode.Single)
            {
                res.Add(XmlUtil.CreateAttribute(dw.alr(14771076), this.RemoveParticularValues));
                if (this.RemoveParticularValues)
                {
                    res.Add(XmlUtil.CreateAttribute(dw.alr(14771169), this.RemoveSelectedParticularValues));
                    res.Add(this.Values.Save(dw.alr(14771142)));    
                }
            }
            return res;
        }

        public override ActionBase Clone()
        {
            // ColumnNames and Values receive their own Clone() results instead of sharing this
            // action's instances; the other fields are copied directly.
            var res = base.Clone<CleanUpAction>();
            res.ColumnsMode = this.ColumnsMode;
            res.ColumnName = this.ColumnName;
            res.ColumnNames = this.ColumnNames.Clone();
            res.RemoveNumbers = this.RemoveNumbers;
            res.RemoveAllButNumbers = this.RemoveAllButNumbers;            
            res.RemoveText = this.RemoveText;
            res.RemoveAllButText = this.RemoveAllButText;
            res.RemoveWhitespaceOnly = this.RemoveWhitespaceOnly;
            res.RemoveErrors = this.RemoveErrors;
            res.RemoveParticularValues = this.RemoveParticularValues;
            res.RemoveSelectedParticularValues = this.RemoveSelectedParticularValues;
            res.Values = this.Values.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {            
            // A step with no rules, or whose only rule is particular values with an empty Values
            // set, gets one fixed sentence and nothing else.
            if ((this.NumberOfRules == 0) || ((this.NumberOfRules == 1) && this.RemoveParticularValues && (!this.Values.Any())))
            {
                step.Description.AddText(dw.alr(14771155), null);
                return;
            }
            // num counts the rules other than particular values. Example: RemoveNumbers,
            // RemoveErrors and RemoveParticularValues give 3 - 1 = 2, so the plural heading, a
            // two-item list and the particular-values paragraph are written.
            var num = this.NumberOfRules - (this.RemoveParticularValues ? 1 : 0);
            if (num > 0)
            {
                step.Description.AddText(dw.alr(14771237) + ContractsUtil.ColumnName(this.ColumnName), null);
                // The heading text differs for one listed rule and for several.
                if (num == 1)
                    step.Description.AddText(dw.alr(14771212), null);
                else                
                    step.Description.AddText(dw.alr(14771305), null);
                // Bullets follow the same fixed flag order that NumberOfRules uses.
                var list = new List(ListType.Unordered);
                if (this.RemoveNumbers)
                    list.AddText(dw.alr(14771267));
                if (this.RemoveAllButNumbers)
                    list.AddText(dw.alr(14771288));
                if (this.RemoveText)
                    list.AddText(dw.alr(14771376));
                if (this.RemoveAllButText)
                    list.AddText(dw.alr(14771337));
                if (this.RemoveWhitespaceOnly)
                    list.AddText(dw.alr(14771429));
                if (this.RemoveErrors)
                    list.AddText(dw.alr(14771406));
                step.Items.Add(list);

                if (this.RemoveParticularValues)
                {
                    step.AddParagraph(dw.alr(14771490) + (this.RemoveSelectedParticularValues ? dw.alr(14771463) : dw.alr(14771510)) + dw.alr(14771477));
                }
            }
            // When particular values is the only rule, this sentence replaces the heading and
            // list. It reuses the two alternative opening texts from Description.
            if ((num == 0) && this.RemoveParticularValues)
            {
                step.Description.AddText(this.RemoveSelectedParticularValues ? dw.alr(14770844) : dw.alr(14770827), null);
                step.Description.AddText(dw.alr(14771561) + ContractsUtil.ColumnName(this.ColumnName) + dw.alr(14771527), null);
            }           
            // Whenever this rule is on, its values follow as a bullet list of their string forms.
            if (this.RemoveParticularValues)            
                step.Items.Add(new List(ListType.Unordered, this.Values.ToStrings()));            
        }
    }
}
