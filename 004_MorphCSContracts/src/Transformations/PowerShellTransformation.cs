using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Run a PowerShell script.
    /// </summary>
    [MiniHelp("Execute one or more PowerShell commands.")]
    [HelpTopic("powershell")]
    [ActionCategory("Workflow", new string[] { "External" })]
    [DisplayName("PowerShell")]
    public class PowerShellTransformation : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerShellTransformation"/> class.
        /// </summary>
        public PowerShellTransformation()
            : base(1, 1)
        {
        }

        string commands = string.Empty;

        /// <summary>
        /// Gets or sets the PowerShell commands.
        /// </summary>
        public string Commands
        {
            get
            {
                return commands;
            }

            set
            {
                commands = value;
            }
        }
        /// <summary>
        /// Gets or sets the type of the input pipeline.
        /// </summary>
        public PowerShellInputPipelineType InputPipelineType
        {
            get
            {
                return inputPipelineType;
            }

            set
            {
                inputPipelineType = value;
            }
        }

        // The backing field defaults to the enum's zero value until it is read; reading falls back
        // to None when the attribute is missing.
        PowerShellInputPipelineType inputPipelineType;
        string columnName = string.Empty;

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return columnName;
            }

            set
            {
                columnName = value;
            }
        }

        bool captureOutput;

        /// <summary>
        /// Gets or sets a value indicating whether the output should be captured.
        /// </summary>
        public bool CaptureOutput
        {
            get
            {
                return captureOutput;
            }

            set
            {
                captureOutput = value;
            }
        }

        /// <summary>
        /// Validates this actions properties.
        /// </summary>
        /// <param name="proj">Project instance. Contains all actions and parameters. Use to retrieve parameter values for validation.</param>
        /// <param name="res">The errors collection.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // A column name is required only for the Column pipeline; for the other types it is
            // ignored and not saved.
            if (InputPipelineType == PowerShellInputPipelineType.Column)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            }

            ValidationUtil.ValidateRequiredStringProperty(res, Commands, "PowerShell commands", false);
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
                    return "Execute the PowerShell commands. The commands may read from predefined input and write to captured output.";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True if the transformation causes side effects such as writing files, loading them, etc. This is used to ensure that these transformations are not removed during optimization.
        /// </summary>
        public override bool CausesSideEffects
        {
            // Running commands affects things outside the data flow, so the step must survive
            // optimization unless it is skipped.
            get
            {
                return !IsSkipped;
            }
        }

        /// <summary>
        /// Collects column names from a transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (InputPipelineType == PowerShellInputPipelineType.Column)
            {
                CollectColumnNames(new string[] { ColumnName });
            }
        }

        /// <summary>
        /// Collects the defined parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            // Parameter references are scanned straight from the script text, so any parameter
            // named in the commands counts as used.
            CollectParameterNames(Syntax.CollectParamNamesFromText(Commands));
        }

        /// <summary>
        /// Reads this transformation's properties from an XML element.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void ReadOverride(XElement data)
        {
            Commands = XmlUtil.GetXElementValue(data, "Commands");

            InputPipelineType = XmlUtil.GetXAttributeEnumValue<PowerShellInputPipelineType>(data, "InputPipelineType", PowerShellInputPipelineType.None);

            // When the pipeline type is not Column, ColumnName is not read and keeps its previous
            // value.
            if (InputPipelineType == PowerShellInputPipelineType.Column)
            {
                ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName");
            }

            CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, "CaptureOutput");
        }

        /// <summary>
        /// Returns this transformation as XML.
        /// </summary>
        /// <param name="name">The XML element name.</param>
        public override XElement Save(string name)
        {
            var el = base.Save(name);
            // Commands are stored as CDATA so that script characters such as < and & survive
            // without escaping; an empty script writes no element.
            XmlUtil.AddCDataElementIfNotEmpty(el, "Commands", Commands);
            // Both attributes are always written, so a reload restores them exactly.
            el.Add(new XAttribute("InputPipelineType", InputPipelineType), new XAttribute("CaptureOutput", CaptureOutput));

            if (InputPipelineType == PowerShellInputPipelineType.Column)
            {
                XmlUtil.AddStringAttributeIfNotEmpty(el, "ColumnName", ColumnName);
            }

            return el;
        }

        /// <summary>
        /// Generates the description in the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The collection of appendices. Use this to add long queries or code snippets to the documentation.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Input pipeline is defined as: ", null);

            if (InputPipelineType == PowerShellInputPipelineType.Column)
            {
                step.Description.AddText(string.Format("the values of column {0}. ", ContractsUtil.ColumnName(ColumnName)), null);
            }
            else if (InputPipelineType == PowerShellInputPipelineType.Table)
            {
                step.Description.AddText("the input table. ", null);
            }

            if (CaptureOutput)
            {
                step.Description.AddText("Output file will be captured after the PowerShell command.", null);
            }
            else
            {
                step.Description.AddText("Output file will not be captured after the PowerShell command.", null);
            }

            // Long scripts are moved into an appendix once they exceed the project's configured
            // line count.
            DocumentationHelper.AddScriptAppendix(Commands, step, appendices, Table.Tab.Project.DocumentationQueryAppendixLineCount);
        }
    }
}
