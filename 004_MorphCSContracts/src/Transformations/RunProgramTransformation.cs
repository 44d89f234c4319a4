/*
 * Holds the settings for a step that starts an external program, or runs the argument text as a
 * shell command line when no program is given, and stores them in XML. ReadOverride and Save use
 * the same element and attribute names, so a saved step loads back with the same settings. Missing
 * attributes fall back to defaults. UseCalculatedArguments decides how Arguments is scanned for
 * parameter and column references and how it is documented: as an expression or as plain text.
 * Description and GenerateDocumentation both change their wording depending on whether ProgramPath
 * holds a value.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory(Workflow.External)]
    [DisplayName("Run program")]
    [HelpTopic("runprogram")]
    [MiniHelp(
        "Run an external application. If no application specified the command line will be executed as a Windows shell command.")
    ]
    public class RunProgramTransformation : ActionBase
    {
        /// <summary>
        /// When true, Arguments is read as an expression: parameter and field names are collected
        /// through the expression parser, and the documentation shows it in its own expression
        /// paragraph. When false, it is plain text that is scanned only for parameter names.
        /// </summary>
        private bool _useCalculatedArguments;

        private TypifiedPath _programPath = new TypifiedPath();
        private TypifiedExpression _workingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
        private string _arguments = string.Empty;
        /// <summary>
        /// Defaults to true here and also when the attribute is missing on read, so XML without it
        /// halts on a non-zero exit code.
        /// </summary>
        private bool _haltIfExitCodeIsNotZero = true;
        private bool _captureOutput;

        //==============================================================================
        public RunProgramTransformation() : base(1, 1) { }

        public TypifiedPath ProgramPath
        {
            get { return _programPath; }
            set { _programPath = value; }
        }

        public TypifiedExpression WorkingDirectory
        {
            get { return _workingDirectory; }
            set { _workingDirectory = value; }
        }

        public bool UseCalculatedArguments
        {
            get { return _useCalculatedArguments; }
            set { _useCalculatedArguments = value; }
        }

        public string Arguments
        {
            get { return _arguments; }
            set { _arguments = value; }
        }

        public bool HaltIfExitCodeIsNotZero
        {
            get { return _haltIfExitCodeIsNotZero; }
            set { _haltIfExitCodeIsNotZero = value; }
        }

        public bool CaptureOutput
        {
            get { return _captureOutput; }
            set { _captureOutput = value; }
        }

        //==============================================================================
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Both validators add their errors to res and neither returns early, so problems with
            // the path and the directory are reported together.
            ProgramPath.ValidateProperties(res, "Program name", false, proj.Parameters);
            WorkingDirectory.ValidateProperties(res, "Working directory", false);
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid. A blank program path gives "Run
                // command line". A Constant path is shown through ToString(true), and any other
                // path type is shown by its parameter name.
                if (ArePropertiesValid)
                {
                    if (string.IsNullOrWhiteSpace(ProgramPath.Value))
                        return "Run command line";
                    return "Run program "
                           + (ProgramPath.Type == TypifiedPathType.Constant
                               ? ProgramPath.ToString(true)
                               : ContractsUtil.ParameterName(ProgramPath.Value));
                }
                return null;
            }
        }

        public override bool CausesSideEffects
        {
            // A skipped step reports no side effects; any step that is not skipped does.
            get { return !IsSkipped; }
        }

        public override void CollectParameterNames()
        {
            // The same argument string can yield different names depending on the flag, because
            // calculated arguments go through the expression parser and plain ones through the
            // text scanner.
            if (UseCalculatedArguments)
                CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNames(Arguments));
            else
                CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNamesFromText(Arguments));

            // The program path and working directory add their own parameter references to the
            // same RefParameterNames set after the argument names.
            ProgramPath.CollectParameterNames(RefParameterNames);
            WorkingDirectory.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            // Only calculated arguments can refer to columns, so plain-text arguments add no field
            // names. The working directory is checked in both cases.
            if (UseCalculatedArguments)
                CollectColumnNames(Morph.FSContracts.Syntax.CollectFieldNames(Arguments));

            WorkingDirectory.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            ProgramPath.Read(data.Element("ExeName"));
            WorkingDirectory.Read(data.Element("WorkingDirectory"));
            UseCalculatedArguments = XmlUtil.GetXAttributeBoolValue(data, "paramsCalc", false);
            Arguments = XmlUtil.GetXElementValue(data, "Params", string.Empty);
            // Each line feed read from the stored text becomes a carriage return; for example
            // "a\nb" is held as "a\rb".
            Arguments = Arguments.Replace("\n", "\r");
            HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, "haltIfExitCodeIsNotZero", true);
            CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, "captureOutput", false);
        }

        public override XElement Save(string name)
        {
            var action = base.Save(name);
            action.Add(ProgramPath.Save("ExeName"));
            action.Add(WorkingDirectory.Save("WorkingDirectory"));
            action.Add(new XAttribute("paramsCalc", UseCalculatedArguments));
            // Params is written only when non-empty. On read, a missing element falls back to
            // string.Empty, so empty arguments still round-trip.
            XmlUtil.AddCDataElementIfNotEmpty(action, "Params", Arguments);
            action.Add(new XAttribute("haltIfExitCodeIsNotZero", HaltIfExitCodeIsNotZero));
            action.Add(new XAttribute("captureOutput", CaptureOutput));
            return action;
        }

        //==============================================================================
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            string s;
            // Both a blank value and a path whose display text is "<Empty>" are documented as a
            // command-line run.
            if (
                string.IsNullOrWhiteSpace(ProgramPath.Value)
                || (ProgramPath.ToString(true) == "<Empty>")
                )
                s = "Run a command-line";
            else
            {
                s = "Run program";
                // Only Parameter-typed paths get the " from parameter " wording; other types print
                // the path text directly.
                if (ProgramPath.Type == TypifiedPathType.Parameter)
                    s += " from parameter ";
                s += ProgramPath.ToString(false);
            }

            step.Description.AddText(s);

            // The working directory is mentioned only when its value is non-blank. It is flagged
            // as constant when its type is Constant.
            if (!string.IsNullOrWhiteSpace(WorkingDirectory.Value))
            {
                step.Description.AddText(" in working directory ");
                step.Description.AddExpression(WorkingDirectory.Value,
                                               WorkingDirectory.Type == TypifiedExpressionType.Constant);
            }

            if (!string.IsNullOrWhiteSpace(Arguments))
            {
                // Plain arguments go inline as file-name text. Calculated arguments get a separate
                // expression paragraph after the sentence.
                if (!UseCalculatedArguments)
                {
                    step.Description.AddText(" with arguments ");
                    step.Description.AddFileName(Arguments);
                }
                else
                {
                    step.Description.AddText(" with calculated arguments");
                    step.AddParagraph(new ExpressionText(Arguments, false));
                }
            }

            // With both flags set, the two option phrases are joined by " and ". With neither flag
            // set, no Options paragraph is added.
            if (HaltIfExitCodeIsNotZero || CaptureOutput)
            {
                string paragraph = "Options:";
                if (HaltIfExitCodeIsNotZero)
                    paragraph += " halt Winnow if the program <fails>";
                if (HaltIfExitCodeIsNotZero && CaptureOutput)
                    paragraph += " and";
                if (CaptureOutput)
                    paragraph += " capture the standard output";
                paragraph += ".";
                step.AddParagraph(paragraph);
            }
        }
    }
}
