/*
 * Holds the settings of an action that runs one of seven Power BI commands through a data
 * connector definition. The constructor builds one command object per command type, each given
 * this action, and the CommandType setter chooses which of them becomes the current Command.
 * Validation, description, name collection, XML and documentation then delegate to the
 * DataConnectorDefinition and the current Command. The three list commands count as inbound and
 * cause no side effects, while refresh, delete-rows and export count as commands with side
 * effects. Clone rebuilds all seven command objects for the copy and then reselects the current
 * one.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Commands;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Power BI command")]
[HelpTopic("powerbicommand")]
[MiniHelp("Perform a Power BI command.")]
[ActionCategory("Workflow", "App/Cloud")]
public class PowerBiCommandAction : ActionBase, IActionWithDataConnector<PowerBiDataConnector>, IActionWithDataConnector, IActionWithCommands {
    /// <summary>
    /// The stored command type. DependencyKind and CausesSideEffects switch on it, and its setter
    /// also chooses Command.
    /// </summary>
    private PowerBiCommandType _commandType;
    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
    /// <summary>
    /// Points at one of the seven command properties, as chosen by the CommandType setter.
    /// </summary>
    private PowerBiCommandBase _command;

    public PowerBiCommandAction() : base(1, 1) {
        // Every command is created up front, so switching CommandType keeps each command's own
        // settings.
        CommandListWorkspaces = new PowerBiCommandListWorkspaces(this);
        CommandListDatasets = new PowerBiCommandListDatasets(this);
        CommandRefreshDataset = new PowerBiCommandRefreshDataset(this);
        CommandDeleteRows = new PowerBiCommandDeleteRows(this);
        CommandListDataflows = new PowerBiCommandListDataflows(this);
        CommandRefreshDataflow = new PowerBiCommandRefreshDataflow(this);
        CommandExportToFile = new PowerBiCommandExportReportToFile(this);
        // Has to run after the seven commands exist, because the setter assigns one of them to
        // Command. Run earlier, it would set Command to null.
        CommandType = PowerBiCommandType.ListWorkspaces;
    }

    public DataConnectorDefinition DataConnectorDefinition {
        get { return _dataConnectorDefinition; }
        set { _dataConnectorDefinition = value; }
    }

    public void SetDataConnectorReference(string name, bool isShared) {
        DataConnectorDefinition.SetReference(name, isShared);
    }

    private TypifiedText _library = new TypifiedText(TypifiedTextType.List);
    public TypifiedText Library {
        get { return _library; }
        set { _library = value; }
    }

    public PowerBiCommandBase Command {
        get { return _command; }
        set { _command = value; }
    }

    public PowerBiCommandListWorkspaces CommandListWorkspaces { get; private set; }
    public PowerBiCommandListDatasets CommandListDatasets { get; private set; }
    public PowerBiCommandRefreshDataset CommandRefreshDataset { get; private set; }
    public PowerBiCommandDeleteRows CommandDeleteRows { get; private set; }
    public PowerBiCommandListDataflows CommandListDataflows { get; private set; }
    public PowerBiCommandRefreshDataflow CommandRefreshDataflow { get; private set; }
    public PowerBiCommandExportReportToFile CommandExportToFile { get; private set; }

    public DependencyKind DependencyKind {
        get {
            // ListWorkspaces, ListDatasets and ListDataflows map to Inbound. RefreshDataset,
            // DeleteRows, RefreshDataflow and ExportToFile map to Command. Any other value throws
            // ArgumentOutOfRangeException.
            switch (_commandType) {
                case PowerBiCommandType.ListWorkspaces:
                    return DependencyKind.Inbound;
                case PowerBiCommandType.ListDatasets:
                    return DependencyKind.Inbound;
                case PowerBiCommandType.RefreshDataset:
                    return DependencyKind.Command;
                case PowerBiCommandType.DeleteRows:
                    return DependencyKind.Command;
                case PowerBiCommandType.ListDataflows:
                    return DependencyKind.Inbound;
                case PowerBiCommandType.RefreshDataflow:
                    return DependencyKind.Command;
                case PowerBiCommandType.ExportToFile:
                    return DependencyKind.Command;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res) {
        // Connector errors are added before the current command's errors. Commands that are not
        // selected are not validated.
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, nameof(AM.UI.PropertyName_PowerBiGroup));
        Command.ValidateProperties(res, Module.Parameters);
    }

    public override string Description {
        get {
            if (ArePropertiesValid) {
                // When invalid it returns null, otherwise the command description,
                // OP_SemicolonNewLine and then the connector description.
                return Command.GetDescription() + AM.UI.OP_SemicolonNewLine + DataConnectorDefinition.Description;
            }
            return null;
        }
    }

    public override bool CausesSideEffects {
        get {
            // False when the action is skipped or the command is one of the three list commands,
            // and true otherwise.
            return !IsSkipped && 
                   !HelperUtil.IsOneOf(CommandType, PowerBiCommandType.ListWorkspaces, PowerBiCommandType.ListDatasets,
                                       PowerBiCommandType.ListDataflows);
        }
    }

    public override void CollectParameterNames() {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        Command.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames() {
        // Only the command can refer to columns. The connector contributes parameter names only.
        Command.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data) {
        DataConnectorDefinition.Read(data.Element(Globals.XmlNameDataConnectorDefinition));
        // CommandType is set before the command element is read, so the read lands on the selected
        // command object. It defaults to ListWorkspaces, and a missing command element leaves that
        // command as constructed.
        CommandType = data.GetXAttributeEnumValue<PowerBiCommandType>(Globals.AttrNameCommandType, PowerBiCommandType.ListWorkspaces);
        if (data.Element(Globals.XmlNameCommand) != null) {
            Command.Read(data.Element(Globals.XmlNameCommand));
        }
    }

    public override XElement Save(string name) {
        XElement res = base.Save(name);
        res.Add(DataConnectorDefinition.Save(Globals.XmlNameDataConnectorDefinition));
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNameCommandType, CommandType));
        // Command.Save may return null, in which case no command element is written.
        XElement cmd = Command.Save(Globals.XmlNameCommand);
        if (cmd != null) res.Add(cmd);
        return res;
    }

    public override ActionBase Clone() {
        PowerBiCommandAction res = base.Clone<PowerBiCommandAction>();
        res.DataConnectorDefinition = DataConnectorDefinition.Clone();
        // Each command is cloned with res as its owner, so the copies belong to the new action.
        res.CommandListWorkspaces = (PowerBiCommandListWorkspaces)CommandListWorkspaces.Clone(res);
        res.CommandListDatasets = (PowerBiCommandListDatasets)CommandListDatasets.Clone(res);
        res.CommandRefreshDataset = (PowerBiCommandRefreshDataset)CommandRefreshDataset.Clone(res);
        res.CommandDeleteRows = (PowerBiCommandDeleteRows)CommandDeleteRows.Clone(res);
        res.CommandListDataflows = (PowerBiCommandListDataflows)CommandListDataflows.Clone(res);
        res.CommandRefreshDataflow = (PowerBiCommandRefreshDataflow)CommandRefreshDataflow.Clone(res);
        res.CommandExportToFile = (PowerBiCommandExportReportToFile)CommandExportToFile.Clone(res);
        // Set after the command clones so that the setter points res.Command at one of res's own
        // clones.
        res.CommandType = CommandType;
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
        // The connector is documented first as a PowerBiDataConnector, then the command appends
        // its own text to the same step.
        DataConnectorDefinition.GenerateDocumentation<PowerBiDataConnector>(step.Description,
                                                                            Project,
                                                                            sharedDataConnectors,
                                                                            Module.Parameters,
                                                                            AM.UI.OP_PowerBiConnection,
                                                                            AM.UI.OP_WithTheSettings);
        Command.GenerateDocumentation(step);
    }

    public PowerBiCommandType CommandType {
        get { return _commandType; }
        set {
            _commandType = value;
            // A value outside these seven cases is stored but leaves Command as it was.
            switch (_commandType) {
                case PowerBiCommandType.ListWorkspaces:
                    Command = CommandListWorkspaces;
                    break;
                case PowerBiCommandType.ListDatasets:
                    Command = CommandListDatasets;
                    break;
                case PowerBiCommandType.RefreshDataset:
                    Command = CommandRefreshDataset;
                    break;
                case PowerBiCommandType.DeleteRows:
                    Command = CommandDeleteRows;
                    break;
                case PowerBiCommandType.ListDataflows:
                    Command = CommandListDataflows;
                    break;
                case PowerBiCommandType.RefreshDataflow:
                    Command = CommandRefreshDataflow;
                    break;
                case PowerBiCommandType.ExportToFile:
                    Command = CommandExportToFile;
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a command class to its enum value, then uses the CommandType setter so that Command
    /// changes with it.
    /// </summary>
    public void SetCommand(Type commandType) {
        CommandType = GetCommandType(commandType);
    }

    public string GetCommandDisplayName(Type commandType) {
        // The display name is the enum description of the matching command type.
        return GetCommandType(commandType).GetEnumDescription();
    }

    /// <summary>
    /// Compares exact types, so an unlisted type, including a subclass of a listed one, throws
    /// ArgumentException.
    /// </summary>
    public static PowerBiCommandType GetCommandType(Type commandType) {
        if (commandType == typeof(PowerBiCommandListWorkspaces)) {
            return PowerBiCommandType.ListWorkspaces;
        }
        if (commandType == typeof(PowerBiCommandListDatasets)) {
            return PowerBiCommandType.ListDatasets;
        }
        if (commandType == typeof(PowerBiCommandRefreshDataset)) {
            return PowerBiCommandType.RefreshDataset;
        }
        if (commandType == typeof(PowerBiCommandDeleteRows)) {
            return PowerBiCommandType.DeleteRows;
        }
        if (commandType == typeof(PowerBiCommandListDataflows)) {
            return PowerBiCommandType.ListDataflows;
        }
        if (commandType == typeof(PowerBiCommandRefreshDataflow)) {
            return PowerBiCommandType.RefreshDataflow;
        }
        if (commandType == typeof(PowerBiCommandExportReportToFile)) {
            return PowerBiCommandType.ExportToFile;
        }
        throw new ArgumentException(AM.UI.ExceptionMessage_InvalidPowerBiCommandType);
    }
}
