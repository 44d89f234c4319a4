/*
 * Defines a workflow action that holds the settings for running an external program: a program
 * path, a working directory expression, an argument string and a flag for halting on a non-zero
 * exit code. The four properties are plain wrappers over the fields. ReadOverride and Save persist
 * them under matching XML element and attribute names, and Clone copies them onto a new instance.
 * Validation, the one-line Description, parameter and column name collection, and the generated
 * documentation all read the same four values.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Xml.Linq;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    [Attributes.DisplayName("Iterate program")]
    [HelpTopic("iterateprogram")]
    [MiniHelp("Run an external application once per each line in table.")]
    [ActionCategory("Workflow", "External")]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.ManageWorkflow)]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.ExecuteCommandOrScript)]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.Loop)]
    [UnavailableInFreeVersion]
    public class IterateProgramAction : ActionBase, IActionWithExternalProgram
    {
        /// <summary>
        /// The program location; its Type decides whether Description and the documentation show a
        /// full path or a parameter name.
        /// </summary>
        private TypifiedPath programPath = new TypifiedPath();
        private TypifiedExpression workingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
        private string arguments = string.Empty;
        /// <summary>
        /// Defaults to true, the same default ReadOverride uses when the haltIfNonZeroExitCode
        /// attribute is missing.
        /// </summary>
        private bool haltIfExitCodeIsNotZero = true;

        public IterateProgramAction() : base(1, 1) { }

        public TypifiedPath ProgramPath
        {
            get { return programPath; }
            set { programPath = value; }
        }

        public TypifiedExpression WorkingDirectory
        {
            get { return workingDirectory; }
            set { workingDirectory = value; }
        }

        public string Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        public bool HaltIfExitCodeIsNotZero
        {
            get { return haltIfExitCodeIsNotZero; }
            set { haltIfExitCodeIsNotZero = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The program path is checked with the project, the module's parameters and the first
            // input as context, while the working directory gets only its label; the labels name
            // the property each check is for.
            ProgramPath.ValidateProperties(res, "Program", false, this.Project, this.Module.Parameters, FirstInput, true);
            WorkingDirectory.ValidateProperties(res, "Working directory", false);
        }

        public override string Description
        {
            get
            {
                // Null while the properties are invalid. A Path-type path is shown in full. Any
                // other type shows the value as a parameter name.
                return !this.ArePropertiesValid
                           ? null
                           : string.IsNullOrWhiteSpace(ProgramPath.Value)
                                 ? "No path to EXE or BAT file specified"
                                 : "Call " 
                                 + (this.ProgramPath.Type == TypifiedPathType.Path
                                        ? this.ProgramPath.ToString(true)
                                        : this.ProgramPath.Value.ParameterName());
            }
        }

        public override bool CausesSideEffects
        {
            // Reports no side effects only when a first input exists and its dataset has length
            // zero; with no input, no dataset, or a dataset of length 3, the action counts as
            // having side effects.
            get { return FirstInput == null || FirstInput.Dataset == null || FirstInput.Dataset.Length > 0; }
        }

        public override void CollectParameterNames()
        {
            // Parameters come from the argument text first, then the program path and the working
            // directory add theirs into the same RefParameterNames collection.
            CollectParameterNames(Arguments.CollectParamNames());
            ProgramPath.CollectParameterNames(RefParameterNames);
            WorkingDirectory.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            ProgramPath.CollectColumnNames(RefColumnNames);
            WorkingDirectory.CollectColumnNames(RefColumnNames);
            // Arguments is parsed as a formula so that field references inside it count as column
            // names, alongside those from the path and the working directory.
            CollectColumnNames(FormulaModule.CollectFieldNames(Arguments));
        }

        public override void ReadOverride(XElement data)
        {
            ProgramPath.Read(data.Element("path"));
            WorkingDirectory.Read(data.Element("workingDir"));
            // These element and attribute names must match the ones written in Save, or saved
            // settings will not load back.
            Arguments = data.GetXAttributeValue("arguments");
            HaltIfExitCodeIsNotZero = data.GetXAttributeBoolValue("haltIfNonZeroExitCode", true);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(ProgramPath.Save("path"));
            res.Add(WorkingDirectory.Save("workingDir"));
            // Empty arguments are not written, whereas the halt flag below is always written as an
            // attribute.
            res.AddStringAttributeIfNotEmpty("arguments", Arguments);
            res.Add(XmlUtil.CreateAttribute("haltIfNonZeroExitCode", HaltIfExitCodeIsNotZero));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<IterateProgramAction>();
            // Path and working directory are replaced by their Clone() results instead of sharing
            // the original references; the string and the flag are assigned directly.
            res.ProgramPath = ProgramPath.Clone();
            res.WorkingDirectory = WorkingDirectory.Clone();
            res.Arguments = Arguments;
            res.HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            string programPath;
            // A blank value and a path whose full text is exactly "File" are both documented as no
            // program specified.
            if (string.IsNullOrWhiteSpace(ProgramPath.Value) || ProgramPath.ToString(true) == "File")
                programPath = "No path to EXE or BAT file specified";
            else
            {
                programPath = "Run an external application stored in ";
                // For a Parameter-type path the word "parameter " is inserted before the short
                // path text.
                if (ProgramPath.Type == TypifiedPathType.Parameter)
                    programPath += "parameter ";
                programPath += ProgramPath.ToString(false);
            }
            step.Description.AddText(programPath);

            // The working directory and arguments clauses are added only when non-blank, so an
            // action with just a program path documents as a single sentence plus, if set, the
            // halt note.
            if (!string.IsNullOrWhiteSpace(WorkingDirectory.Value))
            {
                step.Description.AddText(", setting ");
                step.Description.AddExpression(WorkingDirectory.Value, WorkingDirectory.Type == TypifiedExpressionType.Constant);
                step.Description.AddText(" as the working directory");
            }

            if (!string.IsNullOrWhiteSpace(Arguments))
            {
                step.Description.AddText(" passing the following arguments");
                // Arguments go into their own paragraph as an expression rather than into the
                // running sentence.
                step.AddParagraph(new ExpressionText(Arguments, false));
            }

            if (HaltIfExitCodeIsNotZero)
                step.AddParagraph("Workflow will stop executing if the exit code is not zero");
        }
    }
}
