using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Data;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Define a Qlik Sense command transformation.
    /// </summary>
    [HelpTopic("qliksensecommand")]
    [MiniHelp("Execute a Qlik Sense command remotely.")]
    [DisplayName("Qlik Sense command")]
    [ActionCategory("Workflow", new string[] { "External" })]
    public class QlikSenseCommandTransformation : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QlikSenseCommandTransformation"/> class.
        /// </summary>
        public QlikSenseCommandTransformation()
            : base(1, 1)
        {
            // Setting the type here also sets Command, so Command is never null after
            // construction.
            CommandType = QlikSenseCommandType.RunTask;
        }

        DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();

        /// <summary>
        /// Gets or sets the data connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return dataConnectorDefinition;
            }

            set
            {
                dataConnectorDefinition = value;
            }
        }

        QlikSenseCommandBase command;

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public QlikSenseCommandBase Command
        {
            get
            {
                return command;
            }

            set
            {
                command = value;
            }
        }

        /// <summary>
        /// Gets the Qlik Sense run task command.
        /// </summary>
        /// <value>
        /// The Qlik Sense run task command.
        /// </value>
        public QlikSenseCommandRunTask CommandRunTask
        {
            get
            {
                return commandRunTask;
            }

            private set
            {
                commandRunTask = value;
            }
        }

        // Both commands live for the whole life of the step, so switching type and back keeps each
        // command's settings.
        QlikSenseCommandRunTask commandRunTask = new QlikSenseCommandRunTask();

        /// <summary>
        /// Gets the Qlik Sense reload app command.
        /// </summary>
        /// <value>
        /// The Qlik Sense reload app command.
        /// </value>
        public QlikSenseCommandReloadApp CommandReloadApp
        {
            get
            {
                return commandReloadApp;
            }

            private set
            {
                commandReloadApp = value;
            }
        }

        QlikSenseCommandReloadApp commandReloadApp = new QlikSenseCommandReloadApp();

        /// <summary>
        /// Validates this actions properties.
        /// </summary>
        /// <param name="proj">Project instance. Contains all actions and parameters. Use to retrieve parameter values for validation.</param>
        /// <param name="res">The errors collection.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "Qlik Sense Command");
            // Validation is delegated to whichever command is currently active; the inactive one
            // is not checked.
            Command.ValidateProperties(proj, res);
        }

        /// <summary>
        /// Gets the description of the concrete transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return Command.GetDescription();
                }
                else
                {
                    return null;
                }
            }
        }

        QlikSenseCommandType commandType;

        /// <summary>
        /// Gets or sets the Qlik Sense command type.
        /// </summary>
        public QlikSenseCommandType CommandType
        {
            get
            {
                return commandType;
            }

            set
            {
                // The null check lets the constructor's first assignment go through even when the
                // value equals the enum default.
                if (commandType == value && Command != null)
                {
                    return;
                }

                commandType = value;

                if (commandType == QlikSenseCommandType.RunTask)
                {
                    Command = CommandRunTask;
                }
                else if (commandType == QlikSenseCommandType.ReloadApp)
                {
                    Command = CommandReloadApp;
                }
            }
        }

        /// <summary>
        /// True if the transformation causes side effects such as writing files, loading them, etc. This is used to ensure that these transformations are not removed during optimization.
        /// </summary>
        public override bool CausesSideEffects
        {
            get
            {
                // Remote commands act on the server, so the step must not be removed by
                // optimization unless it is skipped.
                return !IsSkipped;
            }
        }

        /// <summary>
        /// Reads this transformation's properties from an XML element.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
            // The type must be set before Command.Read so the saved settings load into the
            // matching command object.
            CommandType = XmlUtil.GetXAttributeEnumValue<QlikSenseCommandType>(data, "CommandType", QlikSenseCommandType.RunTask);
            Command.Read(data.Element("Command"));
        }

        /// <summary>
        /// Returns this transformation as XML.
        /// </summary>
        /// <param name="name">The XML element name.</param>
        public override XElement Save(string name)
        {
            var el = base.Save(name);
            // Only the active command is saved; the settings of the other command are lost on
            // reload.
            el.Add(DataConnectorDefinition.Save("DataConnectorDefinition"), new XAttribute("CommandType", CommandType), Command.Save("Command"));
            return el;
        }

        /// <summary>
        /// Generates the description in the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The collection of appendices. Use this to add long queries or code snippets to the documentation.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            DataConnectorDefinition.GenerateDocumentation<QlikServerDataConnector>(step.Description, Project, "The Qlik Sense remote service", "Qlik Sense Server");
            Command.GenerateDocumentation(step);
        }
    }
}
