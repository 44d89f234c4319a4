/*
 * Models the Call Python workflow action: the script to run, whether the input dataset is passed
 * to it, the return mode, the Python environment, the working directory, the argument text and a
 * side-effect flag. The base action drives it through validation, column and parameter name
 * collection, XML reading and saving, cloning and documentation. Two settings are conditional: the
 * venv path counts only when PythonEnvironmentType is Venv, and the working directory path only
 * when WorkingDirectoryMode is Other. Each of those methods applies the same tests, so a new mode
 * or path must be added to all of them in step.
 */
using System;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents the [Call Python] action.
    /// </summary>
    [ActionCategory("Workflow", "External")]
    [ActionCapability(ActionCapability.Python)]
    [DisplayName("Call Python")]
    [HelpTopic("callpython")]
    [MiniHelp("Execute a Python script, pass parameters and data, and return a result.")]
	public class CallPythonAction : ActionBase
    {
        /// <summary>
        /// The script location is validated as mandatory and is always read from and saved to the
        /// Script element.
        /// </summary>
        private TypifiedPath scriptPath = new TypifiedPath();
        private bool passInputDatasetToScript;
        private CallPythonMode mode;
        private bool hasSideEffects;
        private PythonEnvironmentType pythonEnvironmentType;
        /// <summary>
        /// Only consulted when PythonEnvironmentType is Venv; otherwise validation, name
        /// collection, reading and saving skip it.
        /// </summary>
        private TypifiedPath virtualEnvPath = new TypifiedPath(true);
        private CallPythonWorkingDirectoryMode workingDirectoryMode;
        /// <summary>
        /// Only consulted when WorkingDirectoryMode is Other; the CurrentProject and PythonScript
        /// modes need no path.
        /// </summary>
        private TypifiedPath workingDirectory = new TypifiedPath(true);
        /// <summary>
        /// Starts as plain text, so a new action has free-form arguments until they are read or set
        /// otherwise.
        /// </summary>
        private TypifiedText arguments = new TypifiedText(TypifiedTextType.Text);
        private bool convertStdoutIntoStatusMessages;
        /// <summary>
        /// Defaults to true, unlike the other flags, which start false.
        /// </summary>
        private bool expectsOutput = true;
        private bool testFlag;

		//Constructor.
        public CallPythonAction() : base(1, 1) { }

        /// <summary>
        /// Sets only the script path from the given file name; all other settings keep their field
        /// defaults.
        /// </summary>
        public CallPythonAction(string fileName) : base(1, 1) 
        {
            ScriptPath = new TypifiedPath(fileName, false);
        }

        // -
        // Properties
        // --
        
        //Python script executed.
        public TypifiedPath ScriptPath
        {
            get { return scriptPath; }
            set { scriptPath = value; }
        }

        //If true the dataset of this action is passed to the script, if false only arguments are passed.
        public bool PassInputDatasetToScript
        {
            get { return passInputDatasetToScript; }
            set { passInputDatasetToScript = value; }
        }

        //Mode of execution
        public CallPythonMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public bool HasSideEffects
        {
            get { return hasSideEffects; }
            set { hasSideEffects = value; }
        }

        public PythonEnvironmentType PythonEnvironmentType
        {
            get { return pythonEnvironmentType; }
            set { pythonEnvironmentType = value; }
        }

        public TypifiedPath VirtualEnvPath
        {
            get { return virtualEnvPath; }
            set { virtualEnvPath = value; }
        }

        public CallPythonWorkingDirectoryMode WorkingDirectoryMode
        {
            get { return workingDirectoryMode; }
            set { workingDirectoryMode = value; }
        }

        public TypifiedPath WorkingDirectory
        {
            get { return workingDirectory; }
            set { workingDirectory = value; }
        }

        public TypifiedText Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        public bool ConvertStdoutIntoStatusMessages
        {
            get { return convertStdoutIntoStatusMessages; }
            set { convertStdoutIntoStatusMessages = value; }
        }

        public bool ExpectsOutput { get => expectsOutput; set => expectsOutput = value; }
        public bool TestFlag { get => testFlag; set => testFlag = value; }

        /// <summary>
        /// Only ReturnOutput yields CallAndReturn; DontReturnAnything and CaptureErrorsAndContinue
        /// both map to a plain Call.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                return this.Mode == CallPythonMode.ReturnOutput ? DependencyKind.CallAndReturn : DependencyKind.Call;
            }
        }

        /// <summary>
        /// Side effects come from the user-set flag alone, not from the mode or the script.
        /// </summary>
        public override bool CausesSideEffects
        {
            get { return HasSideEffects; }
        }

        // -
        // Underlying implementation of ActionBase
        // --

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The script path is always checked and marked required, whatever the environment or
            // directory mode.
            ScriptPath.ValidateProperties(res, "The [Call Python] script", true, Project, Module.Parameters, FirstInput, true);

            // Conditional paths are checked only when selected, so a stale path left behind after
            // switching modes raises no error.
            if (WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
                WorkingDirectory.ValidateProperties(res, "The working directory for the [Call Python] action", true, Project, Module.Parameters, FirstInput, false);
            if (PythonEnvironmentType == PythonEnvironmentType.Venv)
                this.VirtualEnvPath.ValidateProperties(res, "The venv for the [Call Python] action", true, Project, Module.Parameters, FirstInput, false);

            // Arguments are always validated, but with the required flag false and through the
            // text overload that takes no project.
            Arguments.ValidateProperties(res, "The arguments for the [Call Python] action", false, Module.Parameters, FirstInput);
        }

        //Description of the module, null if not available.
        public override string Description
        {
            get
            {
                // Returns null while any property is invalid, so callers must cope with a missing
                // description.
                if (ArePropertiesValid)
                   return "Python " + ScriptPath.ToString(true, "the value of");
                else
                    return null;
            }
        }

        //Collects all column names in this action.
        public override void CollectColumnNames()
        {
            // Uses the same conditions as validation, so names inside an unselected venv or
            // working directory path are not reported.
            ScriptPath.CollectColumnNames(RefColumnNames);
            if (WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
                WorkingDirectory.CollectColumnNames(RefColumnNames);
            if (this.PythonEnvironmentType == PythonEnvironmentType.Venv)
                this.VirtualEnvPath.CollectColumnNames(RefColumnNames);
            Arguments.CollectColumnNames(RefColumnNames);
        }

        //Collects all parameter names in this action.
        public override void CollectParameterNames()
        {
            // Mirrors CollectColumnNames with the same conditions, feeding parameter references
            // instead of columns.
            ScriptPath.CollectParameterNames(RefParameterNames);
            if (WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
                WorkingDirectory.CollectParameterNames(RefParameterNames);
            if (this.PythonEnvironmentType == PythonEnvironmentType.Venv)
                this.VirtualEnvPath.CollectParameterNames(RefParameterNames);
            Arguments.CollectParameterNames(RefParameterNames);
        }

        //Reads the object from XML.
		public override void ReadOverride(XElement data)
        {
            // Missing attributes fall back to false flags, DontReturnAnything, the Default
            // environment and the CurrentProject directory.
            ScriptPath.Read(data.Element("Script"));
            PassInputDatasetToScript = XmlUtil.GetXAttributeBoolValue(data, "passInputDatasetToScript", false);
            Mode = XmlUtil.GetXAttributeEnumValue<CallPythonMode>(data, "mode", CallPythonMode.DontReturnAnything);
            HasSideEffects = XmlUtil.GetXAttributeBoolValue(data, "hasSideEffects", false);
            // The environment type must be read before VenvPath, since it decides whether that
            // element is read at all; with the attribute absent it is Default and any VenvPath
            // element is ignored.
            this.PythonEnvironmentType = XmlUtil.GetXAttributeEnumValue<PythonEnvironmentType>(data, "pythonEnvironmentType", PythonEnvironmentType.Default);
            if (this.PythonEnvironmentType == PythonEnvironmentType.Venv)
                this.VirtualEnvPath.Read(data.Element("VenvPath"));
            // Likewise the directory mode is read first, and a WorkingDirectory element is read
            // only for Other.
            WorkingDirectoryMode = XmlUtil.GetXAttributeEnumValue<CallPythonWorkingDirectoryMode>(data, "workingDirectoryMode", CallPythonWorkingDirectoryMode.CurrentProject);
            if (WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
                WorkingDirectory.Read(data.Element("WorkingDirectory"));
            Arguments.Read(data.Element("Arguments"));
            ConvertStdoutIntoStatusMessages = XmlUtil.GetXAttributeBoolValue(data, "convertStdoutIntoStatusMessages", false);
        }

        //Saves the object to XML.
        public override XElement Save(string name)
        {
            // The base element carries the shared action data; this action's attributes and child
            // elements are added to it.
            XElement result = base.Save(name);

            result.Add(
                ScriptPath.Save("Script"),
                XmlUtil.CreateAttribute("passInputDatasetToScript", PassInputDatasetToScript),
                XmlUtil.CreateAttribute("mode", Mode),
                XmlUtil.CreateAttribute("hasSideEffects", HasSideEffects),
                XmlUtil.CreateAttribute("convertStdoutIntoStatusMessages", ConvertStdoutIntoStatusMessages)
            );

            // Selector enums are always written, while their path elements are written only when
            // selected, matching what ReadOverride expects.
            result.Add(XmlUtil.CreateAttribute("workingDirectoryMode", WorkingDirectoryMode));
            if (WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
                result.Add(WorkingDirectory.Save("WorkingDirectory"));

            result.Add(XmlUtil.CreateAttribute("pythonEnvironmentType", this.PythonEnvironmentType));
            if (this.PythonEnvironmentType == PythonEnvironmentType.Venv)
                result.Add(this.VirtualEnvPath.Save("VenvPath"));

            result.Add(
                Arguments.Save("Arguments")
            );

            return result;
        }

        /// <summary>
        /// Copies both conditional paths even when unselected, so a clone keeps the entered values
        /// if its mode is later switched.
        /// </summary>
        public override ActionBase Clone()
        {
            CallPythonAction result = base.Clone<CallPythonAction>();

            result.ScriptPath = ScriptPath.Clone();
            result.PassInputDatasetToScript = PassInputDatasetToScript;
            result.Mode = Mode;
            result.HasSideEffects = HasSideEffects;
            result.PythonEnvironmentType = this.PythonEnvironmentType;
            result.VirtualEnvPath = this.VirtualEnvPath.Clone();
            result.WorkingDirectoryMode = WorkingDirectoryMode;
            result.WorkingDirectory = WorkingDirectory.Clone();
            result.Arguments = Arguments.Clone();
            result.ConvertStdoutIntoStatusMessages = ConvertStdoutIntoStatusMessages;

            return result;
        }

        //Performs the actual documentation generation.
		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			// Builds one sentence: the script reference, an optional note about passing the input
			// dataset, then a clause picked by Mode.
			step.Description.AddText("Execute ");
			ScriptPath.AddToDocumentation(step.Description, "the Python script", String.Empty); 
			step.Description.AddText(" ");
            if(PassInputDatasetToScript)
			    step.Description.AddText("passing the input dataset to the script ");
            // Each mode gets its own closing clause; a mode other than the three listed adds none.
            if(Mode == CallPythonMode.DontReturnAnything)
                step.Description.AddText("and return the process exit code as a value in a new dataset.");
            else if(Mode == CallPythonMode.ReturnOutput)
                step.Description.AddText("and collect the output of the script in a new dataset when the script has execute successfully.");
            else if(Mode == CallPythonMode.CaptureErrorsAndContinue)
                step.Description.AddText("and record errors in a new dataset unless the script executed successfully.");
            if (HasSideEffects)
                step.Description.AddText("This script has side effects ie calling the script will update things outside this application.");

            // A single paragraph holds the environment text and then the working directory text,
            // so both are appended to environmentDesc.
            Paragraph environmentDesc;
            if(this.PythonEnvironmentType == PythonEnvironmentType.Default)
                environmentDesc = step.AddParagraph("Environment will be the default.");
            else {
                environmentDesc = step.AddParagraph("Environment will be as specified at");
                VirtualEnvPath.AddToDocumentation(environmentDesc, "the value of", String.Empty);
            }
            environmentDesc.AddText(" ");

            if(WorkingDirectoryMode == CallPythonWorkingDirectoryMode.CurrentProject){
                environmentDesc.AddText("with working directory being the current Morph project");
            }
            else if(WorkingDirectoryMode == CallPythonWorkingDirectoryMode.PythonScript){
                environmentDesc.AddText("with script located dir as working directory");
            }
            else if(WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other){
                // For Other, the directory's value is added after the environment text without a
                // leading phrase.
                WorkingDirectory.AddToDocumentation(environmentDesc, "the value of", String.Empty);
            }

            environmentDesc.AddText(" ");

            // The arguments paragraph appears only when Arguments has a value.
            if (Arguments.HasValue)
                step.AddParagraph("The arguments provided to the script are: " + Arguments.ToString(String.Empty, ", whose value is", false, String.Empty));

            // Adds a note only when stdout is turned into status messages.
            if(ConvertStdoutIntoStatusMessages){
                step.AddParagraph("The standard output of the process is cunsumed for status message.");
            }
        }
    }
}
