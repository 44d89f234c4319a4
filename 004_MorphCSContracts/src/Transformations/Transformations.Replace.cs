/*
 * Maps chosen cell values of one column to replacement text, and persists that mapping. ReplaceSet
 * is a dictionary from Cell to string. It saves each pair as a VA element holding a V attribute
 * and a K child, and reads the same shape back. ReplaceTransformation owns one ReplaceSet together
 * with the target column name and a MissingValueOption. After loading, it runs Calculate, which
 * turns every replacement string into a Cell stored in CalculatedValues; the validation, the
 * one-line description and the generated documentation all read these same properties.
 */
namespace Morph.CSContracts.Transformations
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    /// <summary>
    /// Keys use the dictionary's default comparer for Cell, so whether two keys count as duplicates
    /// follows Cell's own equality.
    /// </summary>
    public class ReplaceSet : Dictionary<Cell, string>, IXmlPersistable
    {
        public ReplaceSet()
        {
        }

        public ReplaceSet(IDictionary<Cell, string> dict) : base(dict)
        {
        }

        public void Read(XElement data)
        {
            // Clearing first makes Read replace the whole set rather than merge into it; a
            // repeated key in the XML makes Add throw, as Dictionary.Add does on duplicates.
            this.Clear();
            foreach (XElement e in data.Elements(@"VA"))
            {
                Add(CellSet.ReadCell(e.Element(@"K")), e.GetXAttributeValue(@"V", true));
            }
        }

        public void ReadReferences(XElement data, Project proj)
        {
        }

        public XElement Save(string name)
        {
            XElement e = new XElement(name);
            foreach (var setPair in this)
            {
                // One VA element per entry, in dictionary enumeration order; Read expects exactly
                // this layout of a V attribute plus a K child.
                e.Add(new XElement(@"VA", 
                    new XAttribute(@"V", setPair.Value), 
                    CellSet.SaveCell(setPair.Key, @"K")));
            }

            return e;
        }

        /// <summary>
        /// Shallow copy: the Cell keys are shared with this set and only the dictionary is new, so
        /// adding or removing entries in the clone leaves the source untouched.
        /// </summary>
        public ReplaceSet Clone()
        {
            ReplaceSet clone = new ReplaceSet();

            foreach (KeyValuePair<Cell, string> setPair in this)    // don't use ConvertAll(): keep the same reference to Cell
            {
                clone.Add(setPair.Key, setPair.Value);
            }

            return clone;
        }
    }

    /// <summary>
    /// Replaces matching values of ColumnName with the strings held in Values; MissingValueOption
    /// decides what happens to a value that has no mapping.
    /// </summary>
    [DisplayName("Replace")]
    [MiniHelp("Replace selected values in a column with new ones.")]
    [ActionCategory("Transform", "Basic")]
    [HelpTopic("replace")]
    public class ReplaceTransformation : ActionBase
    {
        public ReplaceTransformation() : this(string.Empty)
        {
        }

        string columnName = string.Empty;
        ReplaceSet values = new ReplaceSet();
        /// <summary>
        /// Derived from Values by Calculate and never persisted: Save writes only Values, and
        /// ReadOverride rebuilds this dictionary.
        /// </summary>
        Dictionary<Cell, Cell> calculatedValues = new Dictionary<Cell, Cell>();
        ReplaceMissingValueOption missingValueOption;

        public ReplaceTransformation(string columnName) : base(1, 1)
        {
            this.ColumnName = columnName;
        }

        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        public ReplaceSet Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

        /// <summary>
        /// Gets or sets the value specifing how to come up with the new value for a column when there is no corresponding mapping.
        /// </summary>
        public ReplaceMissingValueOption MissingValueOption
        {
            get { return this.missingValueOption; }
            set { this.missingValueOption = value; }
        }

        /// <summary>
        /// Gets or sets the dictionry with calculated cells for Value nodes which contain expressions.
        /// </summary>
        public Dictionary<Cell, Cell> CalculatedValues
        {
            get { return this.calculatedValues; }
            set { this.calculatedValues = value; }
        }

        /// <summary>
        /// Calculates a dictionary with calculated cells for Value nodes which contain expressions.
        /// </summary>
        public void Calculate()
        {
            // A fresh dictionary on every call, so entries from an earlier Values never survive; a
            // null or empty Values leaves it empty.
            this.CalculatedValues = new Dictionary<Cell, Cell>();
            if (this.Values.IsDictionaryNullOrEmpty())
            {
                return;
            }

            try
            {
                foreach (KeyValuePair<Cell, string> setPair in this.Values)
                {
                    // Cell.New parses each replacement string; if it throws, the entries added
                    // before the failure remain and the later ones are skipped.
                    this.CalculatedValues.Add(setPair.Key, Cell.New(setPair.Value));
                }
            }
            catch
            {
                return;     // On exceptions, keep given values.
            }
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, @"Column name");
        }
        
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // Returns null while the properties are invalid, so callers must cope with a
                    // missing description.
                    return "Change " + Values.Count.QuantityString(@"specified value") + " of the " + this.ColumnName.ColumnName() + " column.";
                }

                return null;
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnName);    // out field
        }

        public override void ReadOverride(XElement data)
        {
            this.ColumnName = data.GetXAttributeValue(@"Name", true);
            // When the attribute is absent, MissingValueOption falls back to Fail.
            this.MissingValueOption = data.GetXAttributeEnumValue(@"MissingValueOption", ReplaceMissingValueOption.Fail);
            this.Values.Read(data.Element(@"Values"));
            // Must run after Values is loaded so that CalculatedValues matches the data just read.
            Calculate();
        }

        public override XElement Save(string name)
        {
            XElement e = base.Save(name);
            // Name is omitted when empty, while MissingValueOption is always written in its enum
            // string form.
            e.AddStringAttributeIfNotEmpty(@"Name", this.ColumnName);
            e.Add(new XAttribute(@"MissingValueOption", this.MissingValueOption));
            e.Add(this.Values.Save(@"Values"));

            return e;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(
                "Change " + Values.Count.QuantityString(@"specified value") + " of the ",
                null);
            step.Description.AddColumnName(this.ColumnName);
            step.Description.AddText(" column using the following rules: ", null);
            // Only Fail is described as failing the step; any other option is documented as
            // continuing with the unchanged value.
            step.Description.AddText(@" When the column does not match any of the supplied values do the following: " +
                (this.MissingValueOption == ReplaceMissingValueOption.Fail ? @"Fail the step." : @"Continue with unchanged value.") + @" ", null);

            var table = new Table(2);
            table.AddRow("Find", @"New value");
            // One table row per mapping below the Find / New value header, with the key shown
            // through Cell.ToString.
            foreach (KeyValuePair<Cell, string> pair in Values)
            {
                table.AddRow(
                    new Paragraph(pair.Key.ToString()),
                    new Paragraph(pair.Value));
            }
            step.Items.Add(table);
            
        }
    }
}
