/*
 * Sends the single input table to a ServiceNow table through a referenced data connection, either
 * inserting rows or inserting and updating them. The action holds the connection, table name,
 * export mode, mapping mode, mapping list and error handling option. ReadOverride and Save
 * round-trip these through XML, Clone copies them, and the remaining overrides turn them into
 * validation errors, referenced names and generated documentation. The explicit mapping list is
 * validated, collected, read and saved only in Explicit mode. A separate comparer treats two
 * column descriptors as equal when their name and type match.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Table = Morph.CSContracts.Documentation.Table;

namespace Morph.CSContracts.Actions;

[DisplayName("Export to ServiceNow")]
[HelpTopic("exportservicenow")]
[MiniHelp("Insert records into a Service table.")]
[ActionCategory("Export", new[] { "App/Cloud" })]
[ActionCapability(ActionCapability.ExportData)]
[UiOwner(CodeOwners.DorneFen)]
[LogicOwner(CodeOwners.DorneFen)]
public class ExportServiceNowAction : ActionBase, IActionWithDataConnector<ServiceNowDataConnector>
{
    // Reference fields start as empty instances and the enum fields at their zero value until
    // ReadOverride assigns the XML defaults.
    private DataConnectorDefinition _dataConnectorDefinition = new();
    private TypifiedText _tableName = new(TypifiedTextType.Text);
    private ServiceNowExportMode _exportMode;
    private ExportDbColumnMappingMode _columnMappingMode;
    private ServiceNowColumnMappingCollection _fieldMappings = new();
    private ServiceNowResultHandlingOption _resultHandlingOption;

    public ExportServiceNowAction() : base(1, 1) { }

    public DataConnectorDefinition DataConnectorDefinition { get => _dataConnectorDefinition; set => _dataConnectorDefinition = value; }
    public void SetDataConnectorReference(string name, bool isShared) => this.DataConnectorDefinition.SetReference(name, isShared);
    public DependencyKind DependencyKind => DependencyKind.Outbound;
    public TypifiedText TableName { get => _tableName; set => _tableName = value; }
    public ServiceNowExportMode ExportMode { get => _exportMode; set => _exportMode = value; }
    public ExportDbColumnMappingMode ColumnMappingMode { get => _columnMappingMode; set => _columnMappingMode = value; }
    public ServiceNowColumnMappingCollection FieldMappings { get => _fieldMappings; set => _fieldMappings = value; }
    public ServiceNowResultHandlingOption ResultHandlingOption { get => _resultHandlingOption; set => _resultHandlingOption = value; }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // The connection and table name are always checked, but mappings only in Explicit mode, so
        // a stale list left behind in Automatic mode produces no errors.
        this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connection");
        this.TableName.ValidateProperties(res, "Table name", true, this.Module.Parameters, this.FirstInput);
        if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            this.FieldMappings.ValidateProperties(res, this.FirstInput);
    }

    public override string Description
    {
        get
        {
            // Returns null rather than a partial sentence while any property is invalid; every
            // mode other than Add is described as upserting.
            if (!this.ArePropertiesValid) return null;
            var mode = this.ExportMode == ServiceNowExportMode.Add ? "Inserting" : "Upserting";
            return $"{mode} to table '{this.TableName.ToString(string.Empty, string.Empty, false, string.Empty)}' using data connection: {this.DataConnectorDefinition.Description}";
        }
    }

    // When the connection does not validate against the module parameters, the input is reported
    // with an empty description and a false flag.
    public override InputOutputDescription InputOutputDescription =>
        !this.DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters) ? new InputOutputDescription("Input table", string.Empty, false) :
        new("Input table", this.DataConnectorDefinition.Description, true);

    // Writing to the remote table changes external state, so side effects are reported
    // unconditionally.
    public override bool CausesSideEffects => true;

    public override void CollectColumnNames()
    {
        this.TableName.CollectColumnNames(this.RefColumnNames);
        // Mapped input columns count as references only in Explicit mode; in Automatic mode only
        // names used by the table name expression are collected.
        if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit) this.CollectColumnNames(this.FieldMappings.Names1);
    }

    public override void CollectParameterNames()
    {
        this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
        this.TableName.CollectParameterNames(this.RefParameterNames);
    }

    public override void ReadOverride(XElement data)
    {
        // Missing attributes fall back to Add, Automatic and Fail. In any other mode than
        // Explicit, FieldMappings is not read and keeps its current contents, which for a new
        // instance is the empty collection.
        this.DataConnectorDefinition.Read(data.Element("DataConnection"));
        this.TableName.Read(data.Element("TableName"));
        this.ExportMode = XmlUtil.GetXAttributeEnumValue(data, "ExportMode", defaultValue: ServiceNowExportMode.Add);
        this.ColumnMappingMode = XmlUtil.GetXAttributeEnumValue(data, "ColumnMappingMode", defaultValue: ExportDbColumnMappingMode.Automatic);
        this.ResultHandlingOption = XmlUtil.GetXAttributeEnumValue(data, "ResultHandlingOption", defaultValue: ServiceNowResultHandlingOption.Fail);
        if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            this.FieldMappings.Read(data.Element("FieldMappings"));
    }

    public override XElement Save(string name)
    {
        var res = base.Save(name);
        // Element and attribute names match those ReadOverride looks up, so a saved action reloads
        // with the same settings.
        res.Add(
            this.DataConnectorDefinition.Save("DataConnection"),
            this.TableName.Save("TableName"),
            XmlUtil.CreateAttribute("ExportMode", this.ExportMode),
            XmlUtil.CreateAttribute("ColumnMappingMode", this.ColumnMappingMode),
            XmlUtil.CreateAttribute("ResultHandlingOption", this.ResultHandlingOption)
        );
        // Mappings are written only in Explicit mode, so an action saved in Automatic mode reloads
        // with no mapping list.
        if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            res.Add(this.FieldMappings.Save("FieldMappings"));
        return res;
    }

    public override ActionBase Clone()
    {
        var res = base.Clone<ExportServiceNowAction>();
        // Reference members are cloned so edits to the copy do not reach this action; unlike Save,
        // the mapping list is copied whatever the mapping mode.
        res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
        res.TableName = this.TableName.Clone();
        res.ExportMode = this.ExportMode;
        res.ColumnMappingMode = this.ColumnMappingMode;
        res.ResultHandlingOption = this.ResultHandlingOption;
        res.FieldMappings = this.FieldMappings.Clone();
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        // The phrase is passed to the connector's documentation generator; every mode other than
        // Add gets the insert-and-update wording.
        var mode = this.ExportMode == ServiceNowExportMode.Add ? "insert new rows into " + this.TableName.ToString(string.Empty, string.Empty, false, string.Empty) + " ServiceNow table" :
            "insert new rows into and update existing rows in " + this.TableName.ToString(string.Empty, string.Empty, false, string.Empty) + " ServiceNow table";
        this.DataConnectorDefinition.GenerateDocumentation<ServiceNowDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, mode, "Connection");
        // The enum's description becomes the opening words of a sentence that ends with the fixed
        // suffix.
        step.Description.AddText(this.ResultHandlingOption.GetEnumDescription() + " fail when an error occurs.");
        if (this.ExportMode == ServiceNowExportMode.AddOrUpdate) step.AddParagraph("Rows in destination table are matched using sys_id column.");
        if (this.ColumnMappingMode == ExportDbColumnMappingMode.Automatic) step.AddParagraph("Input columns are mapped to ServiceNow table columns using automatic column name mapping.");
        else
        {
            step.AddParagraph("Column names are mapped to ServiceNow table columns as follows:");
            // Two columns: a header row, then one row per mapping with the input column first.
            var table = new Documentation.Table(2);
            table.AddRow("Input Column Name", "ServiceNow Column Name");
            foreach (var mapping in this.FieldMappings) table.AddRow(mapping.Name1.ColumnName(), mapping.Name2.ColumnName());
            step.Items.Add(table);
        }
    }

}

public class ExportPowerBiColumnComparer : IEqualityComparer<ExportPowerBiColumn>
{
    public ExportPowerBiColumnComparer() { }

    public bool Equals(ExportPowerBiColumn x, ExportPowerBiColumn y)
    {
        // A null argument gives false, even when both are null; otherwise both name and type must
        // match.
        return x != null && y != null && x.Name == y.Name && x.Type == y.Type;
    }

    public int GetHashCode(ExportPowerBiColumn obj)
    {
        // Hashes the same two members Equals compares, so columns that are equal also get equal
        // hash codes.
        return HashCode.Combine(obj.Name, obj.Type);
    }
}
