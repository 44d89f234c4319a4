using Morph.CSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Contains methods and properties that represent the data for a Concatenate Text
    /// transformation.
    /// Instances of this type are created at run-time when an action based on an Action
    /// transformation is invoked or when the settings for an action transformation are being accessed at
    /// design time.
    /// This action concatenates values into a single row or column.
    /// </summary>
    [DisplayName("Concatenate text"),
    HelpTopic("concatenatetext"),
    MiniHelp("Concatenate text values into delimited text."),
    ActionCategory("Transform", "Basic"),
    ActionCapability(ActionCapability.ConcatenateText),
    ActionCapability(ActionCapability.AggregateData)]
    public class ConcatenateTextAction : ActionBase
    {
        #region Private Fields

        private ConcatenateTextMode _mode = default(ConcatenateTextMode);
        private ConcatenateRowsSettings _concatenateRowsSettings = new ConcatenateRowsSettings();
        private ConcatenateColumnsSettings _concatenateColumnsSettings = new ConcatenateColumnsSettings();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextAction"/> instance.
        /// </summary>
        public ConcatenateTextAction()
            : base(1, 1) { }

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextAction"/> instance.
        /// </summary>
        /// <param name="columns">
        /// The columns that are to be concatenated.
        /// </param>
        public ConcatenateTextAction(ConcatenateTextColumnCollection columns) : base(1, 1)
        {
            // Rows is set explicitly here because the field starts at the enum's default value.
            // Only the rows settings receive the columns; the columns settings keep their
            // defaults.
            Mode = ConcatenateTextMode.Rows;
            ConcatenateRowsSettings.Columns = columns;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value that determines the mode in which concatenation operates.
        /// </summary>
        public ConcatenateTextMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Gets or sets the settings to use when concatenating values into rows.
        /// </summary>
        public ConcatenateRowsSettings ConcatenateRowsSettings
        {
            get { return _concatenateRowsSettings; }
            set { _concatenateRowsSettings = value; }
        }

        /// <summary>
        /// Gets or sets the settings to use when concatenating values into columns.
        /// </summary>
        public ConcatenateColumnsSettings ConcatenateColumnsSettings
        {
            get { return _concatenateColumnsSettings; }
            set { _concatenateColumnsSettings = value; }
        }

        #endregion

        #region ActionBase Overrides

        /// <see cref="ActionBase.ValidatePropertiesOverride"/>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Only the active mode is validated. Invalid settings in the inactive mode raise no
            // error.
            if (Mode == ConcatenateTextMode.Rows)
            {
                ConcatenateRowsSettings.ValidateProperties(res, FirstInput);
            }
            else
            {
                ConcatenateColumnsSettings.ValidateProperties(res, FirstInput);
            }
        }

        /// <see cref="ActionBase.Description"/>
        public override string Description
        {
            get
            {
                // Returns null while the properties are invalid, so callers must allow for no
                // description.
                if (ArePropertiesValid)
                {
                    if (Mode == ConcatenateTextMode.Rows)
                    {
                        // Only the rows description takes the action's display name.
                        return ConcatenateRowsSettings.GetDescription(DisplayName);
                    }
                    else
                    {
                        return ConcatenateColumnsSettings.GetDescription();
                    }
                }
                return null;
            }
        }

        /// <see cref="ActionBase.CollectColumnNames"/>
        public override void CollectColumnNames()
        {
            if (Mode == ConcatenateTextMode.Rows)
            {
                // Column references come only from the active mode's settings.
                ConcatenateRowsSettings.CollectColumnNames(RefColumnNames);
            }
            else
            {
                ConcatenateColumnsSettings.CollectColumnNames(RefColumnNames);
            }
        }

        /// <see cref="ActionBase.ReadOverride"/>
        public override void ReadOverride(XElement data)
        {
            // If the Mode attribute is absent, Rows is assumed. This decides which child element
            // is read below.
            Mode = XmlUtil.GetXAttributeEnumValue<ConcatenateTextMode>(data, "Mode", ConcatenateTextMode.Rows);

            // Only the active mode's settings are loaded. The other mode keeps whatever it already
            // holds, so switching Mode after a load does not bring back settings saved under that
            // mode.
            if (Mode == ConcatenateTextMode.Rows)
            {
                ConcatenateRowsSettings.Read(data.Element("ConcatenateRowsSettings"));
            }
            else
            {
                ConcatenateColumnsSettings.Read(data.Element("ConcatenateColumnsSettings"));
            }
        }

        /// <see cref="ActionBase.Save"/>
        public override XElement Save(string name)
        {
            // The base element is built first, and Mode and the settings element are added to it.
            XElement result = base.Save(name);
            result.Add(XmlUtil.CreateAttribute("Mode", Mode));
            // Only the active mode's settings are written. The other mode's settings are dropped
            // from the XML and would not survive a save and reload.
            if (Mode == ConcatenateTextMode.Rows)
            {
                result.Add(ConcatenateRowsSettings.Save("ConcatenateRowsSettings"));
            }
            else
            {
                result.Add(ConcatenateColumnsSettings.Save("ConcatenateColumnsSettings"));
            }
            return result;
        }

        /// <see cref="ActionBase.Clone"/>
        public override ActionBase Clone()
        {
            ConcatenateTextAction result = Clone<ConcatenateTextAction>();
            result.Mode = Mode;
            // Both settings objects are cloned whatever the Mode is. A clone therefore keeps the
            // inactive mode's settings, unlike a save and reload.
            result.ConcatenateRowsSettings = ConcatenateRowsSettings.Clone();
            result.ConcatenateColumnsSettings = ConcatenateColumnsSettings.Clone();
            return result;
        }

        /// <see cref="IDocumented.GenerateDocumentation"/>
        public override void GenerateDocumentation(Step step, Appendices appendices,
            DataConnectorCollection sharedDataConnectors)
        {
            if (Mode == ConcatenateTextMode.Rows)
            {
                ConcatenateRowsSettings.GenerateDocumentation(step);
            }
            else
            {
                ConcatenateColumnsSettings.GenerateDocumentation(step);
            }
        }

        #endregion
    }

    /// <summary>
    /// Defines how to concatenate text in a single column.
    /// </summary>
    public class ConcatenateTextColumn : IXmlPersistable
    {
        #region Private Fields

        private string _columnName = string.Empty;
        private TextSeparator _separator = new TextSeparator();
        private bool _isDistinct = default(bool);
        private bool _ignoreEmptyValues = default(bool);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextColumn"/> instance.
        /// </summary>
        public ConcatenateTextColumn()
        {
            
        }

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextColumn"/> instance.
        /// </summary>
        /// <param name="columnName">
        /// The name of the column this instance defines how to concatenate the values for.
        /// </param>
        public ConcatenateTextColumn(string columnName)
        {
            ColumnName = columnName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the column this instance defines how to concatenate the values
        /// for.
        /// </summary>
        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        /// <summary>
        /// Gets or sets the text separator to use when joining the values for the column.
        /// </summary>
        public TextSeparator Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }

        /// <summary>
        /// Gets or sets a value that determines whether to include distinct values only when
        /// concatenating values together.
        /// </summary>
        public bool IsDistinct
        {
            get { return _isDistinct; }
            set { _isDistinct = value; }
        }

        /// <summary>
        /// Gets or sets a value that determines whether to ignore empty or null values when
        /// concatenating values together.
        /// </summary>
        public bool IgnoreEmptyValues
        {
            get { return _ignoreEmptyValues; }
            set { _ignoreEmptyValues = value; }
        }

        #endregion

        #region Public Methods

        /// <see cref="ValidationUtil.ValidateProperties(IValidatable, ErrorCollection, string, dynamic, object[])" />
        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            // The separator is checked only once a name is present. An empty name reports just the
            // missing name, and the separator message can then name its column.
            if (!string.IsNullOrEmpty(ColumnName))
            {
                Separator.ValidateProperties(res, "Separator for when concatenating " + ContractsUtil.ColumnName(ColumnName));
            }
        }

        #endregion

        #region IXmlPersistable Members

        /// <see cref="IXmlPersistable.Read"/>
        public virtual void Read(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true, false);
            Separator.Read(data.Element("Separator"));
            // A missing IsDistinct attribute loads as true, while a newly constructed column
            // starts with false. An element without the attribute comes back distinct.
            IsDistinct = XmlUtil.GetXAttributeBoolValue(data, "IsDistinct", true);
            IgnoreEmptyValues = XmlUtil.GetXAttributeBoolValue(data, "IgnoreEmptyValues", false);
        }

        /// <see cref="IXmlPersistable.Save"/>
        public virtual XElement Save(string name)
        {
            // The column name and flags are stored as attributes and the separator as a child
            // element. Read expects this same layout.
            return new XElement(name,
                XmlUtil.CreateAttribute("ColumnName", ColumnName),
                Separator.Save("Separator"),
                XmlUtil.CreateAttribute("IsDistinct", IsDistinct),
                XmlUtil.CreateAttribute("IgnoreEmptyValues", IgnoreEmptyValues));
        }

        /// <summary>
        /// Returns a deep-copied clone of this instance.
        /// </summary>
        public ConcatenateTextColumn Clone()
        {
            return new ConcatenateTextColumn
            {
                ColumnName = ColumnName,
                Separator = Separator.Clone(),
                IsDistinct = IsDistinct,
                IgnoreEmptyValues = IgnoreEmptyValues
            };
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Produces a <see cref="string"/> representation of this instance.
        /// </summary>
        public override string ToString()
        {
            string result;

            // The prefix reflects both flags. For example, distinct and non-empty with a comma
            // separator reads "Distinct non-empty " + formatted column name + " using a comma
            // separator". The separator wording comes from the lower-cased enum description.
            if (IsDistinct && IgnoreEmptyValues)
            {
                result = "Distinct non-empty ";
            }
            else if (IsDistinct)
            {
                result = "Distinct ";
            }
            else if (IgnoreEmptyValues)
            {
                result = "Non-empty ";
            }
            else
            {
                result = "All ";
            }

            result += ContractsUtil.ColumnName(ColumnName);

            // With no separator, no "using" suffix is appended.
            if (Separator.SeparatorType != TextSeparatorType.NoSeparator)
            {
                if (Separator.SeparatorType == TextSeparatorType.Custom)
                {
                    // A custom separator is shown through its hex formatting rather than as raw
                    // text.
                    result += " using " + TextSeparator.FormatHexString(Separator.CustomSeparator);
                }
                else
                {
                    result += " using a " + EnumUtil.GetEnumDescription(Separator.SeparatorType).ToLower() + " separator";
                }
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Represents a collection of objects that implement <see cref="ConcatenateTextColumn"/>.
    /// </summary>
    public class ConcatenateTextColumnCollection : XmlPersistableCollection<ConcatenateTextColumn>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextColumnCollection"/> instance.
        /// </summary>
        public ConcatenateTextColumnCollection() { }

        /// <summary>
        /// Initializes a new <see cref="ConcatenateTextColumnCollection"/> instance.
        /// </summary>
        /// <param name="items">
        /// The items to add to this collection.
        /// </param>
        public ConcatenateTextColumnCollection(IEnumerable<ConcatenateTextColumn> items)
        {
            AddRange(items);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the name of the elements in this collection.
        /// </summary>
        protected override string ElementName { get { return "ConcatenateTextColumn"; } }

        #endregion

        #region Public Methods

        /// <see cref="ValidationUtil.ValidateProperties(IValidatable, ErrorCollection, string, dynamic, object[])"/>
        public void ValidateProperties(ErrorCollection res)
        {
            // An empty collection still adds the error and runs the remaining checks. Those add
            // nothing for an empty collection.
            if (!this.Any())
            {
                res.Add("Columns must be provided");
            }
            foreach (ConcatenateTextColumn instance in this)
            {
                instance.ValidateProperties(res);
            }

            ConcatenateTextColumnCollection duplicates = GetDuplicates();

            if (duplicates.Any())
            {
                // The singular wording is used only when exactly one name repeats, however many
                // times it appears.
                string err = string.Format("{0} {1} added mulitple times", duplicates.Count == 1 ? "Column name" : "Column names", duplicates.ToCommaDelimitedString());

                res.Add(err);
            }
        }

        /// <summary>
        /// Returns a deep-copied clone of this collection.
        /// </summary>
        public ConcatenateTextColumnCollection Clone()
        {
            // Each column is cloned, so edits to the copy leave this collection's items alone.
            return new ConcatenateTextColumnCollection(this.Select(i => i.Clone()));
        }

        #endregion

        #region Helper Methods

        public ConcatenateTextColumnCollection GetDuplicates()
        {
            // Uses default string equality, so "Name" and "name" are not duplicates. Each repeated
            // name yields one entry, its first occurrence. For example, A, B, A, A gives just A.
            return new ConcatenateTextColumnCollection(this
                .GroupBy(r => r.ColumnName)
                .Where(r => r.Count() > 1)
                .Select(r => r.First()));
        }

        #endregion
    }
}
