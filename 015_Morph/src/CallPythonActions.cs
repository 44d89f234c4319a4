/*
 * Runs a call-Python action as a Ply task and turns the script's results into an action result.
 * RunCallPythonAsync hands a CallPythonInvocation to Ply's runAsTask. Its Invoke reads the input
 * fields, parameters and project, resolves the absolute script path, and picks and checks the
 * working directory. It then chains a CallPythonContinuation that carries all of that state.
 * RunCallPython shapes a (fields, messages, output items) tuple according to the action's mode.
 * CallPythonAwaitState keeps the action, the target path and an awaiter for that tuple together,
 * and StatusCallbackHolder holds a status callback.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal static partial class CallPythonActions {
    /// <summary>
    /// Builds the result synchronously and wraps it in an already-completed Ply. The messages in
    /// Item2 pass through unchanged in every mode and no warnings are added, so only the field list
    /// depends on the mode.
    /// </summary>
    internal static Ply.Ply<Morph.Engine.Types.ActionResult> RunCallPython(Morph.CSContracts.Actions.CallPythonAction action, string targetPath, (Morph.FSContracts.Field[], string[], string[]) result) {
        int index;
        Morph.FSContracts.Field[] fields;
        Morph.FSContracts.ProtoColumn[] columns;
        string[] messages = result.Item2;
        string[] outputItems;
        Morph.FSContracts.Field[] newFields = result.Item1;
        outputItems = result.Item3;
        Morph.Engine.Types.ActionResult actionResult;
        switch (action.Mode) {
        // Both the returned fields and the output items are dropped; only the messages survive.
        case Morph.CSContracts.CallPythonMode.DontReturnAnything:
            actionResult = new Morph.Engine.Types.ActionResult(Array.Empty<Morph.FSContracts.Field>(), messages, Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
            break;
        case Morph.CSContracts.CallPythonMode.ReturnOutput:
            // An empty field array goes in as the first argument alongside the returned fields,
            // and the sanitized array then goes through the action's NewFields before it becomes
            // the result's fields.
            fields = Morph.DataServices.Sanitizer.sanitizeNewFieldNames(Array.Empty<Morph.FSContracts.Field>(), newFields);
            actionResult = new Morph.Engine.Types.ActionResult(action.NewFields(fields), messages, Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
            break;
        case Morph.CSContracts.CallPythonMode.CaptureErrorsAndContinue:
            // Builds a two-column table where each output item fills column 0 and targetPath is
            // repeated in column 1 on the same row, so both columns always have equal length. For
            // items ["a","b"] and target "p", the rows are (a,p) and (b,p).
            columns = new Morph.FSContracts.ProtoColumn[]
            {
                new Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667709469)),
                new Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667709669))
            };
            // A null item array throws here, before any row is added. An empty array yields two
            // empty columns and so two empty fields.
            if (outputItems == null) {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            index = 0;
            for (; index < outputItems.Length; index++) {
                string item = outputItems[index];
                columns[0].Add(item);
                columns[1].Add(targetPath);
            }
            if (columns == null) {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            // One field per column in column order, so the output-item field always comes before
            // the target-path field.
            fields = new Morph.FSContracts.Field[columns.Length];
            index = 0;
            for (; index < fields.Length; index++) {
                fields[index] = columns[index].ToField();
            }
            actionResult = new Morph.Engine.Types.ActionResult(fields, messages, Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
            break;
        default:
            // Any mode other than the three handled ones throws, so adding a mode requires a new
            // case here.
            throw new Exception(StringLookup.LookupString(-1667709315));
        }
        // Wraps the finished result in a Ply so callers can compose it with the other Ply steps.
        return new Ply.Ply<Morph.Engine.Types.ActionResult>(actionResult);
    }

    [CompilationArgumentCounts(new[] { 1, 1, 1 })]
    internal static Task<Morph.Engine.Types.ActionResult> RunCallPythonAsync(FSharpFunc<bool, FSharpFunc<string, Unit>> statusCallback, Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.CallPythonAction action) {
        // Only the invocation is built here. Path resolution and the working-directory checks run
        // inside its Invoke once runAsTask starts it.
        return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new CallPythonInvocation(statusCallback, context, action));
    }

    [Serializable]
    internal sealed partial class CallPythonContinuation : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        /// <summary>
        /// Carries the state resolved by CallPythonInvocation.Invoke to the next step, so the
        /// script path, parameters and options are not resolved again.
        /// </summary>
        public FSharpFunc<bool, FSharpFunc<string, Unit>> StatusCallback;

        public Morph.Engine.EvaluationContext Context;

        public Morph.CSContracts.Actions.CallPythonAction Action;

        public Morph.FSContracts.Field[] InputFields;

        public Morph.CSContracts.Parameters.ParameterCollection Parameters;

        /// <summary>
        /// When built by Invoke, Cwd has already been set to a directory that was checked to exist.
        /// </summary>
        public Morph.DataDrivers.Python.CallPythonOptions Options;

        public bool ConvertStdoutIntoStatusMessages;

        public Morph.CSContracts.Project Project;

        public string ScriptPath;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CallPythonContinuation(FSharpFunc<bool, FSharpFunc<string, Unit>> statusCallback, Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.CallPythonAction action, Morph.FSContracts.Field[] inputFields, Morph.CSContracts.Parameters.ParameterCollection parameters, Morph.DataDrivers.Python.CallPythonOptions options, bool convertStdoutIntoStatusMessages, Morph.CSContracts.Project project, string scriptPath) {
            this.StatusCallback = statusCallback;
            this.Context = context;
            this.Action = action;
            this.InputFields = inputFields;
            this.Parameters = parameters;
            this.Options = options;
            this.ConvertStdoutIntoStatusMessages = convertStdoutIntoStatusMessages;
            this.Project = project;
            this.ScriptPath = scriptPath;
        }
    }

    [Serializable]
    internal sealed class CallPythonInvocation : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        /// <summary>
        /// Holds the three arguments of RunCallPythonAsync until runAsTask calls Invoke with unit.
        /// </summary>
        public FSharpFunc<bool, FSharpFunc<string, Unit>> StatusCallback;

        public Morph.Engine.EvaluationContext Context;

        public Morph.CSContracts.Actions.CallPythonAction Action;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CallPythonInvocation(FSharpFunc<bool, FSharpFunc<string, Unit>> statusCallback, Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.CallPythonAction action) {
            this.StatusCallback = statusCallback;
            this.Context = context;
            this.Action = action;
        }

        /// <summary>
        /// Resolves everything the script run needs, then fails early with an exception if the
        /// working directory cannot be found.
        /// </summary>
        public override Ply.Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit) {
            string path;
            Morph.DataDrivers.Python.CallPythonOptions options;
            Morph.CSContracts.Parameters.ParameterCollection parameters;
            Morph.CSContracts.Project project;
            string scriptPath;
            string projectFolder;
            Tuple<Morph.FSContracts.Dataset, Morph.FSContracts.Field[], int> properties = this.Action.Properties;
            // Only Item2 of the action's Properties is used, as the input fields; Item1 and Item3
            // are ignored here.
            Morph.FSContracts.Field[] inputFields = properties.Item2;
            parameters = this.Context.Model.Parameters;
            options = new Morph.DataDrivers.Python.CallPythonOptions();
            bool convertStdout = this.Action.ConvertStdoutIntoStatusMessages;
            project = this.Context.Model.Project;
            // The script path is made absolute from the project, the model parameters and the
            // action's first input, and PythonScript mode reuses it below.
            scriptPath = this.Action.ScriptPath.GetAbsolutePathValue(project, parameters, this.Action.FirstInput);
            path = this.Context.Model.Location.ProjectPath;
            string projectDirectory;
            // A null or empty project path gives an empty folder. That only matters in
            // CurrentProject mode, which then throws.
            if (string.IsNullOrEmpty(path)) {
                projectDirectory = string.Empty;
            } else {
                projectDirectory = Path.GetDirectoryName(path);
            }
            projectFolder = projectDirectory;
            Morph.DataDrivers.Python.CallPythonOptions targetOptions = options;
            string workingDirectory;
            switch (this.Action.WorkingDirectoryMode) {
            case Morph.CSContracts.CallPythonWorkingDirectoryMode.CurrentProject:
                if (string.IsNullOrEmpty(projectFolder)) {
                    throw new Exception(StringLookup.LookupString(-1667709218));
                }
                workingDirectory = projectFolder;
                break;
            case Morph.CSContracts.CallPythonWorkingDirectoryMode.PythonScript:
                Morph.DataDrivers.Python.CallPythonOptions savedOptions = targetOptions;
                try {
                    // An exception from GetDirectoryName is replaced by a fixed-message exception,
                    // so the original error text is not kept.
                    path = Path.GetDirectoryName(scriptPath);
                } catch (Exception) {
                    throw new Exception(StringLookup.LookupString(-1667709405));
                }
                targetOptions = savedOptions;
                workingDirectory = path;
                break;
            case Morph.CSContracts.CallPythonWorkingDirectoryMode.Other:
                // The configured directory is resolved the same way as the script path.
                workingDirectory = this.Action.WorkingDirectory.GetAbsolutePathValue(project, parameters, this.Action.FirstInput);
                break;
            default:
                throw new Exception(StringLookup.LookupString(-1667709315));
            }
            // The working directory chosen by the mode is stored as the options' Cwd.
            targetOptions.Cwd = workingDirectory;
            // The directory must already exist; otherwise the exception message is a fixed prefix
            // followed by the directory.
            if (Directory.Exists(options.Cwd)) {
            } else {
                path = StringLookup.LookupString(-1667709047) + options.Cwd;
                throw new Exception(path);
            }
            // Combining with zero runs nothing first and then the continuation, which receives the
            // options with Cwd set and the resolved script path.
            return Ply.TplPrimitives.combine(Ply.TplPrimitives.zero, new CallPythonContinuation(this.StatusCallback, this.Context, this.Action, inputFields, parameters, options, convertStdout, project, scriptPath));
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class StatusCallbackHolder {
        /// <summary>
        /// Holds a status callback that takes a bool and a string.
        /// </summary>
        public FSharpFunc<bool, FSharpFunc<string, Unit>> StatusCallback;

        public StatusCallbackHolder(FSharpFunc<bool, FSharpFunc<string, Unit>> statusCallback) {
            this.StatusCallback = statusCallback;
        }
    }

    [Serializable]
    internal sealed partial class CallPythonAwaitState : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        /// <summary>
        /// Keeps the action and target path alive across the await so RunCallPython can be called
        /// with them once the awaiter's tuple is ready.
        /// </summary>
        public Morph.CSContracts.Actions.CallPythonAction Action;

        public string TargetPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<(Morph.FSContracts.Field[], string[], string[])> Awaiter;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CallPythonAwaitState(Morph.CSContracts.Actions.CallPythonAction action, string targetPath, TaskAwaiter<(Morph.FSContracts.Field[], string[], string[])> awaiter) {
            this.Action = action;
            this.TargetPath = targetPath;
            this.Awaiter = awaiter;
        }
    }
}
