/*
 * Describes a workflow step that launches an external program once, holding the program path,
 * working directory, argument text and two switches for exit-code handling and output capture. The
 * object holds configuration only. It validates its settings against project parameters and
 * reports the parameter and column names it refers to. It also round-trips through XML with
 * ReadOverride and Save, copies itself with Clone, and renders a one-line Description plus longer
 * generated documentation. Description and GenerateDocumentation both read ProgramPath.Type to
 * decide whether the path is shown as a literal or as a parameter name.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;
using Morph.CSContracts;

namespace Morph.CSContracts.Entities.Transformations {
    [DisplayName("Run program"), Tags("Workflow"), HelpTopic("runprogram"), MiniHelp("Run an external application once.")]
    public class RunProgramTransformation : TransformationBase {
        private TypifiedPath programPath;
        private TypifiedExpression workingDirectory;
        private bool useCalculatedArguments;
        private string arguments;
        private bool haltIfExitCodeIsNotZero;
        private bool captureOutput;
        /// <summary>
        /// Defaults are a constant working directory, empty arguments and halting on a nonzero exit
        /// code, with UseCalculatedArguments and CaptureOutput left false. ReadOverride falls back
        /// to these same flag values when attributes are absent, so a step saved with defaults
        /// reads back unchanged.
        /// </summary>
        public RunProgramTransformation() : base(1, 1) {
            ProgramPath = new TypifiedPath();
            WorkingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
            Arguments = String.Empty;
            HaltIfExitCodeIsNotZero = true;
        }
        public TypifiedPath ProgramPath {
            get { return programPath; }
            set { programPath = value; }
        }
        public TypifiedExpression WorkingDirectory {
            get { return workingDirectory; }
            set { workingDirectory = value; }
        }
        public bool UseCalculatedArguments {
            get { return useCalculatedArguments; }
            set { useCalculatedArguments = value; }
        }
        public string Arguments {
            get { return arguments; }
            set { arguments = value; }
        }
        public bool HaltIfExitCodeIsNotZero {
            get { return haltIfExitCodeIsNotZero; }
            set { haltIfExitCodeIsNotZero = value; }
        }
        public bool CaptureOutput {
            get { return captureOutput; }
            set { captureOutput = value; }
        }
        /// <summary>
        /// Only the path and working directory are checked; Arguments has no check here in either
        /// mode.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            ProgramPath.ValidateProperties(res, "Program path", false, proj.Parameters);
            WorkingDirectory.ValidateProperties(res, "Working directory", false);
        }
        public override string Description {
            get {
                if (ArePropertiesValid) {
                    // Returns null while the settings are invalid. With a valid but blank path it
                    // gives the bare caption. Otherwise a constant path is shown via
                    // ToString(true), and any other path type as the parameter name built from
                    // ProgramPath.Value.
                    if (String.IsNullOrWhiteSpace(ProgramPath.Value)) {
                        return "Run program";
                    } else {
                        return "Run program "
                            + (ProgramPath.Type == TypifiedPathType.Constant
                                ? ProgramPath.ToString(true)
                                : ContractsUtil.ParameterName(ProgramPath.Value)
                                );
                    }
                } else {
                    return null;
                }
            }
        }
        /// <summary>
        /// Reported as true regardless of the settings.
        /// </summary>
        public override bool CausesSideEffects { get { return true; } }
        /// <summary>
        /// Calls Clone on ProgramPath and WorkingDirectory rather than passing the same instances
        /// to the copy; the strings and flags are assigned directly.
        /// </summary>
        public override TransformationBase Clone() {
            return new RunProgramTransformation() {
                ProgramPath = ProgramPath.Clone(),
                WorkingDirectory = WorkingDirectory.Clone(),
                UseCalculatedArguments = UseCalculatedArguments,
                Arguments = Arguments,
                HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero,
                CaptureOutput = CaptureOutput,
            };
        }
        public override void CollectParameterNames() {
            // Arguments is scanned for parameter names only in calculated mode; as plain text it
            // is taken literally and contributes none. The path and directory add their own names
            // straight into RefParameterNames.
            if (UseCalculatedArguments) {
                CollectParameterNames(Syntax.CollectParamNames(Arguments));
            }
            ProgramPath.CollectParameterNames(RefParameterNames);
            WorkingDirectory.CollectParameterNames(RefParameterNames);
        }
        public override void CollectColumnNames() {
            // Field names come from Arguments only in calculated mode and otherwise from
            // WorkingDirectory alone; ProgramPath is not asked for column names.
            if (UseCalculatedArguments) {
                CollectColumnNames(Syntax.CollectFieldNames(Arguments));
            }
            WorkingDirectory.CollectColumnNames(RefColumnNames);
        }
        public override void ReadOverride(XElement data) {
            // Each missing attribute takes the default given below, while ProgramPath and
            // WorkingDirectory parse their own child elements.
            ProgramPath.Read(data.Element("ProgramPath"));
            WorkingDirectory.Read(data.Element("WorkingDirectory"));
            UseCalculatedArguments = XmlUtil.GetXAttributeBoolValue(data, "UseCalculatedArguments", false);
            Arguments = XmlUtil.GetXAttributeValue(data, "Arguments", true);
            HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, "HaltIfExitCodeIsNotZero", true);
            CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, "CaptureOutput", false);
        }
        public override void ReadReferences(XElement data, Project proj) { }
        public override XElement Save(string name) {
            var res = base.Save(name);
            res.Add(ProgramPath.Save("ProgramPath"));
            res.Add(WorkingDirectory.Save("WorkingDirectory"));
            res.Add(new XAttribute("UseCalculatedArguments", UseCalculatedArguments));
            // Arguments is omitted when empty, whereas the three flags are always written as
            // attributes alongside the base element's content.
            XmlUtil.AddStringAttributeIfNotEmpty(res, "Arguments", Arguments);
            res.Add(new XAttribute("HaltIfExitCodeIsNotZero", HaltIfExitCodeIsNotZero));
            res.Add(new XAttribute("CaptureOutput", CaptureOutput));
            return res;
        }
        public override void GenerateDocumentation(Step step) {
            string paragraph;
            // A path whose ToString(true) equals the text "Program is not set" is treated the same
            // as a blank value.
            if (String.IsNullOrWhiteSpace(ProgramPath.Value) || ProgramPath.ToString(true) == "Program is not set") {
                paragraph = "The target of the transformation, a program, is not specified.";
            } else {
                paragraph = "The transformation executes a program ";
                // Only a parameter-typed path gets the "stored in project parameter" prefix; the
                // path text itself comes from ToString(false) in both cases.
                if (ProgramPath.Type == TypifiedPathType.Parameter) {
                    paragraph += "stored in project parameter ";
                }
                paragraph += ProgramPath.ToString(false);
            }
            step.Description.AddText(paragraph);
            if (!String.IsNullOrWhiteSpace(WorkingDirectory.Value)) {
                step.Description.AddText("\n\nWorking directory of the program is ");
                // The second argument is true when the working directory is a constant.
                step.Description.AddExpression(WorkingDirectory.Value, WorkingDirectory.Type == TypifiedExpressionType.Constant);
            }
            if (!String.IsNullOrWhiteSpace(Arguments)) {
                // Literal arguments are appended as a file-name fragment inside the description,
                // while calculated ones become a separate expression paragraph.
                if (!UseCalculatedArguments) {
                    step.Description.AddText("\n\nCommand line for running the program is ");
                    step.Description.AddFileName(Arguments);
                } else {
                    step.Description.AddText("\n\nCommand line for running the program calculated as");
                    step.AddParagraph(new ExpressionText(Arguments,false));
                }
            }
            // With both flags set the paragraph reads "Additionally, if exit code is not 0, error
            // will be raised and program's output is processed."; with only one set, just its
            // clause appears before the final period.
            if (HaltIfExitCodeIsNotZero || CaptureOutput) {
                var par = "\n\nAdditionally, ";
                if (HaltIfExitCodeIsNotZero) {
                    par += "if exit code is not 0, error will be raised";
                }
                if (HaltIfExitCodeIsNotZero && CaptureOutput) {
                    par += " and ";
                }
                if (CaptureOutput) {
                    par += "program's output is processed";
                }
                par += ".";
                step.AddParagraph(par);
            }
        }
    }
}
