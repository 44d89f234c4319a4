/*
 * Configures a workflow action that runs one of three Jira commands (create issue, change issue
 * status, delete issue) through a Jira data connector. The action owns one command object per
 * kind, each created with the action as its owner, and the CommandType setter points the shared
 * Command field at the one that matches the chosen kind. Validation, description, parameter and
 * column collection, XML save and read, and documentation all pass through to the connector
 * definition and that active command. Only the active command is written to or read from XML, and
 * CommandType must be set before the command is read so the data lands in the right object.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using static Morph.CSContracts.Actions.ActionBase;

namespace Morph.CSContracts.Actions;

using static StringConstantsResources;

[DisplayName("Jira command")]
[HelpTopic("jiracommand")]
[MiniHelp("Perform a Jira command such as list issues or boards.")]
[ActionCategory("Workflow", "App/Cloud")]
public class JiraCommandAction : ActionBase, 
    IActionWithDataConnector<JiraDataConnector>,
    IActionWithCommands
{
    private DataConnectorDefinition _dataConnectorDefinition = new();
    private JiraCommandType _commandType;
    /// <summary>
    /// Active command. The CommandType setter keeps it pointing at one of the three per-kind
    /// instances below, so the state of each kind is kept when switching back and forth.
    /// </summary>
    private JiraCommandBase _command = null!;
    private JiraCommandCreateIssue _commandCreateIssue = null!;
    private JiraCommandChangeIssueStatus _commandChangeIssueStatus = null!;
    private JiraCommandDeleteIssue _commandDeleteIssue = null!;

    public JiraCommandAction() : base(1, 1)
    {
        _commandCreateIssue = new(this);
        _commandChangeIssueStatus = new(this);
        _commandDeleteIssue = new(this);

        // Setting the type here, after the three instances exist, makes Command the create-issue
        // instance, so Command is non-null before any read.
        CommandType = JiraCommandType.CreateIssue;

        IsEdited = true;
    }

    public DataConnectorDefinition DataConnectorDefinition 
    { 
        get => _dataConnectorDefinition;
        set => _dataConnectorDefinition = value;
    }
    
    public void SetDataConnectorReference(string name, bool isShared) =>
        DataConnectorDefinition.SetReference(name, isShared);

    public JiraCommandBase Command
    {
        get => _command;
        set => _command = value;
    }
    public JiraCommandCreateIssue CommandCreateIssue => _commandCreateIssue; 
    /// <summary>
    /// These private overloads replace a per-kind instance without touching Command; Clone relies
    /// on re-selecting CommandType afterwards.
    /// </summary>
    private void SetCommand(JiraCommandCreateIssue value) => _commandCreateIssue = value; 
    public JiraCommandChangeIssueStatus CommandChangeIssueStatus => _commandChangeIssueStatus; 
    private void SetCommand(JiraCommandChangeIssueStatus value) => _commandChangeIssueStatus = value; 
    public JiraCommandDeleteIssue CommandDeleteIssue => _commandDeleteIssue; 
    private void SetCommand(JiraCommandDeleteIssue value) => _commandDeleteIssue = value; 

    /// <summary>
    /// Every known command kind maps to DependencyKind.Command; any other enum value throws.
    /// </summary>
    public DependencyKind DependencyKind => CommandType switch 
    {
        JiraCommandType.CreateIssue or 
        JiraCommandType.ChangeIssueStatus or 
        JiraCommandType.DeleteIssue => DependencyKind.Command,
        _ => throw new ArgumentOutOfRangeException()
    };

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, S_Connection);
        Command.ValidateProperties(res, Module.Parameters);
    }

    public override bool CausesSideEffects => true;
    public override string? Description => 
        ArePropertiesValid ? Command.GetDescription() : null;

    public override void CollectParameterNames() 
    {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames); 
        Command.CollectParameterNames(RefParameterNames);
    }
    public override void CollectColumnNames() => Command.CollectColumnNames(RefColumnNames);

    public override void ReadOverride(XElement data)
    {
        DataConnectorDefinition.Read(data.Element(S_Connection));
        // The type is read before the command element so that Command.Read fills the instance
        // selected for the saved kind; a missing attribute falls back to CreateIssue.
        CommandType = data.GetXAttributeEnumValue(S_CommandType, JiraCommandType.CreateIssue);
        Command.Read(data.Element(S_Command));
    }
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);

        res.Add(DataConnectorDefinition.Save(S_Connection));
        res.Add(XmlUtil.CreateAttribute(S_CommandType, CommandType));
        res.Add(Command.Save(S_Command));

        return res;
    }
    public override ActionBase Clone()
    {
        JiraCommandAction res = Clone<JiraCommandAction>();

        // Clone DataConnectorDefinition
        res.DataConnectorDefinition = DataConnectorDefinition.Clone();
        // Clone commands
        res.SetCommand((JiraCommandCreateIssue)CommandCreateIssue.Clone(res));
        res.SetCommand((JiraCommandChangeIssueStatus)CommandChangeIssueStatus.Clone(res));
        res.SetCommand((JiraCommandDeleteIssue)CommandDeleteIssue.Clone(res));

        // Assigned after the three SetCommand calls so the setter selects the clone's own command
        // copies rather than whichever instances the clone held before.
        res.CommandType = CommandType;
        return res;
    }
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) =>
        Command.GenerateDocumentation(step, Project, sharedDataConnectors);

    public JiraCommandType CommandType 
    { 
        get => _commandType;
        set
        {
            _commandType = value;
            // A value outside the three cases stores the new type but leaves Command pointing at
            // the previously selected instance.
            switch (_commandType)
            {
                case JiraCommandType.CreateIssue:
                    Command = CommandCreateIssue;
                    break;
                case JiraCommandType.ChangeIssueStatus:
                    Command = CommandChangeIssueStatus;
                    break;
                case JiraCommandType.DeleteIssue:
                    Command = CommandDeleteIssue;
                    break;
            }
        }
    }
    public void SetCommand(Type commandType) => CommandType = GetCommandType(commandType);
    public string GetCommandDisplayName(Type commandType) => GetCommandType(commandType).GetEnumDescription();
    /// <summary>
    /// Maps a command class to its enum kind, e.g. typeof(JiraCommandDeleteIssue) gives
    /// DeleteIssue. Any other type throws ArgumentException, which also makes SetCommand(Type) and
    /// GetCommandDisplayName throw.
    /// </summary>
    public static JiraCommandType GetCommandType(Type commandType) =>
        commandType == typeof(JiraCommandCreateIssue) ? JiraCommandType.CreateIssue :
        commandType == typeof(JiraCommandChangeIssueStatus) ? JiraCommandType.ChangeIssueStatus :
        commandType == typeof(JiraCommandDeleteIssue) ? JiraCommandType.DeleteIssue :
        throw new ArgumentException(nameof(commandType));
}
