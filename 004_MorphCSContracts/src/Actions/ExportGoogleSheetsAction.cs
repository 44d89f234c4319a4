/*
 * Defines an outbound export action that sends its single input dataset to a Google Sheets
 * workbook through a Google Drive data connector, either creating a new spreadsheet or writing
 * into an existing one. Mode selects which of two spreadsheet definitions is active. Validation,
 * column and parameter collection, XML read and save, and documentation all branch on Mode and
 * touch only that definition, while Clone copies both. The connector definition and batch size are
 * handled in every mode. A stored batch size other than 100, 1000, 10000 or 100000 makes
 * ReadOverride throw, whereas validation only reports it as an error.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Export Google Sheets")]
    [HelpTopic("exportgooglesheets")]
    [MiniHelp("Export dataset into a new or existing Google Sheets workbook.")]
    [ActionCategory("Export", "App/Cloud")]
    [ActionCapability(ActionCapability.ExportData)]
    [LogicOwner(CodeOwners.BelriRo)]
    public class ExportGoogleSheetsAction : 
        ActionBase, 
        IActionWithDataConnector<GoogleDriveDataConnector>
    {
        /// <summary>
        /// Holds the enum's default value on a new instance; ReadOverride uses
        /// SelectExistingSpreadsheet when the attribute is missing.
        /// </summary>
        ExportGoogleSheetsMode _mode;
        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        /// <summary>
        /// The default of 100000 is one of the four sizes that validation and ReadOverride accept,
        /// so a fresh action passes the batch size check.
        /// </summary>
        int _batchSize = 100000;
        /// <summary>
        /// Both definitions exist at all times, so switching Mode in memory keeps the other one's
        /// settings; only the definition matching Mode is read or saved.
        /// </summary>
        NewGoogleSpreadsheetDefinition _newSpreadsheetDefinition = new NewGoogleSpreadsheetDefinition();
        ExistingGoogleSpreadsheetDefinition _existingSpreadsheetDefinition = new ExistingGoogleSpreadsheetDefinition();


        #region Construtor

        public ExportGoogleSheetsAction()
            : base(1, 1)
        {
        }

        #endregion

        /// <summary>
        /// Gets or sets the data connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Sets the name and isShared values for the datda connector definition.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            // Writes into the current definition object, so assigning a new
            // DataConnectorDefinition afterwards discards the reference set here.
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Dependency kind.
        /// </summary>
        public DependencyKind DependencyKind
        {
            // Fixed as outbound because data flows from the project to the connector's
            // destination.
            get { return DependencyKind.Outbound; }
        }

        /// <summary>
        /// Gets or sets the batch size.
        /// </summary>
        public int BatchSize
        {
            get { return _batchSize; }
            set { _batchSize = value; }
        }

        /// <summary>
        /// Gets or sets the export mode.
        /// </summary>
        public ExportGoogleSheetsMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Gets or sets the new spreadsheet definition.
        /// </summary>
        public NewGoogleSpreadsheetDefinition NewSpreadsheetDefinition
        {
            get { return _newSpreadsheetDefinition; }
            set { _newSpreadsheetDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the existing spreadsheet definition.
        /// </summary>
        public ExistingGoogleSpreadsheetDefinition ExistingSpreadsheetDefinition
        {
            get { return _existingSpreadsheetDefinition; }
            set { _existingSpreadsheetDefinition = value; }
        }

        /// <summary>
        /// Appends errors to res instead of throwing. Connector and batch size are checked in every
        /// mode, and only the definition matching Mode is validated. A Mode that is neither of the
        /// two values validates no spreadsheet definition.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            this._dataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, UINameTable.DataConnector);

            // For example, 5000 adds an InvalidBatchSize error and 10000 passes.
            if (!HelperUtil.IsOneOf(BatchSize, 100, 1000, 10000, 100000))
            {
                res.AddError(new InvalidPropertyValueError(PropertyNames.BatchSize, ErrorText.InvalidBatchSize));
            }

            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                NewSpreadsheetDefinition.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                ExistingSpreadsheetDefinition.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
        }


        /// <summary>
        /// Returns null whenever any property is invalid, so callers must accept a missing
        /// description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return "To Google Sheets, with the " + this.DataConnectorDefinition.Description;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// See base.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Depends only on the connector being valid, unlike Description, which needs every
                // property to be valid. An invalid connector yields an empty destination text
                // flagged false.
                if (this.DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters))
                {
                    return new InputOutputDescription(UINameTable.DataDestination, this.DataConnectorDefinition.Description, true);
                }
                else
                    return new InputOutputDescription(UINameTable.DataDestination, String.Empty, false);
            }
        }

        /// <summary>
        /// See base.
        /// </summary>
        public override bool CausesSideEffects
        {
            // Exporting writes to an external workbook, so this is fixed true.
            get { return true; }
        }

        #region Collect column and variable names

        /// <summary>
        /// Only the active spreadsheet definition contributes column references.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                this.NewSpreadsheetDefinition.CollectColumnNames(this.RefColumnNames);
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                this.ExistingSpreadsheetDefinition.CollectColumnNames(this.RefColumnNames);
        }

        /// <summary>
        /// Connector parameters are gathered in every mode, then those of the active definition are
        /// added.
        /// </summary>
        public override void CollectParameterNames()
        {
            _dataConnectorDefinition.CollectParameterNames(this.RefParameterNames);

            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                this.NewSpreadsheetDefinition.CollectParameterNames(this.RefParameterNames);
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                this.ExistingSpreadsheetDefinition.CollectParameterNames(this.RefParameterNames);
        }


        #endregion

        #region Read / Save / Clone / GetDocumentation

        public override void ReadOverride(XElement data)
        {
            _dataConnectorDefinition.Read(data.Element(UINameTable.DataConnector));
            // A missing attribute keeps the current BatchSize, which is 100000 on a fresh
            // instance.
            this.BatchSize = XmlUtil.GetXAttributeIntValue(data, XmlTagNames.BatchSize, this.BatchSize);
            // A bad stored size aborts loading with an exception. Validation, by contrast, only
            // records an error.
            if (!HelperUtil.IsOneOf(this.BatchSize, 100, 1000, 10000, 100000))
            {
                throw new Exception(ErrorText.InvalidBatchSize);
            }

            // Mode has to be known before the definition can be read, because it decides which
            // child element is parsed.
            Mode = XmlUtil.GetXAttributeEnumValue<ExportGoogleSheetsMode>(
            data, XmlTagNames.Mode, ExportGoogleSheetsMode.SelectExistingSpreadsheet);

            // Only the active definition's element is read; the other definition keeps whatever it
            // held before.
            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                this.NewSpreadsheetDefinition.Read(data.Element(XmlTagNames.NewSpreadsheetDefinition));
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                this.ExistingSpreadsheetDefinition.Read(data.Element(XmlTagNames.ExistingSpreadsheetDefinition));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(_dataConnectorDefinition.Save(UINameTable.DataConnector));
            res.Add(XmlUtil.CreateAttribute(XmlTagNames.BatchSize, this.BatchSize));
            res.Add(XmlUtil.CreateAttribute(XmlTagNames.Mode, this.Mode));

            // Mirrors ReadOverride: only the active definition is written, so the inactive
            // definition's settings do not survive a save and reload.
            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                res.Add(this.NewSpreadsheetDefinition.Save(XmlTagNames.NewSpreadsheetDefinition));
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                res.Add(this.ExistingSpreadsheetDefinition.Save(XmlTagNames.ExistingSpreadsheetDefinition));

            return res;
        }

        /// <summary>
        /// Each nested object is copied through its own Clone, including the inactive definition,
        /// so the copy holds separate instances rather than this action's references.
        /// </summary>
        public override ActionBase Clone()
        {
            ExportGoogleSheetsAction res = base.Clone<ExportGoogleSheetsAction>();
            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.BatchSize = this.BatchSize;
            res.Mode = this.Mode;
            res.NewSpreadsheetDefinition = this.NewSpreadsheetDefinition.Clone();
            res.ExistingSpreadsheetDefinition = this.ExistingSpreadsheetDefinition.Clone();
            return res;
        }

        /// <summary>
        /// Writes the fixed sentence and the batch size first, then appends the documentation of
        /// the active definition.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Export dataset into a new or existing Google Sheets workbook with " + this.DataConnectorDefinition.Description + ".");
            step.AddParagraph($"Batch size: {this.BatchSize}.");

            if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
                NewSpreadsheetDefinition.GenerateDocumentation(step);
            else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                ExistingSpreadsheetDefinition.GenerateDocumentation(step);
        }

        #endregion
    }
}
