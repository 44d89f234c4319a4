/*
 * Defines a workflow action that updates or deletes records of a Salesforce object through a data
 * connector. The action keeps one update command and one delete command, and CommandType decides
 * which of the two the Command property points to. Validation, column and parameter collection,
 * description, XML persistence and documentation all go through Command. Reading sets CommandType
 * before reading the command element, so the saved settings land in the command that was chosen.
 * Clone gives the copy its own pair of commands, each bound to the copy.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Update/delete records in Salesforce")]
    [HelpTopic("salesforcecommand")]
    [MiniHelp("Update/delete records in a Salesforce object.")]
    [ActionCategory("Workflow", new string[] { "App/Cloud" })]
    [UnavailableInFreeVersion]
    public class SalesforceCommandAction : ActionBase, IActionWithDataConnector<SalesforceDataConnector>, IActionWithCommands
    {
        private SalesforceCommandType commandType;
        // CommandType sets this to commandUpdate or commandDelete. The public Command setter can
        // also assign any other instance directly.
        private SalesforceCommandBase command;
        private SalesforceCommandUpdate commandUpdate;
        private SalesforceCommandDelete commandDelete;
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private TypifiedText objectName = new TypifiedText(TypifiedTextType.Text);

        public SalesforceCommandAction()
            : base(1, 1)
        {
            // Both commands are created, with this action as owner, before CommandType is
            // assigned, because the CommandType setter copies one of them into Command. Reversing
            // the order would leave Command null.
            CommandUpdate = new SalesforceCommandUpdate(this);
            CommandDelete = new SalesforceCommandDelete(this);
            CommandType = SalesforceCommandType.Update;
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return dataConnectorDefinition; }
            set { dataConnectorDefinition = value; }
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        public TypifiedText ObjectName { get { return objectName; } set { objectName = value; } }

        public SalesforceCommandBase Command
        {
            get { return command; }
            set
            {
                command = value;
            }
        }

        public SalesforceCommandUpdate CommandUpdate
        {
            get { return commandUpdate; }
            private set { commandUpdate = value; }
        }

        public SalesforceCommandDelete CommandDelete
        {
            get { return commandDelete; }
            private set { commandDelete = value; }
        }

        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Command; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            this.DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "dataConnectorReferenceName");

            // The object name is validated with the module parameters and FirstInput. The
            // connector reference and the active command are validated separately.
            ObjectName.ValidateProperties(res, "SalesforceObject", true, Module.Parameters, FirstInput);

            Command.ValidateProperties(res, this.Module.Parameters);
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid. Otherwise it joins the command's
                // description and the connector's description with " on ".
                if (ArePropertiesValid)
                {
                    return Command.GetDescription() + " on " + DataConnectorDefinition.Description;
                }
                else
                {
                    return null;
                }
            }
        }

        public override bool CausesSideEffects
        {
            get
            {
                return true;
            }
        }

        public override void CollectColumnNames()
        {
            ObjectName.CollectColumnNames(RefColumnNames);
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            ObjectName.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnectorReference"));
            ObjectName.Read(data.Element("objectName"));
            // The command type is read before Command.Read so the chosen command receives the
            // element; a missing attribute falls back to Update. Only the active command is read,
            // and the inactive one keeps its constructor state.
            CommandType = data.GetXAttributeEnumValue<SalesforceCommandType>("salesforceCommandType", SalesforceCommandType.Update);
            Command.Read(data.Element("SalesforceCommand"));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            // Only the active command is saved, so settings held by the inactive command are not
            // written and are gone after a reload.
            res.Add(
                DataConnectorDefinition.Save("DataConnectorReference"),
                ObjectName.Save("objectName"),
                XmlUtil.CreateAttribute("salesforceCommandType", CommandType),
                Command.Save("SalesforceCommand"));

            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<SalesforceCommandAction>();

            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.ObjectName = this.ObjectName.Clone();
            // The copy's commands are cloned with res as their owner. CommandType is then set
            // last, so the copy's Command points at its own command and not the original's.
            res.CommandUpdate = (SalesforceCommandUpdate)(this.CommandUpdate.Clone(res));
            res.CommandDelete = (SalesforceCommandDelete)(this.CommandDelete.Clone(res));
            res.CommandType = this.CommandType;

            return res;
        }

        public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<SalesforceDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, "using data connector ", " ");

            step.Description.AddText("On Salesforce object " + ObjectName.ToString("#008CC2", "", false, String.Empty) + ": ");

            Command.GenerateDocumentation(step);
        }

        public SalesforceCommandType CommandType
        {
            get { return commandType; }
            set
            {
                commandType = value;

                // A value other than Update or Delete is stored in commandType but leaves Command
                // unchanged.
                if (commandType == SalesforceCommandType.Update)
                {
                    Command = CommandUpdate;
                }
                else if (commandType == SalesforceCommandType.Delete)
                {
                    Command = CommandDelete;
                }
            }
        }

        public void SetCommand(Type commandType)
        {
            CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            return GetCommandType(commandType).GetEnumDescription();
        }

        // Maps a command class to its enum value. Any type other than the two command classes
        // throws ArgumentException, and so do SetCommand and GetCommandDisplayName, which call
        // this.
        public static SalesforceCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(SalesforceCommandUpdate))
            {
                return SalesforceCommandType.Update;
            }
            else if (commandType == typeof(SalesforceCommandDelete))
            {
                return SalesforceCommandType.Delete;
            }
            else
            {
                throw new ArgumentException("Unexpected Salesforce command type.");
            }
        }
    }
}
