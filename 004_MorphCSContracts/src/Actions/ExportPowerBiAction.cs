/*
 * Exports the single input dataset to a table in a Power BI dataset through a Power BI data
 * connector, optionally creating the dataset when it is missing. The action holds a connector, a
 * workspace definition, the dataset and table names as typified text, flags for dataset creation
 * and column-set updating, a failure option, and an explicit column list with Power BI types.
 * InitializeProperties seeds the column list from the input's fields when the list is empty, and
 * validation requires at least one column. Read, Save and Clone handle every setting without
 * branching, and GenerateDocumentation renders them as paragraphs plus a name and type table.
 */
using Morph.CSContracts.Attributes;
using Morph.DataDrivers.PowerBi;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Export to Power BI")]
    [HelpTopic("exportpowerbi")]
    [MiniHelp("Export data into a new or append to an existing Power BI dataset.")]
    [ActionCategory("Export", "App/Cloud")]
    [ActionCapability(ActionCapability.ExportData)]
    public class ExportPowerBiAction : ActionBase, IActionWithDataConnector<PowerBiDataConnector>
    {
        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        PowerBiWorkspaceDefinition _workspaceDefinition = new PowerBiWorkspaceDefinition();
        TypifiedText _datasetName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// False on a new instance, and false when read from XML without the attribute.
        /// </summary>
        bool _createDatasetIfDoesntExist;
        TypifiedText _tableName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Holds the enum default on a new instance, but ReadOverride uses Halt when the attribute
        /// is missing.
        /// </summary>
        ExportPowerBiFailureOption _exportFailureOption;
        bool _updateTableColumnSet;
        /// <summary>
        /// Starts empty; it is filled either by InitializeProperties from the input fields or by
        /// ReadOverride.
        /// </summary>
        ExportPowerBiColumnCollection _columns = new ExportPowerBiColumnCollection();


        public ExportPowerBiAction()
            : base(1, 1)
        {
        }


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
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Dependency kind.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Outbound; }
        }

        /// <summary>
        /// Gets or sets the workspace definition.
        /// </summary>
        public PowerBiWorkspaceDefinition WorkspaceDefinition
        {
            get { return _workspaceDefinition; }
            set { _workspaceDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the dataset name.
        /// </summary>
        public TypifiedText DatasetName
        {
            get { return _datasetName; }
            set { _datasetName = value; }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to create new dataset if it doesn't exist.
        /// </summary>
        public bool CreateDatasetIfDoesntExist
        {
            get { return _createDatasetIfDoesntExist; }
            set { _createDatasetIfDoesntExist = value; }
        }

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        public TypifiedText TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        /// <summary>
        /// Gets or sets the export failure option.
        /// </summary>
        public ExportPowerBiFailureOption ExportFailureOption
        {
            get { return _exportFailureOption; }
            set { _exportFailureOption = value; }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to update table column set.
        /// </summary>
        public bool UpdateTableColumnSet
        {
            get { return _updateTableColumnSet; }
            set { _updateTableColumnSet = value; }
        }

        /// <summary>
        /// Gets the columns.
        /// </summary>
        public ExportPowerBiColumnCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }



        #region Methods

        /// <summary>
        /// Auto-fills Columns only when the list is null or empty and the first input's dataset is
        /// calculated. Each field becomes one column whose type comes from
        /// PowerBiFieldTypeDetector. For example, input fields A and B produce two columns, A and
        /// B, in field order.
        /// </summary>
        public override void InitializeProperties(Table table)
        {
            base.InitializeProperties(table);

            // Once the list holds any column it is never regenerated here, so later changes to the
            // input's fields are not picked up automatically.
            if (this.Columns.IsListNullOrEmpty() && MetaDataset.IsCalculated(this.FirstInput))
            {
                foreach (Field field in this.FirstInput.Dataset.Fields)
                {
                    PowerBiColumnType type = PowerBiFieldTypeDetector.DetectFieldType(field);
                    Columns.Add(new ExportPowerBiColumn(field.Name, type));
                }
            }
        }


        /// <summary>
        /// Appends errors to res. The connector, workspace and both names are checked, and the
        /// names are required.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, UINameTable.DataConnector);
            WorkspaceDefinition.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
            DatasetName.ValidateProperties(res, UINameTable.DatasetName, true, this.Module.Parameters, this.FirstInput);
            TableName.ValidateProperties(res, UINameTable.TableName, true, this.Module.Parameters, this.FirstInput);
            // Columns must not be null here, because Enumerable.Any throws on a null source.
            // Elsewhere the code uses IsListNullOrEmpty instead.
            if (!this.Columns.Any())
                res.Add(ErrorText.ColumnListIsPropertyIsEmpty);
        }

        public override string Description
        {
            get
            {
                // Returns null when invalid; otherwise it quotes the rendered dataset name and
                // appends the connector description.
                if (this.ArePropertiesValid)
                {
                    return "Export into Power BI dataset called \"" + DatasetName.ToString(UINameTable.NameNotSet, ErrorText.TextFile, false, string.Empty) +
                        "\" with the " + this.DataConnectorDefinition.Description;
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
                // Depends only on the connector's validity, not on the rest of the properties. An
                // invalid connector gives an empty destination flagged false.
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
            get { return true; }
        }

        #region Collect column and variable names

        /// <summary>
        /// Names that may refer to columns are scanned, and every export column name is added as a
        /// direct column reference.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.WorkspaceDefinition.CollectColumnNames(this.RefColumnNames);
            this.DatasetName.CollectColumnNames(this.RefColumnNames);
            this.TableName.CollectColumnNames(this.RefColumnNames);
            CollectColumnNames(this.Columns.Select(c => c.Name));
        }

        /// <summary>
        /// Export column names are not scanned for parameters; only the connector, workspace and
        /// the two typified names are.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.WorkspaceDefinition.CollectParameterNames(this.RefParameterNames);
            this.DatasetName.CollectParameterNames(this.RefParameterNames);
            this.TableName.CollectParameterNames(this.RefParameterNames);
        }

        #endregion

        #region Read / Save / Clone / GetDocumentation

        public override void ReadOverride(XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element(UINameTable.DataConnector));
            this.WorkspaceDefinition.Read(data.Element(UINameTable.WorkspaceDefinition));

            DatasetName.Read(data.Element(UINameTable.DatasetName));
            // The tag name XmlTagNames.CreateDatasetnIfDoesntExist is used in both ReadOverride
            // and Save, so they must keep using the same member.
            CreateDatasetIfDoesntExist = XmlUtil.GetXAttributeBoolValue(data, XmlTagNames.CreateDatasetnIfDoesntExist, false);
            TableName.Read(data.Element(UINameTable.TableName));
            // A missing failure option becomes Halt.
            this.ExportFailureOption = XmlUtil.GetXAttributeEnumValue<ExportPowerBiFailureOption>(data,
                XmlTagNames.ExportFailureOption, ExportPowerBiFailureOption.Halt);
            UpdateTableColumnSet = XmlUtil.GetXAttributeBoolValue(data, XmlTagNames.UpdateTableColumnSet, false);
            Columns.Read(data.Element(UINameTable.Columns));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            // Every setting is saved regardless of the flags, so ReadOverride can read all of them
            // back.
            res.Add(
                DataConnectorDefinition.Save(UINameTable.DataConnector),
                WorkspaceDefinition.Save(UINameTable.WorkspaceDefinition),
                DatasetName.Save(UINameTable.DatasetName),
                XmlUtil.CreateAttribute(XmlTagNames.CreateDatasetnIfDoesntExist, this.CreateDatasetIfDoesntExist),
                TableName.Save(UINameTable.TableName),
                XmlUtil.CreateAttribute(XmlTagNames.ExportFailureOption, this.ExportFailureOption),
                XmlUtil.CreateAttribute(XmlTagNames.UpdateTableColumnSet, this.UpdateTableColumnSet),
                Columns.Save(UINameTable.Columns));
            return res;
        }

        /// <summary>
        /// Reference-type settings are copied through their own Clone, and flags and enums are
        /// assigned directly.
        /// </summary>
        public override ActionBase Clone()
        {
            ExportPowerBiAction res = base.Clone<ExportPowerBiAction>();
            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.WorkspaceDefinition = this.WorkspaceDefinition.Clone();
            res.DatasetName = this.DatasetName.Clone();
            res.CreateDatasetIfDoesntExist = this.CreateDatasetIfDoesntExist;
            res.TableName = this.TableName.Clone();
            res.ExportFailureOption = this.ExportFailureOption;
            res.UpdateTableColumnSet = this.UpdateTableColumnSet;
            res.Columns = this.Columns.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Passes the sentence opening and the closing period so that the connector's
            // description is embedded in one sentence.
            DataConnectorDefinition.GenerateDocumentation<PowerBiDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters,
                "Export into Power BI dataset called \"" + DatasetName.ToString(UINameTable.NameNotSet, ErrorText.TextFile, false, string.Empty) + "\" with the ", ".");
            WorkspaceDefinition.GenerateDocumentation(step);
            if (this.CreateDatasetIfDoesntExist)
                step.AddParagraph("Create dataset if doesn't exist.");
            step.AddParagraph("Export into table " + TableName.ToString(UINameTable.NameNotSet, ErrorText.TextFile, false, string.Empty) + ".");
            // Any value other than Halt is documented as not halting.
            step.AddParagraph("If the export fails, " + (this.ExportFailureOption == ExportPowerBiFailureOption.Halt 
                ? "halt project execution." : "don't halt project execution."));
            if (this.UpdateTableColumnSet)
                step.AddParagraph("Update target table column set.");
            // The column table is added only when at least one column exists. It has a header row
            // followed by one row per column, showing name and type description.
            if (!this.Columns.IsListNullOrEmpty())
            {
                Documentation.Table table = new Documentation.Table(2);
                table.AddRow(UINameTable.ColumnName, UINameTable.ColumnType);
                foreach (ExportPowerBiColumn column in this.Columns)
                {
                    table.AddRow(ContractsUtil.ColumnName(column.Name), column.Type.GetEnumDescription());
                }
                step.Items.Add(table);
            }
        }

        #endregion

        #endregion


    }
}
