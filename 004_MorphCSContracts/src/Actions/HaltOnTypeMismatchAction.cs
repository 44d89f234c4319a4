using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action that will check data type of values in the given columns and and quit if they are not a correct type.
    /// </summary>
    [DisplayName("Halt on data type mismatch")]
    [HelpTopic("haltontypemismatch")]
    [MiniHelp("Halt if a column value has a wrong data type.")]
    [Capabilities.ActionCapabilityAttribute(Capabilities.ActionCapability.StopWorkflow)]
    [ActionCategory("Workflow", new[] { "Internal" })]
    public class HaltOnTypeMismatchAction : ActionBase
    {
        #region Data members

        /// <summary>
        /// Is desired. Specifies weather data is the specified DataType or not.
        /// </summary>
        private bool isDataTypeDesired = true;

        /// <summary>
        /// Data type.
        /// </summary>
        private HaltDataType dataType;

        /// <summary>
        /// AllowEmptyValues.
        /// </summary>
        private bool allowEmptyValues = true;

        /// <summary>
        /// Check all columns.
        /// </summary>
        private bool checkAllColumns = true;

        /// <summary>
        /// Names of columns to check.
        /// </summary>
        private StringCollection columnNames = new StringCollection();

        #endregion Data members

        #region Constructor and properties

        /// <summary>
        /// Initializes a new instance of the HaltOnTypeMismatchAction class.
        /// </summary>
        public HaltOnTypeMismatchAction() : base(1, 1)
        {
            // New instances start marked as edited.
            IsEdited = true;
        }

        /// <summary>
        /// Whether values are expected to have the data type.
        /// </summary>
        public bool IsDataTypeDesired
        {
            get
            {
                return isDataTypeDesired;
            }
            set
            {
                isDataTypeDesired = value;
            }
        }

        /// <summary>
        /// DataType.
        /// </summary>
        public HaltDataType DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                dataType = value;
            }
        }

        /// <summary>
        /// AllowEmptyValues.
        /// </summary>
        public bool AllowEmptyValues
        {
            get
            {
                return allowEmptyValues;
            }
            set
            {
                allowEmptyValues = value;
            }
        }

        /// <summary>
        /// CheckAllColumns.
        /// </summary>
        public bool CheckAllColumns
        {
            get
            {
                return checkAllColumns;
            }
            set
            {
                checkAllColumns = value;
            }
        }

        /// <summary>
        /// Names of columns to check.
        /// </summary>
        public StringCollection ColumnNames
        {
            get
            {
                return columnNames;
            }
            set
            {
                columnNames = value;
            }
        }

        #endregion Constructor and properties

        #region Validation

        /// <summary>
        /// Gets action errors. Override to validate specific settings.
        /// </summary>
        /// <param name="res">Result.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The column list matters only when not all columns are checked; otherwise any stored
            // list is ignored.
            if (!CheckAllColumns)
            {
                // An empty list is an error, because there would be nothing to check.
                if (!ColumnNames.Any())
                {
                    res.Add(Resources.ErrorNoColumns);
                }

                // Existence is checked only after the first input has been calculated.
                if (IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
                }
            }
        }

        #endregion Validation

        #region Properties

        /// <summary>
        /// Description.
        /// </summary>
        public override string Description
        {
            get
            {
                // While settings are invalid this returns null instead of a partial text.
                if (ArePropertiesValid)
                {
                    string description = Resources.DocumentHalt;

                    // Data type
                    if (!this.IsDataTypeDesired)
                    {
                        description += Resources.Not;
                    }

                    // Type
                    description += this.DataType.ToString().ToLower() + Resources.DescriptionDataType;

                    // Columns
                    if (this.CheckAllColumns)
                    {
                        description += Resources.AllColumns;
                    }
                    else
                    {
                        // Indexing the first item relies on the list being non-empty, which
                        // validation reports as an error otherwise.
                        description += this.ColumnNames[0].ColumnName();
                        if (this.ColumnNames.Count > 1)
                        {
                            // For example, columns A, B and C give A's name followed by the And
                            // text, the number 2 and the Other text.
                            description = description + Resources.And + (this.ColumnNames.Count - 1) + Resources.Other;
                        }
                    }

                    return description;
                }

                return null;
            }
        }

        /// <summary>
        /// Collects action column names that this action uses.
        /// </summary>
        public override void CollectColumnNames()
        {
            // When all columns are checked, no specific column is referenced.
            if (!CheckAllColumns)
            {
                CollectColumnNames(ColumnNames);
            }
        }
        #endregion Properties

        #region Reading and writing

        /// <summary>
        /// Reads data from the given Xml element.
        /// </summary>
        /// <param name="data">Xml element with data.</param>
        public override void ReadOverride(XElement data)
        {
            // Missing attributes default to the type being desired, Text, empty values allowed and
            // all columns checked.
            this.IsDataTypeDesired = XmlUtil.GetXAttributeBoolValue(data, Resources.IsDataTypeDesired, true);
            this.DataType = XmlUtil.GetXAttributeEnumValue<HaltDataType>(data, Resources.DataType, HaltDataType.Text);
            this.AllowEmptyValues = XmlUtil.GetXAttributeBoolValue(data, Resources.AllowEmptyValues, true);
            this.CheckAllColumns = XmlUtil.GetXAttributeBoolValue(data, Resources.CheckAllColumns, true);
            // The list is read only when one was stored; otherwise the existing list is left as it
            // is.
            if (!this.CheckAllColumns)
            {
                this.ColumnNames.Read(data.Element("ColumnNames"));
            }
        }

        /// <summary>
        /// Saves data to a XDocument object.
        /// </summary>
        /// <param name="name">Name of the root element.</param>
        /// <returns>XDocument with data.</returns>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(
                XmlUtil.CreateAttribute(Resources.IsDataTypeDesired, IsDataTypeDesired),
                XmlUtil.CreateAttribute(Resources.DataType, DataType),
                XmlUtil.CreateAttribute(Resources.AllowEmptyValues, AllowEmptyValues),
                XmlUtil.CreateAttribute(Resources.CheckAllColumns, CheckAllColumns));

            // The list is written only when it is used, which mirrors ReadOverride.
            if (!CheckAllColumns)
            {
                res.Add(ColumnNames.Save("ColumnNames"));
            }

            return res;
        }

        #endregion Reading and writing

        #region Duplicate

        /// <summary>
        /// Clones an action with its properties. It does not clone input and output metadata.
        /// </summary>
        /// <returns>Cloned action.</returns>
        public override ActionBase Clone()
        {
            HaltOnTypeMismatchAction res = base.Clone<HaltOnTypeMismatchAction>();

            res.IsDataTypeDesired = IsDataTypeDesired;
            res.DataType = DataType;
            res.AllowEmptyValues = AllowEmptyValues;
            res.CheckAllColumns = CheckAllColumns;
            // The list is cloned so that editing the copy's columns does not change the original.
            res.ColumnNames = ColumnNames.Clone();

            return res;
        }

        #endregion Duplicate

        #region Documentation

        /// <summary>
        /// Generates documentation for an action.
        /// </summary>
        /// <param name="step">Documentation step that corresponds to the action.</param>
        /// <param name="appendices">Documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Description
            string description = Resources.DocumentHalt;
            if (!this.IsDataTypeDesired)
            {
                description += Resources.Not;
            }

            // The enum name is lower-cased, so Text becomes "text".
            description = description + this.DataType.ToString().ToLower() + Resources.DescriptionDataType + (this.CheckAllColumns ? Resources.DocumentAllColumns : Resources.DocumentColumnListed);
            // AllowEmptyValues appears only in this documentation, not in Description.
            description = description + Resources.DocumentAllowEmptyValues + (this.AllowEmptyValues ? Resources.DocumentNull : Resources.DocumentNotNull);

            step.Description.AddText(description);

            // The listed columns follow as a bullet list only when specific columns are checked.
            if (!this.CheckAllColumns)
            {
                step.Items.Add(new Documentation.List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
            }
        }

        #endregion Documentation
    }
}
