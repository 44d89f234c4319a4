/*
 * Configures a workflow step that runs a Zendesk command through a data connector. It owns three
 * command objects, one per supported command kind, created once in the constructor; the
 * CommandType setter points Command at one of them, and validation, description, parameter and
 * column collection, saving and documentation all go through that selected Command. Reading must
 * set the type before the command element is parsed, and cloning must set the type after the
 * command objects are copied, so Command always refers to an object owned by the same action.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Zendesk command"), HelpTopic("zendeskcommand"), MiniHelp("Perform a Zendesk command such as create or delete tickets.")]
    [ActionCategory("Workflow", "App/Cloud")]

    [UiOwner(CodeOwners.Prileren_Zaltezo)]
    [LogicOwner(CodeOwners.Prileren_Zaltezo)]
    public class ZendeskCommandAction
        : ActionBase
        , IActionWithDataConnector<ZendeskDataConnector>
        , IActionWithCommands
    {
        /// <summary>
        /// _commandType and _command are kept in step by the CommandType setter; the three command
        /// objects persist, so switching the type keeps the settings of the commands not currently
        /// selected in memory.
        /// </summary>
        ZendeskCommandType _commandType;
        ZendeskCommandBase _command;

        ZendeskCommandCreateTicket _commandCreateTicket;
        ZendeskCommandUpdateTicket _commandUpdateTicket;
        ZendeskCommandDeleteTicket _commandDeleteTicket;

        /// <summary>
        /// The connector definition starts as an empty instance so it can be validated or read into
        /// before a connector is chosen.
        /// </summary>
        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

        public ZendeskCommandAction()
            : base(1, 1)
        {
            // The command objects must exist before CommandType is assigned, because the setter
            // copies one of them into Command; in the other order Command would stay null.
            CommandCreateTicket = new ZendeskCommandCreateTicket(this);
            CommandUpdateTicket = new ZendeskCommandUpdateTicket(this);
            CommandDeleteTicket = new ZendeskCommandDeleteTicket(this);

            CommandType = ZendeskCommandType.CreateTicket;
            IsEdited = true;
        }

        #region IActionWithDataConnector Members

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        #endregion

        #region IActionWithCommands Members

        /// <summary>
        /// Command normally follows CommandType through its setter rather than being assigned
        /// directly.
        /// </summary>
        public ZendeskCommandBase Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public ZendeskCommandCreateTicket CommandCreateTicket
        {
            get { return _commandCreateTicket; }
            private set { _commandCreateTicket = value; }
        }

        public ZendeskCommandUpdateTicket CommandUpdateTicket
        {
            get { return _commandUpdateTicket; }
            private set { _commandUpdateTicket = value; }
        }

        public ZendeskCommandDeleteTicket CommandDeleteTicket
        {
            get { return _commandDeleteTicket; }
            private set { _commandDeleteTicket = value; }
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // All three known command types map to DependencyKind.Command; any other enum
                // value throws ArgumentOutOfRangeException.
                switch (CommandType)
                {
                    case ZendeskCommandType.CreateTicket:
                    case ZendeskCommandType.UpdateTicket:
                    case ZendeskCommandType.DeleteTicket:
                        return DependencyKind.Command;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        /// <summary>
        /// Validates the connector under the label "Connector" and then only the currently selected
        /// command; the unselected command objects are not checked.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Connector");
            Command.ValidateProperties(res, Module.Parameters);
        }

        public override bool CausesSideEffects
        {
            get { return true; }
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid; otherwise the selected command
                // supplies the description.
                if (ArePropertiesValid)
                    return Command.GetDescription();
                else
                    return null;
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("Connector"));
            // The type is read before the command element so the setter has already chosen which
            // command object parses it; a missing Type attribute selects the create command.
            CommandType = XmlUtil.GetXAttributeEnumValue<ZendeskCommandType>(data, "Type", ZendeskCommandType.CreateTicket);
            Command.Read(data.Element("Command"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(DataConnectorDefinition.Save("Connector"));
            res.Add(XmlUtil.CreateAttribute("Type", CommandType));
            // Only the selected command is written, under "Command"; settings held by the other
            // command objects are not saved.
            res.Add(Command.Save("Command"));
            return res;
        }

        public override ActionBase Clone()
        {
            var action = base.Clone<ZendeskCommandAction>();
            action.DataConnectorDefinition = DataConnectorDefinition.Clone();
            // Each command is cloned with the new action as its owner; CommandType is assigned
            // last so the setter points the copy's Command at its own cloned object instead of one
            // belonging to this action.
            action.CommandCreateTicket = (ZendeskCommandCreateTicket)CommandCreateTicket.Clone(action);
            action.CommandUpdateTicket = (ZendeskCommandUpdateTicket)CommandUpdateTicket.Clone(action);
            action.CommandDeleteTicket = (ZendeskCommandDeleteTicket)CommandDeleteTicket.Clone(action);
            action.CommandType = CommandType;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            Command.GenerateDocumentation(step, Project);
        }

        public ZendeskCommandType CommandType
        {
            get { return _commandType; }
            set
            {
                _commandType = value;
                // A value matching no case still updates _commandType but leaves Command pointing
                // at the previous object.
                switch (_commandType)
                {
                    case ZendeskCommandType.CreateTicket:
                        Command = CommandCreateTicket;
                        break;

                    case ZendeskCommandType.UpdateTicket:
                        Command = CommandUpdateTicket;
                        break;

                    case ZendeskCommandType.DeleteTicket:
                        Command = CommandDeleteTicket;
                        break;
                }
            }
        }

        /// <summary>
        /// SetCommand and GetCommandDisplayName both translate a command class into the enum
        /// through GetCommandType, so they accept only the same three classes.
        /// </summary>
        public void SetCommand(Type commandType)
        {
            CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Matches exact types only; a subclass or any other type throws ArgumentException instead
        /// of returning a default.
        /// </summary>
        public static ZendeskCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(ZendeskCommandCreateTicket)) return ZendeskCommandType.CreateTicket;
            if (commandType == typeof(ZendeskCommandUpdateTicket)) return ZendeskCommandType.UpdateTicket;
            if (commandType == typeof(ZendeskCommandDeleteTicket)) return ZendeskCommandType.DeleteTicket;

            throw new ArgumentException("Unexpected class.");
        }
    }
}
