using System;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A task to do Tableau Server commands remotely.
    /// </summary>
    [MiniHelp("Execute a Tableau Server command remotely.")]
    [DisplayName("Tableau Server command")]
    [HelpTopic("tableaucommand")]
    [ActionCategory("Workflow", "External")]
    public class TableauCommandTransformation : ActionBase
    {
        private DataConnectorDefinition _dc = new DataConnectorDefinition();
        private TableauCommandType _commandType;
        private TableauCommandBase _command;
        /// <summary>
        /// Created once and reused, so options set on the refresh command survive switching
        /// CommandType back and forth.
        /// </summary>
        private TableauCommandRefresh _commandRefresh = new TableauCommandRefresh();


        /// <summary>
        /// Constructor.
        /// </summary>
        public TableauCommandTransformation()
            : base(1, 1)
        {
            // ========================================================
            // overridden props
            CommandType = TableauCommandType.Refresh;
            // ========================================================
        }


        /// <summary>
        /// Data connection dialog property. Defines the Tableau Server instance on which the command will be executed.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dc; }
            set { _dc = value; }
        }
        
        /// <summary>
        /// Command property. Defines the type of command to execute on Tableau Server.
        /// </summary>
        public TableauCommandBase Command
        {
            get { return _command; }
            set { _command = value; }
        }

        /// <summary>
        /// Refresh command option property. Defines a refresh command for execution on Tableau Server, allowing for optional incremental actions.
        /// </summary>
        public TableauCommandRefresh CommandRefresh
        {
            get { return _commandRefresh; }
            private set { _commandRefresh = value; }
        }

        /// <summary>
        /// Validates action specific properties.
        /// </summary>
        /// <param name="proj">The project being validated.</param>
        /// <param name="res">Validation results.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // validate data connector dialog property
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, ContractsPhrases.PaneServerName);
            // validate the state of the command property
            Command.ValidateProperties(proj, res);
        }

        /// <summary>
        /// Describes the action.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return ContractsPhrases.ExecuteTheFollowingCommand + Command.GetDescription() +
                        ContractsPhrases.OnDataServerInstance + DataConnectorDefinition.Description;
                }
                else return null;
            }
        }

        /// <summary>
        /// Indicates if a task is deemed to have side effects.
        /// E.g. If it will alter a data source.
        /// </summary>
        public override bool CausesSideEffects
        {
            // Only an active, non-skipped step is treated as having side effects on the remote
            // server.
            get { return !IsSkipped; }
        }

        /// <summary>
        /// Collects all custom property names used by the action (if any).
        /// E.g. ${secret_password}
        /// </summary>
        public override void CollectParameterNames()
        {
        }

        /// <summary>
        /// Reads action specific data from an XML element.
        /// </summary>
        /// <param name="data">The XML element to read data from.</param>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(TableauServerNameElement));
            // The type must be set before Command.Read so that the command object matching the
            // stored type is the one that gets populated.
            CommandType = XmlUtil.GetXAttributeEnumValue<TableauCommandType>(data, TypeAttribName, TableauCommandType.Refresh);
            Command.Read(data.Element(CommandElement));
        }

        /// <summary>
        /// Writes the action's properties into XML.
        /// </summary>
        /// <param name="name">The element name to use for the data written.</param>
        /// <returns>Action data as an XML element.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            // The server definition, command type and command are always written together. Read
            // expects the server and command elements to be present.
            data.Add(DataConnectorDefinition.Save(TableauServerNameElement),
                new XAttribute(TypeAttribName, CommandType), Command.Save(CommandElement));
            return data;
        }

        /// <summary>
        /// Generates the HTML for the step in the documentation for this action.
        /// </summary>
        /// <param name="step">The step element in the documentation to add information to.</param>
        /// <param name="appendices">The documentation appendices that more detail can be added to if required.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            DataConnectorDefinition.GenerateDocumentation<TableauDataConnectorBase>(step.Description, Project, "on Tableau Server instance", ContractsPhrases.HasBeenCalculated);
            Command.GenerateDocumentation(step);
        }



        /// <summary>
        /// Command type property.
        /// </summary>
        public TableauCommandType CommandType
        {
            get { return _commandType; }
            set
            {
                // Re-setting the same type is ignored only when a command already exists, so the
                // first assignment in the constructor still creates one.
                if (_commandType == value && Command != null) return;

                _commandType = value;
                switch (_commandType)
                {
                    case TableauCommandType.Refresh:
                        Command = CommandRefresh;
                        break;
                    // Any other type currently falls back to the refresh command, so Command is
                    // never left null.
                    default:
                        Command = CommandRefresh;
                        break;
                }
            }
        }
    }
}
