// The Invoke of the Call Python continuation and of its await state (declared in CallPythonActions.cs), which stood
// nowhere: the script runs through the 005 CallPythonDriver with the interpreter of the action's environment (the
// machine's python3, python on Windows, or the python of its virtual environment), its arguments resolved against the
// parameters and the first input, the input dataset on its standard input when it is passed, and its errors captured
// in the capture-errors mode; the script's result then becomes the action's result (RunCallPython).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

internal static partial class CallPythonActions {
    internal sealed partial class CallPythonContinuation {
        public override Ply.Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit) {
            Morph.CSContracts.MetaDataset firstInput = this.Action.FirstInput;
            if (this.Action.PythonEnvironmentType == Morph.CSContracts.PythonEnvironmentType.Venv) {
                string venv = this.Action.VirtualEnvPath.GetAbsolutePathValue(this.Project, this.Parameters, firstInput);
                this.Options.Interpreter = OperatingSystem.IsWindows() ? Path.Combine(venv, "Scripts", "python.exe") : Path.Combine(venv, "bin", "python");
            } else {
                this.Options.Interpreter = OperatingSystem.IsWindows() ? "python" : "python3";
            }
            this.Options.Arguments = this.Action.Arguments.GetTextValue(this.Parameters, firstInput);
            this.Options.StdoutIsStatus = this.ConvertStdoutIntoStatusMessages;
            this.Options.CaptureErrors = this.Action.Mode == Morph.CSContracts.CallPythonMode.CaptureErrorsAndContinue;
            FSharpFunc<bool, FSharpFunc<string, Unit>> statusCallback = this.StatusCallback;
            Action<string> status = line => statusCallback?.Invoke(false).Invoke(line);
            var run = Morph.DataDrivers.Python.CallPythonDriver.RunAsync(this.ScriptPath, this.Options, this.Action.PassInputDatasetToScript ? this.InputFields : null, status, this.Context.CancellationToken);
            TaskAwaiter<(Morph.FSContracts.Field[], string[], string[])> awaiter = run.GetAwaiter();
            return Ply.TplPrimitives.Binder<Morph.Engine.Types.ActionResult>.Await<TaskAwaiter<(Morph.FSContracts.Field[], string[], string[])>, (Morph.FSContracts.Field[], string[], string[])>(ref awaiter, new CallPythonAwaitState(this.Action, this.ScriptPath, awaiter));
        }
    }

    internal sealed partial class CallPythonAwaitState {
        public override Ply.Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit) {
            return RunCallPython(this.Action, this.TargetPath, this.Awaiter.GetResult());
        }
    }
}
