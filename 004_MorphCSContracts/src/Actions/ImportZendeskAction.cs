/*
 * Describes a step that imports ticket or user data from Zendesk through a data connector. It owns
 * one command object per mode, each created with this step as its owner, and ImportMode chooses
 * which of them Command points to. Validation, description, name collection, saving, reading and
 * documentation all go through Command. Because the ImportMode setter assigns Command from these
 * objects, both must exist before the mode is set, and the constructor and Clone create them
 * first. SetCommand and GetCommandDisplayName map a command type to its mode.
 */
namespace Morph.CSContracts.Actions
{
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    [ActionCategory("Import", "App/Cloud"), DisplayName("Import from Zendesk"), HelpTopic("importzendesk"), MiniHelp("Import ticket and user data from Zendesk."), UiOwner(CodeOwners.DorneFen), LogicOwner(CodeOwners.DorneFen)]
    public class ImportZendeskAction : ActionBase, IActionWithDataConnector<ZendeskDataConnector>, IActionWithDataConnector, IActionWithCommands
    {
        private ZendeskImportMode importMode;
        /// <summary>
        /// Initialized here so the connector settings are never null on a new instance.
        /// </summary>
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private ZendeskImportCommandBase command;
        private ZendeskCommandListTickets commandListTickets;
        private ZendeskCommandListUsers commandListUsers;

        public ImportZendeskAction() : base(1, 1)
        {
            // Both commands are created before ImportMode is set, so the setter has an object to
            // point Command at; starting in ListTickets mode leaves Command non-null.
            this.SetCommandListTickets(new ZendeskCommandListTickets(this));
            this.SetCommandListUsers(new ZendeskCommandListUsers(this));
            this.ImportMode = ZendeskImportMode.ListTickets;
            this.IsEdited = true;
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return this.dataConnectorDefinition;
            }
            set
            {
                this.dataConnectorDefinition = value;
            }
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            // Records the connector name and whether it is shared.
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // Both supported modes are Inbound; any other mode value throws
                // ArgumentOutOfRangeException.
                ZendeskImportMode mode = this.ImportMode;
                if ((mode == ZendeskImportMode.ListTickets) || (mode == ZendeskImportMode.ListUsers))
                {
                    return DependencyKind.Inbound;
                }
                throw new ArgumentOutOfRangeException();
            }
        }

        public ZendeskImportCommandBase Command
        {
            get
            {
                return this.command;
            }
            set
            {
                this.command = value;
            }
        }

        public ZendeskCommandListTickets CommandListTickets =>
            this.commandListTickets;

        /// <summary>
        /// Private, so only this class replaces the command instances, as Clone does for the copy.
        /// </summary>
        private void SetCommandListTickets(ZendeskCommandListTickets value)
        {
            this.commandListTickets = value;
        }

        public ZendeskCommandListUsers CommandListUsers =>
            this.commandListUsers;

        private void SetCommandListUsers(ZendeskCommandListUsers value)
        {
            this.commandListUsers = value;
        }

        protected override void ValidatePropertiesOverride(Morph.CSContracts.Errors.ErrorCollection res)
        {
            // The connector is checked under the label "Connection to Zendesk", then the active
            // command adds its own errors.
            this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Connection to Zendesk");
            this.Command.ValidateProperties(res, this.Module.Parameters);
        }

        public override bool CausesSideEffects =>
            false;

        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                {
                    return null;
                }
                return this.Command.GetDescription();
            }
        }

        public ZendeskImportMode ImportMode
        {
            get
            {
                return this.importMode;
            }
            set
            {
                this.importMode = value;
                // Keeps Command in step with the mode; a value outside the two cases changes the
                // mode but leaves Command as it was.
                switch (this.importMode)
                {
                    case ZendeskImportMode.ListTickets:
                        this.Command = this.CommandListTickets;
                        break;
                    case ZendeskImportMode.ListUsers:
                        this.Command = this.CommandListUsers;
                        break;
                }
            }
        }

        public override void CollectParameterNames()
        {
            this.DataConnectorDefinition.CollectParameterNames(base.RefParameterNames);
            this.Command.CollectParameterNames(base.RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            this.Command.CollectColumnNames(base.RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element("DataConnector"));
            // ImportMode must be read before Command.Read, because setting it switches Command;
            // reading the command first would load its data into the command of the earlier mode.
            // A missing attribute gives ListTickets.
            this.ImportMode = data.GetXAttributeEnumValue<ZendeskImportMode>("ImportMode", ZendeskImportMode.ListTickets);
            this.Command.Read(data.Element("Command"));
        }

        public override XElement Save(string name)
        {
            XElement element1 = base.Save(name);
            // Only the active command is written; the other command's settings are not saved.
            element1.Add(new object[] { this.DataConnectorDefinition.Save("DataConnector"), XmlUtil.CreateAttribute("ImportMode", this.ImportMode), this.Command.Save("Command") });
            return element1;
        }

        public override ActionBase Clone()
        {
            ImportZendeskAction action = base.Clone<ImportZendeskAction>();
            action.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            // Both commands are cloned with the new action as owner before ImportMode is set, so
            // the copy's Command points at its own clone and not at this step's instance.
            action.SetCommandListTickets((ZendeskCommandListTickets)this.CommandListTickets.Clone(action));
            action.SetCommandListUsers((ZendeskCommandListUsers)this.CommandListUsers.Clone(action));
            action.ImportMode = this.ImportMode;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            this.Command.GenerateDocumentation(step, this.Project, sharedDataConnectors);
        }

        public void SetCommand(Type commandType)
        {
            // An unsupported type throws inside GetCommandType before ImportMode changes.
            ZendeskImportMode commandType1 = GetCommandType(commandType);
            this.ImportMode = commandType1;
        }

        public string GetCommandDisplayName(Type commandType) =>
            EnumUtil.GetEnumDescription(GetCommandType(commandType));

        /// <summary>
        /// Compares exact types, so a subclass of either command is not matched and throws
        /// ArgumentException.
        /// </summary>
        public static ZendeskImportMode GetCommandType(Type commandType)
        {
            if (commandType == typeof(ZendeskCommandListTickets))
            {
                return ZendeskImportMode.ListTickets;
            }
            if (!(commandType == typeof(ZendeskCommandListUsers)))
            {
                throw new ArgumentException("Unsupported command type");
            }
            return ZendeskImportMode.ListUsers;
        }
    }
}
