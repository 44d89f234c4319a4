/*
 * Wraps four board and issue operations (list boards, list issues, update issue, archive issue) in
 * one workflow action that has exactly one of them active at a time. The constructor builds one
 * command object of each kind, all owned by this action, and the CommandType setter points Command
 * at the matching one. Validation, description, name collection, documentation and XML read/save
 * are all passed on to that active Command. Because Command is picked by the CommandType setter,
 * CommandType must be set after the four command objects exist and before Command is used.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Actions
{
    [DisplayName("Board/issue command")]
    [HelpTopic("boardissuecommand")]
    [MiniHelp("Perform an operation with a board or an issue.")]
    [ActionCategory("Workflow", "Internal")]
    [SystemAttribute(KnownSystem.TordaNixServer)]
    public class IssueCommandAction : ActionBase, IActionWithCommands
    {
        /// <summary>
        /// Backing value for CommandType; it is assigned only through the CommandType property,
        /// whose setter also keeps _command in step.
        /// </summary>
        private IssueCommandType _commandType;
        
        /// <summary>
        /// The currently active command, always one of the four objects below when CommandType was
        /// set through its property.
        /// </summary>
        private IssueCommandBase _command;

        /// <summary>
        /// One instance of each command kind is kept for the action's lifetime, so switching
        /// CommandType back and forth keeps each command's own settings.
        /// </summary>
        private IssueCommandListBoards _commandListBoards;
        private IssueCommandListIssues _commandListIssues;
        private IssueCommandUpdateIssue _commandUpdateIssue;
        private IssueCommandArchiveIssue _commandArchiveIssue;
        
        /// <summary>
        /// Passes 1 and 1 to the base constructor, then creates the four commands before setting
        /// CommandType to ListBoards, because that setter copies one of these fields into Command
        /// and would otherwise leave it null.
        /// </summary>
        public IssueCommandAction() : base(1, 1)
        {
            // create issue command objects
            CommandListBoards = new IssueCommandListBoards(this);
            CommandListIssues = new IssueCommandListIssues(this);
            CommandUpdateIssue = new IssueCommandUpdateIssue(this);
            CommandArchiveIssue = new IssueCommandArchiveIssue(this);

            // set issue action defaults
            CommandType = IssueCommandType.ListBoards;
            IsEdited = true;
        }

        #region Properties

        /// <summary>
        /// Public setter writes the field directly, so assigning Command here does not change
        /// CommandType; switching through CommandType or SetCommand keeps the two matched.
        /// </summary>
        public IssueCommandBase Command
        {
            get => _command;
            set => _command = value;
        }

        public IssueCommandListBoards CommandListBoards
        {
            get => _commandListBoards;
            private set => _commandListBoards = value;
        }

        public IssueCommandListIssues CommandListIssues
        {
            get => _commandListIssues;
            private set => _commandListIssues = value;
        }

        public IssueCommandUpdateIssue CommandUpdateIssue
        {
            get => _commandUpdateIssue;
            private set => _commandUpdateIssue = value;
        }

        public IssueCommandArchiveIssue CommandArchiveIssue
        {
            get => _commandArchiveIssue;
            private set => _commandArchiveIssue = value;
        }

        /// <summary>
        /// Every known command type gives DependencyKind.Command, so the result does not vary
        /// between the four operations.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                // depends on the command
                switch (CommandType)
                {
                    case IssueCommandType.ListBoards:
                    case IssueCommandType.ListIssues:
                    case IssueCommandType.UpdateIssue:
                    case IssueCommandType.ArchiveIssue:
                        return DependencyKind.Command;
                    default:
                        // Reached only for a CommandType value outside the four enum members
                        // handled above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #region ActionBase realization
        
        /// <summary>
        /// Only the active command is validated, against the module's parameters; the inactive
        /// commands' settings are not checked.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            Command.ValidateProperties(res, Module.Parameters);
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid, so callers must handle a missing
                // description.
                return ArePropertiesValid ? Command.GetDescription() : null;
            }
        }

        public override void CollectParameterNames()
        {
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // CommandType is read first so that the setter selects the right command object before
            // its "command" child element is read into it; "ListBoards" is passed as the default.
            CommandType = data.GetXAttributeEnumValue<IssueCommandType>("command", IssueCommandType.ListBoards);
            // Read the command
            Command.Read(data.Element("command"));
        }

        public override XElement Save(string name)
        {
            var xData = base.Save(name);
            // The type goes into a "command" attribute and the command's settings into a "command"
            // child element; ReadOverride reads the two under the same name.
            xData.Add(XmlUtil.CreateAttribute("command", CommandType ));
            // Write the command
            xData.Add(Command.Save("command"));
            return xData;
        }

        #endregion

        #region ActionBase overrides

        /// <summary>
        /// Only the two list operations count as free of side effects; UpdateIssue, ArchiveIssue
        /// and any other value report true.
        /// </summary>
        public override bool CausesSideEffects => CommandType != IssueCommandType.ListIssues && CommandType != IssueCommandType.ListBoards;

        /// <summary>
        /// Each command is cloned with the new action passed in, so the clone's commands are tied
        /// to the clone rather than to this action.
        /// </summary>
        public override ActionBase Clone()
        {
            var clone = Clone<IssueCommandAction>();
            clone.CommandListBoards = (IssueCommandListBoards)CommandListBoards.Clone(clone);
            clone.CommandListIssues = (IssueCommandListIssues)CommandListIssues.Clone(clone);
            clone.CommandUpdateIssue = (IssueCommandUpdateIssue)CommandUpdateIssue.Clone(clone);
            clone.CommandArchiveIssue = (IssueCommandArchiveIssue)CommandArchiveIssue.Clone(clone);
            // Set last so the setter points the clone's Command at the clone's own command object
            // rather than leaving it on one copied by the base Clone.
            clone.CommandType = CommandType;
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Command description
            Command.GenerateDocumentation(step, Project);
        }

        #endregion
        
        #region Helper methods for setting the command
        
        /// <summary>
        /// Gets/sets the sub-action type currently selected. Based on the property value
        /// the Command property will be set to the appropriate action command.
        /// </summary>
        public IssueCommandType CommandType
        {
            get => _commandType;
            // An enum value not listed below still updates _commandType but leaves Command on its
            // previous object.
            set
            {
                _commandType = value;
                switch (_commandType)
                {
                    case IssueCommandType.ListBoards:
                        Command = CommandListBoards;
                        break;
                    case IssueCommandType.ListIssues:
                        Command = CommandListIssues;
                        break;
                    case IssueCommandType.UpdateIssue:
                        Command = CommandUpdateIssue;
                        break;
                    case IssueCommandType.ArchiveIssue:
                        Command = CommandArchiveIssue;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the Command to a value associated with the passed in command type. 
        /// </summary>
        public void SetCommand(Type commandType)
        {
            CommandType = GetCommandType(commandType);
        }
        
        public string GetCommandDisplayName(Type commandType)
        {
            return GetCommandType(commandType).GetEnumDescription();
        }
        
        /// <summary>
        /// Compares exact types, so a subclass of one of these commands, or any other type, throws
        /// ArgumentException.
        /// </summary>
        public static IssueCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(IssueCommandListBoards)) return IssueCommandType.ListBoards;
            if (commandType == typeof(IssueCommandListIssues)) return IssueCommandType.ListIssues;
            if (commandType == typeof(IssueCommandUpdateIssue)) return IssueCommandType.UpdateIssue;
            if (commandType == typeof(IssueCommandArchiveIssue)) return IssueCommandType.ArchiveIssue;
            throw new ArgumentException("Invalid command type");
        }
        
        #endregion
    }
}
