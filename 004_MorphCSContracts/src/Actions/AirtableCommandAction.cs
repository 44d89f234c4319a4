using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Action type operating on Airtable database.
/// </summary>
[DisplayName("Update/delete rows in Airtable")]
[HelpTopic("airtablecommand")]
[MiniHelp("Update or delete rows in a table in Airtable.")]
[ActionCategory("Workflow", "App/Cloud")]
[UnavailableInFreeVersion]
[ActionCapability(ActionCapability.UpdateRows)]
[ActionCapability(ActionCapability.DeleteRows)]
public class AirtableCommandAction : ActionBase, IActionWithDataConnector<AirtableDataConnector>, IActionWithCommands
{
    /*
     * Private vars
     */
    private DataConnectorDefinition _dataConnectorDefinition = new();
    private AirtableCommandType _commandType;
    /// <summary>
    /// The table name is a typed text value, so it can carry parameter and column references, which
    /// the collectors below walk.
    /// </summary>
    private TypifiedText _tableName = new(TypifiedTextType.Text);
    private string _rowIdsColumnName = string.Empty;
    private AirtableCommandUpdate _updateCommand;

    public AirtableCommandAction()
        : base(1, 1)
    {
        // The update command is created even when CommandType is Delete, so switching to Update
        // finds it ready.
        UpdateCommand = new AirtableCommandUpdate(this);
    }

    public DataConnectorDefinition DataConnectorDefinition
    {
        get => _dataConnectorDefinition;
        set => _dataConnectorDefinition = value;
    }

    public void SetDataConnectorReference(string name, bool isShared)
    {
        DataConnectorDefinition.ReferenceName(name, isShared);
    }

    /// <summary>
    /// Both update and delete act on the remote table, so the dependency kind does not vary with
    /// CommandType.
    /// </summary>
    public DependencyKind DependencyKind => DependencyKind.Command;

    public AirtableCommandType CommandType
    {
        get => _commandType;
        set => _commandType = value;
    }

    public TypifiedText TableName
    {
        get => _tableName;
        set => _tableName = value;
    }

    public string RowIdsColumnName
    {
        get => _rowIdsColumnName;
        set => _rowIdsColumnName = value;
    }

    public AirtableCommandUpdate UpdateCommand
    {
        get => _updateCommand;
        set => _updateCommand = value;
    }


    /// <summary>
    /// Method that needs to be overriden by each concrete destination
    /// action to check the properties specific for that action.
    /// </summary>
    /// <param name="res"></param>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Use table");
        // The table name is validated against module parameters and the first input, because it
        // may refer to either.
        TableName.ValidateProperties(res, "Table Name", true, Module.Parameters, FirstInput);
        // The row-id column is required for both update and delete.
        ValidationUtil.ValidateRequiredStringProperty(res, RowIdsColumnName, "Row Ids", false);
        // Update settings are validated only for Update; a Delete action ignores them.
        if (CommandType == AirtableCommandType.Update) UpdateCommand.ValidateProperties(res, Module.Parameters);
    }


    /// <summary>
    /// Gets a description of the command.
    /// If the properties of the command are not valid, this method
    /// returns a null string.
    /// </summary>
    /// <value></value>
    public override string? Description => ArePropertiesValid
        ? $"{CommandType.GetEnumDescription()} rows in {TableName.ToString(string.Empty, "the specified table", false, string.Empty)} of type {DataConnectorDefinition.Description}"
        : null;

    /// <summary>
    /// Both supported commands modify rows in the remote table.
    /// </summary>
    public override bool CausesSideEffects => true;

    /// <summary>
    /// This method should be implemented by all the actions that care
    /// about including certain column names. This metadata is needed by file
    /// based actions that need to know what columnn names to preserve
    /// when other column names are renamed.
    /// </summary>
    public override void CollectColumnNames()
    {
        TableName.CollectColumnNames(RefColumnNames);
        CollectColumnNames(RowIdsColumnName);

        // Columns used by the update settings are collected only when Update is selected.
        if (CommandType == AirtableCommandType.Update) UpdateCommand.CollectColumnNames(RefColumnNames);
    }

    public override void CollectParameterNames()
    {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        TableName.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Responsible for loading all properties of this class with the associated xml
    /// element.
    /// </summary>
    /// <param name="data"></param>
    public override void ReadOverride(XElement data)
    {
        DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));

        // A missing attribute loads as Delete.
        CommandType = data.GetXAttributeEnumValue("CommandType", AirtableCommandType.Delete);

        TableName.Read(data.Element("TableName"));

        // The row-id column name is read as a plain attribute value and stored as it stands.
        RowIdsColumnName = XmlUtil.GetXAttributeValue(data, "RowIdsColumnName", true);

        // The update element is read only for Update, which matches Save writing it only in that
        // case.
        if (CommandType == AirtableCommandType.Update) UpdateCommand.Read(data.Element("UpdateCommand"));
    }

    /// <summary>
    /// Responsible for converting all the properties of this class to an xml
    /// element that can be safely used to persist the action with all its properties.
    /// </summary>
    /// <param name="name"></param>
    public override XElement Save(string name)
    {
        var res = base.Save(name);

        res.Add(
            DataConnectorDefinition.Save("DataConnectorDefinition"),
            XmlUtil.CreateAttribute("CommandType", CommandType),
            TableName.Save("TableName")
        );

        // For Delete, the update settings are left out of the saved XML, so reloading yields a
        // fresh UpdateCommand.
        if (CommandType == AirtableCommandType.Update) res.Add(UpdateCommand.Save("UpdateCommand"));

        // An empty row-id column name is written as no attribute.
        res.AddStringAttributeIfNotEmpty("RowIdsColumnName", RowIdsColumnName);

        return res;
    }

    /// <summary>
    /// Returns a deep copy of this ActionBase object.
    /// </summary>
    /// <returns></returns>
    public override ActionBase Clone()
    {
        var res = Clone<AirtableCommandAction>();

        res.DataConnectorDefinition = DataConnectorDefinition.Clone();

        res.CommandType = CommandType;
        res.TableName = TableName.Clone();
        res.RowIdsColumnName = RowIdsColumnName;
        // UpdateCommand is always cloned with the new action as owner, whatever CommandType is
        // selected.
        res.UpdateCommand = UpdateCommand.Clone(res);

        return res;
    }

    /// <summary>
    /// Generates action specific documentation.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectorCollection sharedDataConnectors)
    {
        DataConnectorDefinition.GenerateDocumentation<AirtableDataConnector>(step.Description, Project,
            sharedDataConnectors,
            Module.Parameters,
            $"{CommandType.GetEnumDescription()} rows in {TableName.ToString("in table", "the specified table", false, string.Empty)} of type ",
            ".");

        // The row-id column is documented for every command type.
        step.Description.AddText($"Use {ContractsUtil.ColumnName(RowIdsColumnName)}.");

        if (CommandType == AirtableCommandType.Update) UpdateCommand.GenerateDocumentation(step);
    }

    public void SetCommand(Type commandType)
    {
        CommandType = GetCommandType(commandType);
    }

    public string GetCommandDisplayName(Type commandType)
    {
        return GetCommandType(commandType).GetEnumDescription();
    }

    public static AirtableCommandType GetCommandType(Type commandType)
    {
        // Only Update has a command class; every other type throws, so Delete can only be selected
        // through CommandType.
        if (commandType == typeof(AirtableCommandUpdate)) return AirtableCommandType.Update;
        throw new ArgumentException("Invalid command type.");
    }
}
