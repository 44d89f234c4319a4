/*
 * Applies a JSON edit to one input column through five interchangeable command objects: replace a
 * node value, rename, delete, format or add a node. The constructor builds one of each bound to
 * this action, and setting CommandType points Command at the matching instance, so switching kinds
 * keeps the others' settings in memory. Validation, the description, parameter and column
 * collection, documentation and saving all delegate to the active Command. Reading sets
 * CommandType before loading the Command element, and Clone assigns the cloned commands before
 * setting CommandType, so Command ends up on an instance bound to the same action.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Modify JSON")]
[HelpTopic("modifyjson")]
[MiniHelp("Modify a JSON object.")]
[ActionCategory("Transform", new[] { "Web" })]
[UnavailableInFreeVersion]
[LogicOwner(CodeOwners.Andrew_Wellazo)]
public class ModifyJsonAction : ActionBase, IActionWithCommands
{
    private string m_columnName = string.Empty;
    private ModifyJsonCommandType m_commandType;
    // Set by CommandType to one of the five instances below, though the public setter can assign
    // any command.
    private ModifyJsonCommandBase? m_command;
    private ModifyJsonCommandReplaceNodeValue? m_commandReplaceNodeValue;
    private ModifyJsonCommandRenameNode? m_commandRenameNode;
    private ModifyJsonCommandDeleteNode? m_commandDeleteNode;
    private ModifyJsonCommandFormat? m_commandFormat;
    private ModifyJsonCommandAddNode? m_commandAddNode;

    // The commands must exist before CommandType is set, because the setter only copies a
    // reference to an existing instance; ReplaceNodeValue is the starting kind.
    public ModifyJsonAction() : base(1, 1)
    {
        CommandReplaceNodeValue = new ModifyJsonCommandReplaceNodeValue(this);
        CommandRenameNode = new ModifyJsonCommandRenameNode(this);
        CommandDeleteNode = new ModifyJsonCommandDeleteNode(this);
        CommandFormat = new ModifyJsonCommandFormat(this);
        CommandAddNode = new ModifyJsonCommandAddNode(this);

        CommandType = ModifyJsonCommandType.ReplaceNodeValue;
    }

    public string ColumnName
    {
        get {return m_columnName;}
        set {m_columnName = value;}
    }

    public ModifyJsonCommandBase? Command
    {
        get {return m_command;}
        set {m_command = value;}
    }

    public ModifyJsonCommandReplaceNodeValue? CommandReplaceNodeValue
    {
        get {return m_commandReplaceNodeValue;}
        private set {m_commandReplaceNodeValue = value;}
    }

    public ModifyJsonCommandRenameNode? CommandRenameNode
    {
        get {return m_commandRenameNode;}
        private set {m_commandRenameNode = value;}
    }

    public ModifyJsonCommandDeleteNode? CommandDeleteNode
    {
        get {return m_commandDeleteNode;}
        private set {m_commandDeleteNode = value;}
    }

    public ModifyJsonCommandFormat? CommandFormat
    {
        get {return m_commandFormat;}
        private set {m_commandFormat = value;}
    }

    public ModifyJsonCommandAddNode? CommandAddNode
    {
        get {return m_commandAddNode;}
        private set {m_commandAddNode = value;}
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);

        // Only the active command is validated, so inactive commands may hold invalid settings
        // without producing errors.
        Command!.ValidateProperties(res, Module.Parameters);
    }

    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // The active command builds the whole description from the column name.
                return Command!.GetDescription(ColumnName);
            }
            return null;
        }
    }

    public override void CollectParameterNames()
    {
        Command!.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
        // add the column name
        RefColumnNames.Add(ColumnName);

        // add columns used by the command
        Command!.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data)
    {
        // read the target source column name
        ColumnName = XmlUtil.GetXAttributeValue(data, "column-name", true)!;

        // read the command type and create the appropriate command
        CommandType = XmlUtil.GetXAttributeEnumValue<ModifyJsonCommandType>(data, "type", ModifyJsonCommandType.ReplaceNodeValue);

        // Without a Command element the newly selected command keeps the settings it already had,
        // which for a new action are its constructed defaults.
        if (data.Element("Command") != null)
        {
            Command!.Read(data.Element("Command")!);
        }
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);

        // save the target column name
        XmlUtil.AddStringAttributeIfNotEmpty(res, "column-name", ColumnName, false);

        // save the command type
        res.Add(XmlUtil.CreateAttribute("type", CommandType));

        // save the command
        XElement commandData = Command!.Save("Command");
        // Only the active command is written, so settings held by inactive commands are not
        // persisted.
        if (commandData != null)
        {
            res.Add(commandData);
        }

        return res;
    }

    public override ActionBase Clone()
    {
        ModifyJsonAction res = base.Clone<ModifyJsonAction>();
        // NOTE: all cloned properties must be explicitly written here
        res.ColumnName = ColumnName;
        // Each command is cloned with the new action as its owner, so it is bound to the copy
        // rather than to this action.
        res.CommandReplaceNodeValue = (ModifyJsonCommandReplaceNodeValue)CommandReplaceNodeValue!.Clone(res);
        res.CommandRenameNode = (ModifyJsonCommandRenameNode)CommandRenameNode!.Clone(res);
        res.CommandDeleteNode = (ModifyJsonCommandDeleteNode)CommandDeleteNode!.Clone(res);
        res.CommandFormat = (ModifyJsonCommandFormat)CommandFormat!.Clone(res);
        res.CommandAddNode = (ModifyJsonCommandAddNode)CommandAddNode!.Clone(res);
        // Setting the type last makes res.Command point to one of the just-assigned clones;
        // setting it first would leave Command on whatever instances res held before.
        res.CommandType = CommandType;
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        Command!.GenerateDocumentation(step, ColumnName);
    }

    #region IActionWithCommands

    public ModifyJsonCommandType CommandType
    {
        get {return m_commandType;}
        set
        {
            m_commandType = value;
            // A value matching none of the five branches updates m_commandType but leaves Command
            // on the previous instance.
            if (m_commandType == ModifyJsonCommandType.ReplaceNodeValue)
            {
                Command = CommandReplaceNodeValue;
            }
            else if (m_commandType == ModifyJsonCommandType.RenameNode)
            {
                Command = CommandRenameNode;
            }
            else if (m_commandType == ModifyJsonCommandType.DeleteNode)
            {
                Command = CommandDeleteNode;
            }
            else if (m_commandType == ModifyJsonCommandType.Format)
            {
                Command = CommandFormat;
            }
            else if (m_commandType == ModifyJsonCommandType.AddNode)
            {
                Command = CommandAddNode;
            }
        }
    }

    // This and GetCommandDisplayName both go through GetCommandType, so they throw
    // ArgumentException for any CLR type other than the five command classes.
    public void SetCommand(Type commandType)
    {
        CommandType = GetCommandType(commandType);
    }

    public string GetCommandDisplayName(Type commandType)
    {
        return EnumUtil.GetEnumDescription(GetCommandType(commandType));
    }

    /// <summary>
    /// Determines the type of the command from the specified command CLR type.
    /// </summary>
    public static ModifyJsonCommandType GetCommandType(Type commandType)
    {
        // Matching uses exact type equality, so a subclass of a command class falls through to the
        // exception.
        if (commandType == typeof(ModifyJsonCommandReplaceNodeValue))
        {
            return ModifyJsonCommandType.ReplaceNodeValue;
        }
        if (commandType == typeof(ModifyJsonCommandRenameNode))
        {
            return ModifyJsonCommandType.RenameNode;
        }
        if (commandType == typeof(ModifyJsonCommandDeleteNode))
        {
            return ModifyJsonCommandType.DeleteNode;
        }
        if (commandType == typeof(ModifyJsonCommandFormat))
        {
            return ModifyJsonCommandType.Format;
        }
        if (commandType == typeof(ModifyJsonCommandAddNode))
        {
            return ModifyJsonCommandType.AddNode;
        }

        throw new ArgumentException("The specified command type is invalid.");
    }

    #endregion
}
