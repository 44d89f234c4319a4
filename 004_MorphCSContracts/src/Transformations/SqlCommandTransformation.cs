/*
 * Holds the settings for an action that sends a command to a database through a data connector,
 * with a timeout and one of four prebuilt command objects. The constructor creates all four, each
 * given this action, and the CommandType setter points Command at one of them. Validation, column
 * and parameter collection, the description, Save and documentation then delegate to that selected
 * Command. ReadOverride sets CommandType before calling Command.Read, so the XML is loaded into
 * the command of the stored type. CausesSideEffects is true unless the action is skipped.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Tables;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory("Workflow", "External")]
    [DisplayName("Database command")]
    [MiniHelp("Send a command to a database (e.g. create a table), or execute an arbitrary SQL statement (e.g. bulk load a file).")]
    [HelpTopic("sqlcommand")]
    public class SqlCommandTransformation : ActionBase, IActionWithDataConnector
    {
        private DataConnectorDefinition m_dataConnectorDefinition = new DataConnectorDefinition();

        public const int DefaultTimeout = 1800; // Half an hour

        /// <summary>
        /// A new instance starts at DefaultTimeout. ReadOverride, however, falls back to 0 when the
        /// Timeout attribute is absent.
        /// </summary>
        private int m_timeout = DefaultTimeout;
        private SqlCommandType m_commandType;

        public SqlCommandTransformation()
            : base(1, 1)
        {
            // All four commands must exist before CommandType is set below, because the setter
            // copies one of them into Command.
            CommandCustom = new SqlCommandCustom(this);
            CommandCreate = new SqlCommandCreate(this);
            CommandDrop = new SqlCommandDrop(this);
            CommandTruncate = new SqlCommandTruncate(this);

            // The setter's early return also checks Command != null. Command is still null at this
            // point, so this first assignment always selects CommandCreate, even if Create is the
            // enum's default value.
            CommandType = SqlCommandType.Create;
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return m_dataConnectorDefinition; }
            set { m_dataConnectorDefinition = value; }
        }

        public int Timeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        /// <summary>
        /// The setter is public, so Command can be pointed at an object that CommandType did not
        /// choose.
        /// </summary>
        public SqlCommandBase Command { get; set; }

        public SqlCommandCustom CommandCustom { get; private set; }

        public SqlCommandCreate CommandCreate { get; private set; }

        public SqlCommandDrop CommandDrop { get; private set; }

        public SqlCommandTruncate CommandTruncate { get; private set; }


        /// <summary>
        /// This fills the create command's columns only when its list is null or empty and the
        /// first input is calculated. Later calls therefore keep the columns already there.
        /// </summary>
        public override void InitializeProperties(Project proj, Table table)
        {
            base.InitializeProperties(proj, table);

            if (CommandCreate.SimpleColumns.IsListNullOrEmpty() && MetaDataset.IsCalculated(FirstInput))
            {
                foreach (var field in FirstInput.Dataset.Fields)
                {
                    var columnType = TypeDetector.SuggestColumnType(field);
                    // A field suggested as Decimal is added as a Text column; every other
                    // suggested type is kept as is.
                    if (columnType == ColumnType.Decimal)
                    {
                        columnType = ColumnType.Text;
                    }
                    CommandCreate.SimpleColumns.Add(new ExportColumn(field.Name, columnType));
                }
            }
        }

        /// <summary>
        /// Validates the connector against the project parameters, then only the selected command.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, PropertyNames.DataConnectorDefinition);
            Command.ValidateProperties(proj, res);
        }

        public override string Description
        {
            get
            {
                return ArePropertiesValid
                    ? "Execute SQL command " +
                    Command.GetDescription() +
                    "."
                    : null;
            }
        }

        public override bool CausesSideEffects
        {
            get
            {
                return !IsSkipped;
            }
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Gathers parameter names from both the connector and the selected command into the same
        /// list.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(PropertyNames.DataConnectorDefinition));
            Timeout = XmlUtil.GetXAttributeIntValue(data, PropertyNames.Timeout, 0);

            // Must come before Command.Read: setting the type switches Command, and the element is
            // then read into that object.
            CommandType = XmlUtil.GetXAttributeEnumValue<SqlCommandType>(data, PropertyNames.CommandType, SqlCommandType.Create);
            Command.Read(data.Element(PropertyNames.Command));
        }

        /// <summary>
        /// Only the selected command is written, so settings held in the other three command
        /// objects are not saved.
        /// </summary>
        public override XElement Save(string name)
        {
            var elem = base.Save(name);

            elem.Add(
                DataConnectorDefinition.Save(PropertyNames.DataConnectorDefinition),
                new XAttribute(PropertyNames.Timeout, Timeout),
                new XAttribute(PropertyNames.CommandType, CommandType),
                Command.Save(PropertyNames.Command));

            return elem;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project, PropertyNames.DataConnectorDefinition, "Connector: ");
            Command.GenerateDocumentation(step, appendices);
            step.AddParagraph(string.Format("Timeout: {0}", Timeout));
        }

        public SqlCommandType CommandType
        {
            get { return m_commandType; }
            set
            {
                // Setting the same type again keeps the current Command, including one assigned
                // directly through the Command setter.
                if (m_commandType == value && Command != null)
                {
                    return;
                }

                m_commandType = value;

                switch (m_commandType)
                {
                    case SqlCommandType.Custom:
                        Command = CommandCustom;
                        break;
                    case SqlCommandType.Create:
                        Command = CommandCreate;
                        break;
                    case SqlCommandType.Drop:
                        Command = CommandDrop;
                        break;
                    // Truncate and any value not listed above both select CommandTruncate.
                    default:
                        Command = CommandTruncate;
                        break;
                }
            }
        }
    }
}
