/*
 * Configures a workflow step that runs a database operation through a database data connector. It
 * holds one instance of each of six command kinds, and Command points at the one that CommandType
 * selects. Setting CommandType is what swaps the active command. Validation, description, column
 * and parameter collection, saving and documentation all then go to whichever instance it last
 * chose. Reading restores the connector, timeout and command type before the active command reads
 * its own element, so that element lands in the matching instance. Listing tables or fields counts
 * as an inbound dependency without side effects; every other kind counts as a command.
 */
using System;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions;

[DisplayName("Database command")]
[HelpTopic("sqlcommand")]
[MiniHelp("Perform a database operation (e.g. create a table), or execute an arbitrary SQL statement (e.g. call a stored procedure).")]
[ActionCategory("Workflow", new[] { "External" })]
[LogicOwner(CodeOwners.Caltavel_Wellazo)]
public partial class SqlCommandAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>, IActionWithCommands
{
    #region Constructor

    public SqlCommandAction()
        : base(1, 1)
    {
        // Each command kind gets its own instance, owned by this action and kept for the action's
        // lifetime. Switching CommandType only re-points Command, so the settings held by the
        // other kinds survive a switch.
        this.CommandCustom = new SqlCommandCustom(this);
        this.CommandCreate = new SqlCommandCreate(this);
        this.CommandDrop = new SqlCommandDrop(this);
        this.CommandTruncate = new SqlCommandTruncate(this);
        this.CommandListTables = new SqlCommandListTables(this);
        this.CommandListFields = new SqlCommandListFields(this);

        // This goes through the property rather than the field, so it also sets Command. A new
        // action therefore starts with the create-table command active instead of a null Command.
        this.CommandType = SqlCommandType.Create;
    }
    #endregion

    #region Public Properties

    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
    public DataConnectorDefinition DataConnectorDefinition { get { return _dataConnectorDefinition; } set { _dataConnectorDefinition = value; } }

    public void SetDataConnectorReference(string name, bool isShared)
    {
        this.DataConnectorDefinition.SetReference(name, isShared);
    }

    // Listing tables or fields is marked Inbound. Every other kind, including custom SQL, is
    // marked Command.
    public DependencyKind DependencyKind { get { return HelperUtil.IsOneOf(CommandType, SqlCommandType.ListTables, SqlCommandType.ListFields) ? DependencyKind.Inbound : DependencyKind.Command; } }

    // Default command timeout in seconds: 1800 seconds is 30 minutes. The documentation prints
    // Timeout with the unit "seconds".
    public const int DefaultTimeout = 1800;

    private int _timeout = DefaultTimeout; public int Timeout { get { return _timeout; } set { _timeout = value; } }

    // The active command, normally the instance the CommandType setter picked. Its setter is
    // public, so assigning it directly leaves CommandType unchanged.
    public SqlCommandBase Command { get; set; }

    public SqlCommandCustom CommandCustom { get; private set; }

    public SqlCommandCreate CommandCreate { get; private set; }

    public SqlCommandDrop CommandDrop { get; private set; }

    public SqlCommandTruncate CommandTruncate { get; private set; }

    public SqlCommandListTables CommandListTables { get; private set; }

    public SqlCommandListFields CommandListFields { get; private set; }
    #endregion

    #region Properties Initialization and Validation

    public override void InitializeProperties(Table table)
    {
        base.InitializeProperties(table);
        // Pre-fills the create-table column list from the input fields only when no columns are
        // defined yet and the first input's metadata is calculated. Columns the user already set
        // up are left alone.
        if (CollectionUtil.IsListNullOrEmpty(this.CommandCreate.SimpleColumns) && MetaDataset.IsCalculated(this.FirstInput))
        {
            foreach (Field field in this.FirstInput.Dataset.Fields)
            {
                var type = Morph.FSContracts.TypeDetector.SuggestColumnType(field);
                // A field whose suggested type is Metadata is exported as an Integer column
                // instead.
                if (type == Morph.DataServices.ColumnType.Metadata)
                    type = Morph.DataServices.ColumnType.Integer;
                this.CommandCreate.SimpleColumns.Add(new ExportColumn(field.Name, type));
            }
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Only the active command is validated, so settings kept in the inactive command instances
        // produce no errors.
        this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connector");
        this.Command.ValidateProperties(res, this.Module.Parameters);
    }

    // Null while properties are invalid. Otherwise "Perform " is followed by the active command's
    // own description, built with the connector definition.
    public override string Description { get { return this.ArePropertiesValid ? "Perform " + this.Command.GetDescription(this.DataConnectorDefinition) : null; } }

    public override bool CausesSideEffects { get { return !HelperUtil.IsOneOf(CommandType, SqlCommandType.ListTables, SqlCommandType.ListFields); } }
    #endregion

    #region Referenced Elements Collection
    public override void CollectColumnNames()
    {
        // Only the active command reports referenced columns.
        this.Command.CollectColumnNames(this.RefColumnNames);
    }

    public override void CollectParameterNames()
    {
        this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
        // Connector parameters are gathered first, then those used by the active command.
        this.Command.CollectParameterNames(this.RefParameterNames);
    }
    #endregion

    #region Read / Save / Clone

    public override void ReadOverride(System.Xml.Linq.XElement data)
    {
        this.DataConnectorDefinition.Read(XmlUtil.GetXElement(data, DataConnectorDefinition.DataConnectorProperty));
        this.Timeout = XmlUtil.GetXAttributeIntValue(data, TimeoutAttribute);
        // The command type must be set before Command.Read, because the setter decides which
        // instance receives the command element. A missing attribute falls back to Create.
        this.CommandType = XmlUtil.GetXAttributeEnumValue(data, CommandTypeAttribute, SqlCommandType.Create);
        this.Command.Read(XmlUtil.GetXElement(data, CommandXmlNode));
    }

    public override System.Xml.Linq.XElement Save(string name)
    {
        var data = base.Save(name);
        // Only the active command is written, so settings held by the other instances are not
        // persisted.
        data.Add(this.DataConnectorDefinition.Save(DataConnectorDefinition.DataConnectorProperty),
                 XmlUtil.CreateAttribute(TimeoutAttribute, this.Timeout),
                 XmlUtil.CreateAttribute(CommandTypeAttribute, this.CommandType),
                 this.Command.Save(CommandXmlNode));
        return data;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<SqlCommandAction>();
        clone.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
        clone.Timeout = this.Timeout;
        // Each command is cloned with the new action as its owner, so the copies refer to the
        // clone rather than to this action.
        clone.CommandCustom = (SqlCommandCustom)this.CommandCustom.Clone(clone);
        clone.CommandCreate = (SqlCommandCreate)this.CommandCreate.Clone(clone);
        clone.CommandDrop = (SqlCommandDrop)this.CommandDrop.Clone(clone);
        clone.CommandTruncate = (SqlCommandTruncate)this.CommandTruncate.Clone(clone);
        clone.CommandListTables = (SqlCommandListTables)this.CommandListTables.Clone(clone);
        clone.CommandListFields = (SqlCommandListFields)this.CommandListFields.Clone(clone);
        // Assigned after the command instances are replaced, so the setter points the clone's
        // Command at its newly cloned instance. Assigned earlier, Command would be left on an
        // instance that the lines above then discard.
        clone.CommandType = this.CommandType;
        return clone;
    }

    #endregion

    #region Documentation
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        this.DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "Data connector", "Connection");
        this.Command.GenerateDocumentation(step, appendices);
        // Example: the default timeout gives "Command timeout: 1800 seconds."
        step.AddParagraph($"Command timeout: {this.Timeout} seconds.");
    }
    #endregion

    #region Additional Properties and Functionality

    private SqlCommandType _commandType;
    public SqlCommandType CommandType
    {
        get { return _commandType; }
        set
        {
            _commandType = value;

            // Any value not matched earlier falls into the final branch, so an unlisted enum value
            // selects the list-fields command.
            if (_commandType == SqlCommandType.Custom)
                this.Command = this.CommandCustom;
            else if (_commandType == SqlCommandType.Create)
                this.Command = this.CommandCreate;
            else if (_commandType == SqlCommandType.Drop)
                this.Command = this.CommandDrop;
            else if (_commandType == SqlCommandType.Truncate)
                this.Command = this.CommandTruncate;
            else if (_commandType == SqlCommandType.ListTables)
                this.Command = this.CommandListTables;
            else
                this.Command = this.CommandListFields;
        }
    }

    public void SetCommand(Type commandType)
    {
        // Maps a command class to its enum value and activates it through the CommandType setter.
        this.CommandType = GetCommandType(commandType);
    }

    public string GetCommandDisplayName(Type commandType)
    {
        var sqlCommandType = GetCommandType(commandType);
        // The display name is the description attached to the matching enum value.
        return sqlCommandType.GetEnumDescription();
    }

    // Matches exact types only. A subclass of a command type, a null argument or any other type
    // reaches the throw and raises ArgumentException.
    public static SqlCommandType GetCommandType(Type commandType)
    {
        if (commandType == typeof(SqlCommandCustom))
            return SqlCommandType.Custom;
        if (commandType == typeof(SqlCommandCreate))
            return SqlCommandType.Create;
        if (commandType == typeof(SqlCommandDrop))
            return SqlCommandType.Drop;
        if (commandType == typeof(SqlCommandTruncate))
            return SqlCommandType.Truncate;
        if (commandType == typeof(SqlCommandListTables))
            return SqlCommandType.ListTables;
        if (commandType == typeof(SqlCommandListFields))
            return SqlCommandType.ListFields;
        throw new ArgumentException("Unknown command name.");
    }
    #endregion
}
