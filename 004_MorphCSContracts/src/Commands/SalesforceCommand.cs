using System;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands
{
    using Table = Morph.CSContracts.Documentation.Table;
    /// <summary>
    /// Base class for SalesforceCommands
    /// </summary>
    public abstract class SalesforceCommandBase : IActionCommand
    {
        // Options
        private SalesforceCommandAction _action;

        /// <summary>
        /// Each command is bound to one action. Clone takes a new action so the copy never shares
        /// the original's.
        /// </summary>
        public SalesforceCommandBase(SalesforceCommandAction action)
        {
            Action = action;
        }

        /// <summary>
        /// Gets or sets the SalesforceCommandAction.
        /// </summary>
        public SalesforceCommandAction Action
        {
            get { return this._action; }
            set { this._action = value; }
        }

        /// <summary>
        /// Gets the first input dataset for the action.
        /// </summary>
        public MetaDataset FirstInput
        {
            // Null when no action is assigned or the action has no first input.
            get { return Action?.FirstInput; }
        }

        /// <summary>
        /// Collects all column names used in an expression, and adds the column names to the given list. 
        /// </summary>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        /// <summary>
        /// Collects all parameter names used in an expression, and adds the parameter names to the given list. 
        /// </summary>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        /// <summary>
        /// Validates the properties of this action.
        /// </summary>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        /// <summary>
        /// Reads XML data to populate the object's properties.
        /// </summary>
        public virtual void Read(XElement data)
        {
        }

        /// <summary>
        /// Writes XML data from the object's properties.
        /// </summary>
        public virtual XElement Save(string name)
        {
            // The base writes nothing and returns null. Subclasses that keep settings override
            // this together with Read.
            return null;
        }

        /// <summary>
        /// Returns a description of the command. 
        /// </summary>
        public abstract string GetDescription();

        /// <summary>
        /// Generates documentation for the command, and adds it to the given step.
        /// </summary>
        public abstract void GenerateDocumentation(Step step);

        /// <summary>
        /// Clones the command, and assigns the given action to the clone.
        /// </summary>
        public abstract SalesforceCommandBase Clone(SalesforceCommandAction action);

        /// <summary>
        /// Exposes the typed action through the interface as an ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }

    /// <summary>
    /// Deletes the specified record IDs.
    /// </summary>
    [ActionCapability(ActionCapability.DeleteRows)]
    [HelpTopic("salesforcecommand-delete")]
    public class SalesforceCommandDelete : SalesforceCommandBase
    {
        // Record ids column name
        private string _recordIdsColumnName = string.Empty;

        public SalesforceCommandDelete(SalesforceCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the name of the actions input column that contains the record ids delete. 
        /// </summary>
        public string RecordIdsColumnName
        {
            get { return this._recordIdsColumnName; }
            set { this._recordIdsColumnName = value; }
        }

        // Error handling
        private SalesforceDeleteErrorHandlingOption _errorHandlingOption;

        /// <summary>
        /// Gets or sets how errors should be handled.
        /// </summary>
        public SalesforceDeleteErrorHandlingOption ErrorHandlingOption
        {
            get { return this._errorHandlingOption; }
            set { this._errorHandlingOption = value; }
        }

        /// <summary>
        /// Returns a description of the command. 
        /// </summary>
        public override string GetDescription()
        {
            // With RecordIdsColumnName "Id", this gives "delete " followed by
            // ContractsUtil.ColumnName("Id").
            return "delete" + " " + ContractsUtil.ColumnName(RecordIdsColumnName);
        }

        /// <summary>
        /// Collects all column names used in an expression, and adds the column names to the given list. 
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The column is added even when its name is empty. ValidateProperties is what reports
            // that case.
            refColumnNames.Add(RecordIdsColumnName);
        }

        /// <summary>
        /// Validates the properties of this action.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, RecordIdsColumnName, "record IDs", false);
        }

        /// <summary>
        /// Reads XML data to populate the object's properties.
        /// </summary>
        public override void Read(XElement data)
        {
            RecordIdsColumnName = XmlUtil.GetXAttributeValue(data, "recordIdsColumnName", true, false);

            // Fail is the default passed for when the attribute gives no value.
            ErrorHandlingOption = XmlUtil.GetXAttributeEnumValue<SalesforceDeleteErrorHandlingOption>(data, "errorHandling",
                SalesforceDeleteErrorHandlingOption.Fail);
        }

        /// <summary>
        /// Writes XML data from the object's properties.
        /// </summary>
        public override XElement Save(string name)
        {
            // The attribute names must stay in step with the ones Read uses, or saved settings
            // fall back to defaults on load.
            return new XElement(name,
                XmlUtil.CreateAttribute("recordIdsColumnName", RecordIdsColumnName),
                XmlUtil.CreateAttribute("errorHandling", ErrorHandlingOption));
        }

        /// <summary>
        /// Clones the command, and assigns the given action to the clone.
        /// </summary>
        public override SalesforceCommandBase Clone(SalesforceCommandAction action)
        {
            // A member-by-member copy is enough because both values are a string and an enum.
            return new SalesforceCommandDelete(action)
            {
                RecordIdsColumnName = RecordIdsColumnName,
                ErrorHandlingOption = ErrorHandlingOption
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Delete the records IDs as specified in the column " + ContractsUtil.ColumnName(RecordIdsColumnName) + ".");
            // The error-handling choice is documented through its enum description as a separate
            // paragraph.
            step.AddParagraph(EnumUtil.GetEnumDescription(ErrorHandlingOption) + ".");
        }
    }

    /// <summary>
    /// Updates salesforce in different ways.
    /// </summary>
    [ActionCapability(ActionCapability.UpdateRows)]
    [HelpTopic("salesforcecommand-update")]
    public class SalesforceCommandUpdate : SalesforceCommandBase
    {
        // Record ids column name
        private string _recordIdsColumnName = string.Empty;

        // Update Mode
        private SalesforceUpdateMode _mode;

        public SalesforceCommandUpdate(SalesforceCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the name of the actions input column that contains the record ids to update. 
        /// </summary>
        public string RecordIdsColumnName
        {
            get { return this._recordIdsColumnName; }
            set { this._recordIdsColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the update mode.
        /// </summary>
        public SalesforceUpdateMode Mode
        {
            get { return this._mode; }
            set { this._mode = value; }
        }

        // ResultHandling
        private SalesforceResultHandlingOption _resultHandlingOption;

        /// <summary>
        /// Gets or sets how results should be handled.
        /// </summary>
        public SalesforceResultHandlingOption ResultHandlingOption
        {
            get { return this._resultHandlingOption; }
            set { this._resultHandlingOption = value; }
        }

        // Column mapping mode
        private ExportDbColumnMappingMode _columnMappingMode;

        /// <summary>
        /// Gets or sets the mode for column mapping.
        /// </summary>
        public ExportDbColumnMappingMode ColumnMappingMode
        {
            get { return this._columnMappingMode; }
            set { this._columnMappingMode = value; }
        }

        // Salesforce-column mapping
        private SalesforceColumnMappingCollection _columnMappings = new SalesforceColumnMappingCollection();

        /// <summary>
        /// Gets or sets the table-column mappings. 
        /// </summary>
        public SalesforceColumnMappingCollection ColumnMappings
        {
            get { return this._columnMappings; }
            set { this._columnMappings = value; }
        }

        /// <summary>
        /// Returns a description of the command. 
        /// </summary>
        public override string GetDescription()
        {
            return "update" + " " + ContractsUtil.ColumnName(RecordIdsColumnName);
        }

        /// <summary>
        /// Collects all column names used in an expression, and adds the column names to the given list. 
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The record ID column is always reported. Mapped input columns are added only in
            // Explicit mode.
            refColumnNames.Add(RecordIdsColumnName);

            // In Automatic mode any stored mappings are ignored, matching Read and Save, which
            // also skip them then.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                refColumnNames.AddRange(ColumnMappings.Names1);
        }

        /// <summary>
        /// Validates the properties of this action.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, RecordIdsColumnName, "record IDs", false);

            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit && ColumnMappings != null)
                ColumnMappings.ValidateProperties(res, FirstInput);
        }

        /// <summary>
        /// Reads XML data to populate the object's properties.
        /// </summary>
        public override void Read(XElement data)
        {
            RecordIdsColumnName = XmlUtil.GetXAttributeValue(data, "recordIdsColumnName", true, false);

            // A missing attribute yields Update mode, Fail result handling and Automatic mapping,
            // in that order below.
            Mode = XmlUtil.GetXAttributeEnumValue<SalesforceUpdateMode>(data, "mode", SalesforceUpdateMode.Update);

            ResultHandlingOption = XmlUtil.GetXAttributeEnumValue<SalesforceResultHandlingOption>(data, "resultHandling",
                SalesforceResultHandlingOption.Fail);

            ColumnMappingMode = XmlUtil.GetXAttributeEnumValue<ExportDbColumnMappingMode>(data, "columnMapping",
                ExportDbColumnMappingMode.Automatic);

            // ColumnMappingMode must be read first because it decides whether the columnMappings
            // element is read at all. In Automatic mode the collection keeps its previous
            // contents.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                ColumnMappings.Read(data.Element("columnMappings"));
        }

        /// <summary>
        /// Writes XML data from the object's properties.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement xs = new XElement(name,
                XmlUtil.CreateAttribute("recordIdsColumnName", RecordIdsColumnName),
                XmlUtil.CreateAttribute("mode", Mode),
                XmlUtil.CreateAttribute("resultHandling", ResultHandlingOption),
                XmlUtil.CreateAttribute("columnMapping", ColumnMappingMode));

            // The mappings element is written only in Explicit mode, the same condition Read uses.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                xs.Add(ColumnMappings.Save("columnMappings"));

            return xs;
        }

        /// <summary>
        /// Clones the command, and assigns the given action to the clone.
        /// </summary>
        public override SalesforceCommandBase Clone(SalesforceCommandAction action)
        {
            // ColumnMappings is cloned rather than shared, so editing the clone's mappings leaves
            // this command's list alone.
            return new SalesforceCommandUpdate(action)
            {
                RecordIdsColumnName = RecordIdsColumnName,
                Mode = Mode,
                ResultHandlingOption = ResultHandlingOption,
                ColumnMappingMode = ColumnMappingMode,
                ColumnMappings = ColumnMappings.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Update the records with the IDs given in the column " + ContractsUtil.ColumnName(RecordIdsColumnName) + ".");
            step.AddParagraph("Records will be updated as " + "'" + EnumUtil.GetEnumDescription(Mode) + "'.");

            step.AddParagraph(EnumUtil.GetEnumDescription(ResultHandlingOption) + ".");

            // Automatic mode gets one sentence. Explicit mode lists every mapping in a table.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
                step.AddParagraph("Column mapping are created automatically.");
            else
            {
                step.AddParagraph("Columns are mapped between tables as specified in the following table.");

                // Two columns, with a header row before the mapping rows.
                Table r = new Table(2);
                r.AddRow(new string[] { "Column name", "Salesforce column name" });
                // Name1 is the input column and Name2 the Salesforce column, as in the header row.
                foreach (NamePair rr in ColumnMappings)
                    r.AddRow(new Paragraph(rr.Name1), new Paragraph(rr.Name2));

                step.Items.Add(r);
            }
        }
    }
}
