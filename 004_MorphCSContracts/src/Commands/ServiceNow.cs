/*
 * Defines ServiceNow row commands (delete and update) that share one abstract contract for
 * describing, validating, persisting to XML, cloning and documenting themselves, plus an equality
 * comparer for QlikTask values. Each command is tied to its owning ServiceNowCommandAction and
 * reads that action's first input dataset when validating mappings. Read and Save form a round
 * trip over XML attributes, and Clone takes the new owning action so the copy is bound to it
 * rather than to the source's. The update command keeps its field mappings only when explicit
 * column mapping is selected.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;
using Table = Morph.CSContracts.Documentation.Table;

/// <summary>
/// Delegates equality to QlikTask.Equals but returns false whenever either argument is null,
/// including when both are null; GetHashCode calls obj.GetHashCode directly, so a null argument
/// raises NullReferenceException.
/// </summary>
public class QlikTaskComparer : IEqualityComparer<QlikTask>
{
    public bool Equals(QlikTask x, QlikTask y)
    {
        return x != null && y != null && x.Equals(y);
    }
    public int GetHashCode(QlikTask obj)
    {
        return obj.GetHashCode();
    }
}

/// <summary>
/// Subclasses hold their own settings, while the owning action is fixed at construction and cannot
/// be replaced afterwards.
/// </summary>
public abstract class ServiceNowCommandBase
{
    public ServiceNowCommandAction Action { get; }
    /// <summary>
    /// Evaluated on every access, so it always reflects the action's current first input rather
    /// than a value captured at construction.
    /// </summary>
    public MetaDataset FirstInput => Action.FirstInput;

    public abstract string GetDescription(string tableName);

    /// <summary>
    /// The default adds nothing; neither command here overrides it, so they contribute no parameter
    /// names.
    /// </summary>
    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public abstract void CollectColumnNames(List<string> refColumnNames);

    public abstract void ValidateProperties(ErrorCollection res, ParameterCollection parameters);

    public abstract void Read(XElement data);

    public abstract XElement Save(string name);

    public abstract ServiceNowCommandBase Clone(ServiceNowCommandAction action);

    public abstract void GenerateDocumentation(Step step);

    protected ServiceNowCommandBase(ServiceNowCommandAction action)
    {
        Action = action;
    }
}

[Morph.CSContracts.Attributes.HelpTopic("servicenowcommand-delete")]
[ActionCapability(ActionCapability.DeleteRows)]
public class ServiceNowCommandDelete : ServiceNowCommandBase
{
    private ServiceNowDeleteErrorHandlingOption _errorHandlingOption;
    private string _sysIdColumnName = string.Empty;

    public string SysIdColumnName
    {
        get => _sysIdColumnName;
        set => _sysIdColumnName = value;
    }
    public ServiceNowDeleteErrorHandlingOption ErrorHandlingOption
    {
        get => _errorHandlingOption;
        set => _errorHandlingOption = value;
    }

    public override string GetDescription(string tableName)
    {
        return "Delete records from servicenow-table "+tableName;
    }

    /// <summary>
    /// The sys-id column is added even when empty; ValidateProperties is what reports a missing
    /// name.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        refColumnNames.Add(SysIdColumnName);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        ValidationUtil.ValidateRequiredStringProperty(res, SysIdColumnName, "Sys-Id column name", false);
    }

    public override void Read(XElement data)
    {
        // Read and Save must use identical attribute names; changing one side alone makes saved
        // files load with an empty or default value.
        SysIdColumnName = XmlUtil.GetXAttributeValue(data, "sys-id-column-name", true, false);
        // When the attribute is absent, Fail is passed as the fallback, so older files load with
        // failing error handling.
        ErrorHandlingOption = XmlUtil.GetXAttributeEnumValue<ServiceNowDeleteErrorHandlingOption>(data, "error-handling", ServiceNowDeleteErrorHandlingOption.Fail);
    }

    public override XElement Save(string name)
    {
        return new XElement(name, 
            XmlUtil.CreateAttribute("sys-id-column-name", SysIdColumnName), 
            XmlUtil.CreateAttribute("error-handling", ErrorHandlingOption)
        );
    }

    public override ServiceNowCommandBase Clone(ServiceNowCommandAction action)
    {
        return new ServiceNowCommandDelete(action)
        {
            SysIdColumnName = SysIdColumnName,
            ErrorHandlingOption = ErrorHandlingOption,
        };
    }

    public override void GenerateDocumentation(Step step)
    {
        step.Description.AddText("Only delete rows where the value of column " + ContractsUtil.ColumnName(SysIdColumnName) + ContractsUtil.Dot, null);
        step.AddParagraph(EnumUtil.GetEnumDescription(ErrorHandlingOption) + ContractsUtil.Dot);
    }

    public ServiceNowCommandDelete(ServiceNowCommandAction action) : base(action)
    {
    }
}

[Morph.CSContracts.Attributes.HelpTopic("servicenowcommand-update")]
[ActionCapability(ActionCapability.UpdateRows)]
public class ServiceNowCommandUpdate : ServiceNowCommandBase
{
    private ExportDbColumnMappingMode _columnMappingMode;
    private ServiceNowResultHandlingOption _resultHandlingOption;
    private string _sysIdColumnName = string.Empty;
    /// <summary>
    /// Starts as an empty collection, so CollectColumnNames and Read can use it without a null
    /// check until the setter replaces it.
    /// </summary>
    private ServiceNowColumnMappingCollection _fieldMappings = new ServiceNowColumnMappingCollection();

    public string SysIdColumnName
    {
        get => _sysIdColumnName;
        set => _sysIdColumnName = value;
    }
    public ExportDbColumnMappingMode ColumnMappingMode
    {
        get => _columnMappingMode;
        set => _columnMappingMode = value;
    }
    public ServiceNowResultHandlingOption ResultHandlingOption
    {
        get => _resultHandlingOption;
        set => _resultHandlingOption = value;
    }
    public ServiceNowColumnMappingCollection FieldMappings
    {
        get => _fieldMappings;
        set => _fieldMappings = value;
    }

    public override string GetDescription(string tableName)
    {
        return "Update records in servicenow-table "+tableName;
    }

    /// <summary>
    /// Explicit mode appends the input-side names (Names1); in Automatic mode only the sys-id
    /// column is reported, because every input column is matched by name instead.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        refColumnNames.Add(SysIdColumnName);
        if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
        {
            refColumnNames.AddRange(FieldMappings.Names1);
        }
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        ValidationUtil.ValidateRequiredStringProperty(res, SysIdColumnName, "Sys-Id column name", false);
        // Mappings are checked against FirstInput only in Explicit mode, since Automatic mode has
        // no mappings to validate.
        if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
        {
            FieldMappings.ValidateProperties(res, FirstInput);
        }
    }

    public override void Read(XElement data)
    {
        SysIdColumnName = XmlUtil.GetXAttributeValue(data, "sys-id-column-name", true, false);
        ColumnMappingMode = XmlUtil.GetXAttributeEnumValue<ExportDbColumnMappingMode>(data, "column-mapping", ExportDbColumnMappingMode.Automatic);
        ResultHandlingOption = XmlUtil.GetXAttributeEnumValue<ServiceNowResultHandlingOption>(data, "result-handling", ServiceNowResultHandlingOption.Fail);
        // In Automatic mode FieldMappings is left untouched, so mappings already held in memory
        // remain after Read.
        if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
        {
            FieldMappings.Read(data.Element("column-mappings"));
        }
    }

    public override XElement Save(string name)
    {
        var res = new XElement(name,
            XmlUtil.CreateAttribute("sys-id-column-name", SysIdColumnName),
            XmlUtil.CreateAttribute("column-mapping", ColumnMappingMode),
            XmlUtil.CreateAttribute("result-handling", ResultHandlingOption)
        );
        // Mappings are written only in Explicit mode; mappings held while the mode is Automatic
        // are not saved and are therefore missing after a save and load.
        if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
        {
            res.Add(FieldMappings.Save("column-mappings"));
        }

        return res;
    }

    public override ServiceNowCommandBase Clone(ServiceNowCommandAction action)
    {
        return new ServiceNowCommandUpdate(action)
        {
            SysIdColumnName = SysIdColumnName,
            ColumnMappingMode = ColumnMappingMode,
            ResultHandlingOption = ResultHandlingOption,
            FieldMappings = FieldMappings.Clone(),
        };
    }

    public override void GenerateDocumentation(Step step)
    {
        step.Description.AddText("Update matching records from servicenow-table where the value of column " + ContractsUtil.ColumnName(SysIdColumnName) + ContractsUtil.Dot, null);
        step.AddParagraph(EnumUtil.GetEnumDescription(ResultHandlingOption)+ContractsUtil.Dot);
        // Any mode other than Automatic falls through to the mapping table.
        if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
        {
            step.AddParagraph("All columns in the input are matched by name with servicenow-columns and used to update matched rows.");
        }
        else
        {
            step.AddParagraph("Use explicit column mapping to update the following servicenow-columns with the corresponding input column:");
            var table = new Table(2);
            table.AddRow("Column", "Input");
            foreach (var mapping in FieldMappings)
            {
                // Columns are swapped relative to storage: Name2 is the ServiceNow column shown
                // first, and Name1 is the input column shown under "Input".
                table.AddRow(new Paragraph(mapping.Name2), new Paragraph(mapping.Name1));
            }
            step.Items.Add(table);
        }
    }

    public ServiceNowCommandUpdate(ServiceNowCommandAction action) : base(action)
    {
    }
}
