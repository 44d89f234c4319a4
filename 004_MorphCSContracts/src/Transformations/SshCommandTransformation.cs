/*
 * Holds the settings for an action that runs commands on a remote machine through an SSH data
 * connector. Commands is treated as an expression over input fields when UseCalculatedCommands is
 * true, and is documented as a file name when it is false. That flag decides whether field names
 * are collected and how Commands is shown in documentation. Parameter names are collected from
 * Commands in both modes. Commands is stored as a CDATA child element only when non-empty, and the
 * exit-code halt option defaults to true both on construction and when its attribute is missing.
 */
using System.Xml.Linq;

using Morph.FSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Tables;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [DisplayName("SSH command")]
    [MiniHelp("Connect to a remote computer using SSH and execute one or more commands.")]
    [ActionCategory("Workflow", "External")]
    [HelpTopic("sshcommand")]
    public class SshCommandTransformation : ActionBase
    {
        private DataConnectorDefinition m_dataConnectorDefinition = new DataConnectorDefinition();
        private bool m_useCalculatedCommands;
        private string m_commands = string.Empty;
        /// <summary>
        /// Starts as true, matching the fallback used by ReadOverride.
        /// </summary>
        private bool m_haltIfExitCodeIsNotZero = true;
        private bool m_captureOutput;

        public SshCommandTransformation()
            : base(1, 1)
        {
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return m_dataConnectorDefinition; }
            set { m_dataConnectorDefinition = value; }
        }

        public bool UseCalculatedCommands
        {
            get { return m_useCalculatedCommands; }
            set { m_useCalculatedCommands = value; }
        }

        public string Commands
        {
            get { return m_commands; }
            set { m_commands = value; }
        }

        public bool HaltIfExitCodeIsNotZero
        {
            get { return m_haltIfExitCodeIsNotZero; }
            set { m_haltIfExitCodeIsNotZero = value; }
        }

        public bool CaptureOutput
        {
            get { return m_captureOutput; }
            set { m_captureOutput = value; }
        }

        /// <summary>
        /// Commands is required in both modes: as the command text when calculated, and as the file
        /// name otherwise.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, PropertyNames.DataConnectorDefinition);
            ValidationUtil.ValidateRequiredStringProperty(res, Commands, PropertyNames.Commands);
        }

        public override string Description
        {
            get
            {
                return ArePropertiesValid
                    ? "Execute command in a remote SSH server" +
                    DataConnectorDefinition.Description +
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

        /// <summary>
        /// Runs in both modes, so parameter references are collected from Commands whether it is a
        /// command text or a file name.
        /// </summary>
        public override void CollectParameterNames()
        {
            CollectParameterNames(Syntax.CollectParamNames(Commands));
        }

        /// <summary>
        /// Field names come from Commands only in calculated mode; otherwise no columns are
        /// referenced.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (UseCalculatedCommands)
            {
                CollectColumnNames(Syntax.CollectFieldNames(Commands));
            }
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(PropertyNames.DataConnectorDefinition));
            UseCalculatedCommands = XmlUtil.GetXAttributeBoolValue(data, PropertyNames.UseCalculatedCommands, false);
            // Read as element content rather than an attribute, matching the CDATA element Save
            // writes. When Save omitted an empty value, the element is missing and this reads back
            // as empty.
            Commands = XmlUtil.GetXElementValue(data, PropertyNames.Commands, string.Empty);
            HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, PropertyNames.HaltIfExitCodeIsNotZero, true);
            CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, PropertyNames.CaptureOutput, false);
        }

        public override XElement Save(string name)
        {
            var elem = base.Save(name);

            elem.Add(DataConnectorDefinition.Save(PropertyNames.DataConnectorDefinition));
            elem.Add(new XAttribute(PropertyNames.UseCalculatedCommands, UseCalculatedCommands));
            // Writes the Commands element only when it has text.
            XmlUtil.AddCDataElementIfNotEmpty(elem, PropertyNames.Commands, Commands);
            elem.Add(new XAttribute(PropertyNames.HaltIfExitCodeIsNotZero, HaltIfExitCodeIsNotZero));
            elem.Add(new XAttribute(PropertyNames.CaptureOutput, CaptureOutput));

            return elem;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            string commandsDescription = UseCalculatedCommands ? "Command list is calculated from the source" : "Command list is stored in a file";

            DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, Project, PropertyNames.DataConnectorDefinition, "SSH connector: " + commandsDescription);

            if (UseCalculatedCommands)
            {
                step.AddParagraph(new ExpressionText(Commands));
            }
            else
            {
                step.Description.AddFileName(Commands);
            }

            // The options paragraph appears only when at least one flag is set. With both flags
            // set it reads "Additional options: halt if exit code is not zero capture command
            // output in a row." With only capture set it reads "Additional options: capture
            // command output in a row."
            if (HaltIfExitCodeIsNotZero || CaptureOutput)
            {
                string extraText = "Additional options:";

                if (HaltIfExitCodeIsNotZero)
                {
                    extraText += " halt if exit code is not zero";
                }

                // The separating space is added here only when both options follow each other.
                if (HaltIfExitCodeIsNotZero && CaptureOutput)
                {
                    extraText += " ";
                }

                if (CaptureOutput)
                {
                    // When the halt text was not added, this leading space separates the option
                    // from the colon.
                    extraText += (HaltIfExitCodeIsNotZero ? "" : " ") + "capture command output in a row";
                }

                extraText += ".";

                step.AddParagraph(extraText);
            }
        }
    }
}
