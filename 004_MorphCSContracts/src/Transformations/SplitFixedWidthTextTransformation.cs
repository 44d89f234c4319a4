/*
 * Holds the settings for a one-input action that cuts one text column into fixed-width columns,
 * with an optional extra column for any text left past the last width. The settings are validated,
 * written to and read from XML attributes plus a nested Columns element, and reported as
 * referenced column names. They also drive a one-line description and a documentation step with a
 * width table. ReadOverride and Save mirror each other, and the remaining-symbols column name is
 * written and read only when PutRemainingSymbolsIntoColumn is true.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Tables;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory("Transform", "Advanced")]
    [DisplayName("Split fixed width text")]
    [MiniHelp("Split text values with fixed width columns into multiple columns.")]
    [HelpTopic("splitfixedwidthtext")]    
    public class SplitFixedWidthTextTransformation : ActionBase
    {
        private DecimalSeparator m_decimalSeparator;
        private bool m_keepOriginalColumn;
        private string m_columnName = string.Empty;
        /// <summary>
        /// Created up front so that Any(), Count, Names and Read can be used on a fresh instance
        /// before any collection is assigned.
        /// </summary>
        private FixedWidthColumnCollection m_columns = new FixedWidthColumnCollection();
        private bool m_putRemainingSymbolsIntoColumn;
        /// <summary>
        /// Used only when PutRemainingSymbolsIntoColumn is true. Save skips it otherwise, so a
        /// value set while the flag is off does not survive a save and reload.
        /// </summary>
        private string m_remainingSymbolsColumnName = string.Empty;

        public SplitFixedWidthTextTransformation()
            : base(1, 1)
        {
        }

        public string ColumnName
        {
            get { return m_columnName; }
            set { m_columnName = value; }
        }

        public DecimalSeparator DecimalSeparator
        {
            get { return m_decimalSeparator; }
            set { m_decimalSeparator = value; }
        }

        public bool KeepOriginalColumn
        {
            get { return m_keepOriginalColumn; }
            set { m_keepOriginalColumn = value; }
        }

        public FixedWidthColumnCollection Columns
        {
            get { return m_columns; }
            set { m_columns = value; }
        }

        public bool PutRemainingSymbolsIntoColumn
        {
            get { return m_putRemainingSymbolsIntoColumn; }
            set { m_putRemainingSymbolsIntoColumn = value; }
        }

        public string RemainingSymbolsColumnName
        {
            get { return m_remainingSymbolsColumnName; }
            set { m_remainingSymbolsColumnName = value; }
        }

        /// <summary>
        /// The source column name is required. There must be at least one fixed-width column or a
        /// remaining-symbols column. The remaining-symbols name is required only when its flag is
        /// on, and each width is checked against 1 and 32767.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName,
                PropertyNames.ColumnName);

            // With Columns empty and the flag off, this error is added. With Columns empty and the
            // flag on, only the remaining-symbols column name has to be supplied.
            if (!Columns.Any() && !PutRemainingSymbolsIntoColumn)
            {
                res.Add("At least one column or a column for remaining symbols must present in the Fixed width text splitter.");
            }

            if (PutRemainingSymbolsIntoColumn)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, RemainingSymbolsColumnName,
                    PropertyNames.RemainingSymbolsColumnName);
            }

            if (Columns.Any())
            {
                // Each out-of-range column adds its own error against the Columns property, so
                // widths 0 and 40000 produce two errors.
                foreach (var column in Columns)
                {
                    if (!NumberUtil.IsBetween(column.Width, 1, 32767, true, true))
                    {
                        res.AddError(new InvalidPropertyValueError(
                            PropertyNames.Columns,
                            ErrorUtil.ValueShouldBeBetweenNumbers,
                            null));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the properties are valid. The count covers only the fixed-width
        /// columns, not the remaining-symbols column.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return "Split " +
                        ColumnName +
                        " text column with fixed width columns into " +
                        ContractsUtil.QuantityString(Columns.Count, "column") +
                        ".";
                }
                return null;
            }
        }

        /// <summary>
        /// Registers the source column, every fixed-width column name, and the remaining-symbols
        /// column only when that option is on.
        /// </summary>
        public override void CollectColumnNames()
        {
            RefColumnNames.Add(ColumnName);
            CollectColumnNames(Columns.Names);

            if (PutRemainingSymbolsIntoColumn)
            {
                RefColumnNames.Add(RemainingSymbolsColumnName);
            }
        }

        /// <summary>
        /// Missing attributes fall back to Point for the separator and false for both flags. The
        /// flag is read before the remaining-symbols name because it decides whether that name is
        /// read at all.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, PropertyNames.ColumnName, true, false);
            DecimalSeparator = XmlUtil.GetXAttributeEnumValue(data, PropertyNames.DecimalSeparator, DecimalSeparator.Point);
            KeepOriginalColumn = XmlUtil.GetXAttributeBoolValue(data, PropertyNames.KeepOriginalColumn, false);
            Columns.Read(data.Element(PropertyNames.Columns));
            PutRemainingSymbolsIntoColumn = XmlUtil.GetXAttributeBoolValue(data, PropertyNames.PutRemainingSymbolsIntoColumn, false);

            if (PutRemainingSymbolsIntoColumn)
            {
                RemainingSymbolsColumnName = XmlUtil.GetXAttributeValue(data, PropertyNames.RemainingSymbolsColumnName, true, false);
            }
        }

        /// <summary>
        /// Writes the same attributes that ReadOverride expects, with the column list as a child
        /// element named by PropertyNames.Columns.
        /// </summary>
        public override XElement Save(string name)
        {
            var elem = base.Save(name);

            elem.Add(new XAttribute(PropertyNames.ColumnName, ColumnName));
            elem.Add(new XAttribute(PropertyNames.DecimalSeparator, DecimalSeparator));
            elem.Add(new XAttribute(PropertyNames.KeepOriginalColumn, KeepOriginalColumn));            
            elem.Add(Columns.Save(PropertyNames.Columns));
            elem.Add(new XAttribute(PropertyNames.PutRemainingSymbolsIntoColumn, PutRemainingSymbolsIntoColumn));

            if (PutRemainingSymbolsIntoColumn)
            {
                elem.Add(new XAttribute(PropertyNames.RemainingSymbolsColumnName, RemainingSymbolsColumnName));
            }

            return elem;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Split ");
            step.Description.AddColumnName(ColumnName);
            step.Description.AddText(" text column with fixed width columns into next columns: ");

            // A two-column table: a header row, then one row per fixed-width column with its
            // formatted name and width.
            var table = new Table(2);
            table.AddRow("Column name", "Width");

            foreach (var column in Columns)
            {
                table.AddRow(DocumentationUtil.FormatName(column.Name), column.Width.ToString());
            }

            step.Items.Add(table);

            // With KeepOriginalColumn true and the flag off, this reads "The split operation has
            // kept the original column, hasn't put remaining symbols". With the flag on, it ends
            // in "and has put remaining symbols" followed by the column name and a period.
            var p = step.AddParagraph("The split operation " + (KeepOriginalColumn ? "has kept" : "hasn't kept") +
                " the original column" + (PutRemainingSymbolsIntoColumn ? " and has put remaining symbols " : ", hasn't put remaining symbols"));

            if (PutRemainingSymbolsIntoColumn)
            {
                p.AddColumnName(RemainingSymbolsColumnName);
                p.AddText(".");
            }

            // The separator's enum description is lower-cased and appended after whichever ending
            // the flag chose above.
            p.AddText(" with using " + DecimalSeparator.GetEnumDescription().ToLower() + ".");
        }
    }
}
