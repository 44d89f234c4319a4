/*
 * Configures a Jira import step that runs one of four list commands: projects, issues, issue
 * statuses or issue types. Each command object is created once per action and kept. ImportMode
 * decides which of them Command points at, and SetCommand and GetCommandType translate between
 * command types and modes. Only the connector and the mode are saved to XML, and documentation is
 * delegated to the active command.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import from Jira")]
    [HelpTopic("importjira")]
    [MiniHelp("Import information from a Jira.")]
    [ActionCategory("Import", "App/Cloud")]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class ImportJiraAction : ActionBase, IActionWithDataConnector<JiraDataConnector>, IActionWithCommands
    {
        /// <summary>
        /// The commands must exist before ImportMode is set, because the setter assigns Command
        /// from them. The starting mode is ListIssues.
        /// </summary>
        public ImportJiraAction()
            : base(1, 1)
        {
            CommandListIssueStatuses = new JiraCommandListIssueStatuses(this);
            CommandListIssueTypes = new JiraCommandListIssueTypes(this);
            CommandListIssues = new JiraCommandListIssues(this);
            CommandListProjects = new JiraCommandListProjects(this);
            ImportMode = JiraImportMode.ListIssues;
            IsEdited = true;
        }

        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        public DataConnectorDefinition DataConnectorDefinition
        {
            get => dataConnectorDefinition;
            set => dataConnectorDefinition = value;
        }

        public void SetDataConnectorReference(string name, bool isShared) =>
            DataConnectorDefinition.SetReference(name, isShared);

        public DependencyKind DependencyKind => DependencyKind.Inbound;

        private JiraImportMode importMode;

        private JiraImportCommandBase command;

        public JiraImportCommandBase Command
        {
            get => command;
            set => command = value;
        }

        /// <summary>
        /// Goes through the ImportMode setter, so Command follows the new mode.
        /// </summary>
        public void SetCommand(Type commandType) => ImportMode = GetCommandType(commandType);

        /// <summary>
        /// The display name of a command type is the description of its mode enum value.
        /// </summary>
        public string GetCommandDisplayName(Type commandType) => GetCommandType(commandType).GetEnumDescription();

        public JiraImportMode ImportMode
        {
            get => importMode;
            // Keeps Command in step with the mode. A value outside the four cases changes
            // importMode but leaves Command pointing at the previous command.
            set
            {
                importMode = value;
                switch (importMode)
                {
                    case JiraImportMode.ListProjects:
                        Command = CommandListProjects;
                        break;
                    case JiraImportMode.ListIssues:
                        Command = CommandListIssues;
                        break;
                    case JiraImportMode.ListIssueStatuses:
                        Command = CommandListIssueStatuses;
                        break;
                    case JiraImportMode.ListIssueTypes:
                        Command = CommandListIssueTypes;
                        break;
                }
            }
        }

        public JiraCommandListIssueStatuses CommandListIssueStatuses { get; private set; }

        public JiraCommandListIssueTypes CommandListIssueTypes { get; private set; }

        public JiraCommandListIssues CommandListIssues { get; private set; }

        public JiraCommandListProjects CommandListProjects { get; private set; }

        /// <summary>
        /// Compares exact types with ==, so a subclass of a command type is not matched and throws
        /// ArgumentException like any other type.
        /// </summary>
        public static JiraImportMode GetCommandType(Type commandType)
        {
            if (commandType == typeof(JiraCommandListIssueStatuses)) { return JiraImportMode.ListIssueStatuses; }
            if (commandType == typeof(JiraCommandListIssueTypes)) { return JiraImportMode.ListIssueTypes; }
            if (commandType == typeof(JiraCommandListIssues)) { return JiraImportMode.ListIssues; }
            if (commandType == typeof(JiraCommandListProjects)) { return JiraImportMode.ListProjects; }
            throw new ArgumentException("Not supported action type has been passed");
        }

        /// <summary>
        /// Combines the mode's enum description, " from " and the connector description, and
        /// returns null while properties are invalid.
        /// </summary>
        public override string Description => !this.ArePropertiesValid ? null : ImportMode.GetEnumDescription() + " from " + this.DataConnectorDefinition.Description;

        public override void CollectParameterNames() => DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnector"));
            // A missing attribute gives ListIssues. Assigning through the setter also selects the
            // matching Command.
            ImportMode = data.GetXAttributeEnumValue("ImportMode", JiraImportMode.ListIssues);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(DataConnectorDefinition.Save("DataConnector"));
            result.Add(ImportMode.CreateAttribute("ImportMode"));
            return result;
        }

        /// <summary>
        /// The commands are cloned with the clone as owner before ImportMode is assigned, so the
        /// setter points the clone's Command at its own copy.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportJiraAction clone = this.Clone<ImportJiraAction>();

            clone.DataConnectorDefinition = DataConnectorDefinition.Clone();
            clone.CommandListIssueStatuses = (JiraCommandListIssueStatuses)CommandListIssueStatuses.Clone(clone);
            clone.CommandListIssueTypes = (JiraCommandListIssueTypes)CommandListIssueTypes.Clone(clone);
            clone.CommandListIssues = (JiraCommandListIssues)CommandListIssues.Clone(clone);
            clone.CommandListProjects = (JiraCommandListProjects)CommandListProjects.Clone(clone);
            clone.ImportMode = ImportMode;

            return clone;
        }

        /// <summary>
        /// Documentation comes entirely from the command selected by the current ImportMode.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) => Command.GenerateDocumentation(step, Project, sharedDataConnectors);
    }
}
