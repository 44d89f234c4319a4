/*
 * Runs external programs or shell commands for the engine's program actions and turns their
 * captured output into table fields. The core runner starts a process, optionally redirects
 * standard output and standard error into two aligned columns, waits for exit while honouring the
 * cancellation token, and can fail on a non-zero exit code. `execute` resolves the program path
 * and working directory once. It then runs the program either once with calculated arguments or
 * once per line of argument text, and can merge the captured outputs. `executeIteratedProgram`
 * evaluates working directory and argument formulas per input row and runs the program once per
 * row without capturing output.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using static Morph.CSContracts.Util.FileSystemUtil;
using static Morph.CSContracts.Util.MorphUtil;
using static Morph.DataServices.DatasetModule;

namespace Morph.Engine {
    internal static class ExternalProgram {
        /// <summary>
        /// Retrieves the language and regional verion of the system
        /// in LCID format (Locale ID).
        /// <remarks>
        /// See this documentation on the LCID number format:
        /// https://msdn.microsoft.com/en-us/library/39cwe7zf(v=vs.110).aspx
        /// </remarks>
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern int GetSystemDefaultLCID();

        /// <summary>
        /// Receives one line of standard output. A null line marks the end of the stream and adds
        /// nothing. Otherwise it stores the line and pads the errors column, so both columns grow
        /// by one entry per line and each row holds a line from exactly one stream.
        /// </summary>
        internal static void output(
            ProtoColumn output,
            ProtoColumn errors,
            DataReceivedEventArgs e,
            Unit _arg1
        ) {
            if (!string.Equals(e.Data, null)) {
                output.Add(e.Data);
                errors.AddNothing();
            }
        }

        /// <summary>
        /// Mirror of `output` for standard error: stores the line in the errors column and pads the
        /// output column to keep row alignment.
        /// </summary>
        internal static void errors(
            ProtoColumn output,
            ProtoColumn errors,
            DataReceivedEventArgs e,
            Unit _arg1
        ) {
            if (!string.Equals(e.Data, null)) {
                errors.Add(e.Data);
                output.AddNothing();
            }
        }

        /// <summary>
        /// Run an external program or script file, perhaps capturing its standard output
        /// and standard error.
        /// </summary>
        internal static FSharpOption<Field[]> runExternalProgram(
            string programName,
            string arguments,
            string workingDirectory,
            bool haltIfExitCodeIsNotZero,
            bool captureOutput,
            EvaluationContext executionContext
        ) {
            // Only the wait for exit observes this token; the process start and the output reading
            // do not.
            var token = executionContext.CancellationToken;
            var proc = new Process();

            // The two columns are filled by the event handlers below and become the fields
            // returned when output is captured.
            var output = new ProtoColumn("output");
            var errors = new ProtoColumn("errors");
            // Output and error events can be raised on different threads. Without this shared
            // lock, the add and its paired pad from one stream could interleave with the other
            // stream's and misalign the rows.
            var _lock = new object();
            var output_handler = FSharpFunc<DataReceivedEventArgs, Unit>.FromConverter(x => {
                lock (_lock) {
                    ExternalProgram.output(output, errors, x, null);
                }
                return null;
            });
            var erro_handler = FSharpFunc<DataReceivedEventArgs, Unit>.FromConverter(x => {
                lock (_lock) {
                    ExternalProgram.errors(output, errors, x, null);
                }
                return null;
            });

            // A blank program name runs the arguments as a command line through cmd.exe. For
            // example, program "" with arguments "dir /b" starts cmd.exe with "/C dir /b".
            var arguments_ = string.IsNullOrWhiteSpace(programName)
                ? new Tuple<string, string>("cmd.exe", string.Concat("/C ", arguments))
                : new Tuple<string, string>(programName, arguments);

            var programName_ = arguments_.Item1;
            var arguments_1 = arguments_.Item2;

            proc.StartInfo.FileName = programName_;
            proc.StartInfo.Arguments = arguments_1;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            // With no explicit working directory, the folder of the project file is used. If there
            // is no project path, the empty string leaves the choice to the process start
            // defaults.
            if (string.IsNullOrEmpty(workingDirectory)) {
                var projectPath = executionContext.Model.Location.ProjectPath;
                proc.StartInfo.WorkingDirectory =
                    string.IsNullOrEmpty(projectPath)
                        ? string.Empty
                        : Path.GetDirectoryName(projectPath);
            } else {
                // An explicit folder is passed through CheckFolder before being assigned.
                CheckFolder(workingDirectory, true);
                proc.StartInfo.WorkingDirectory = workingDirectory;
            }

            if (captureOutput) {
                // Redirected streams are decoded with the OEM code page of the system default
                // locale, the code page console programs commonly write with. A decoding mismatch
                // would garble non-ASCII characters.
                var systemDefaultCulture = GetSystemDefaultLCID();
                var cultureInfo = CultureInfo.GetCultureInfo(systemDefaultCulture);

                var OEMCodepage = cultureInfo.TextInfo.OEMCodePage;
                var encoding = Encoding.GetEncoding(OEMCodepage);

                // Redirection and `EnableRaisingEvents` are set only when capturing. Without
                // capture, the child writes to inherited streams and the columns stay empty.
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.EnableRaisingEvents = true;
                proc.StartInfo.StandardOutputEncoding = encoding;
                proc.StartInfo.StandardErrorEncoding = encoding;
                // Builds an F# event over `OutputDataReceived` and subscribes `output_handler` to
                // it. In effect, each stdout line raised by the process is forwarded to
                // `output_handler` with the process as sender.
                CommonExtensions.AddToObservable<DataReceivedEventArgs>(
                    RuntimeHelpers.CreateEvent<DataReceivedEventHandler, DataReceivedEventArgs>(
                        FSharpFunc<DataReceivedEventHandler, Unit>
                        .FromConverter(x => { proc.OutputDataReceived += x; return null; })
                        ,
                        FSharpFunc<DataReceivedEventHandler, Unit>
                        .FromConverter(x => { proc.OutputDataReceived -= x; return null; })
                        ,
                        FSharpFunc<FSharpFunc<object, FSharpFunc<DataReceivedEventArgs, Unit>>, DataReceivedEventHandler>
                        .FromConverter(
                            callback => new DataReceivedEventHandler(
                                                delegate (object sender, DataReceivedEventArgs e) {
                                                    // Adapts the .NET delegate signature to the curried
                                                    // F# callback.
                                                    FSharpFunc<object, DataReceivedEventArgs>
                                                        .InvokeFast<Unit>(callback, sender, e);
                                                })
                        )
                    ),
                    output_handler
                );

                // Same wiring for `ErrorDataReceived`, forwarding each stderr line to
                // `erro_handler`.
                CommonExtensions.AddToObservable<DataReceivedEventArgs>(
                    RuntimeHelpers.CreateEvent<DataReceivedEventHandler, DataReceivedEventArgs>(
                        FSharpFunc<DataReceivedEventHandler, Unit>
                        .FromConverter(x => { proc.ErrorDataReceived += x; return null; })
                        ,
                        FSharpFunc<DataReceivedEventHandler, Unit>
                        .FromConverter(x => { proc.ErrorDataReceived -= x; return null; })
                        ,
                        FSharpFunc<FSharpFunc<object, FSharpFunc<DataReceivedEventArgs, Unit>>, DataReceivedEventHandler>
                        .FromConverter(
                            callback => new DataReceivedEventHandler(
                                                delegate (object sender, DataReceivedEventArgs e) {
                                                    FSharpFunc<object, DataReceivedEventArgs>
                                                        .InvokeFast<Unit>(callback, sender, e);
                                                })
                        )
                    ),
                    erro_handler
                );
            }

            // A false return from `Start` is turned into an exception so it takes the same path as
            // a thrown start failure. Both are rewrapped with a user-facing message, keeping the
            // cause as the inner exception.
            try {
                if (!proc.Start()) {
                    throw new Exception("error running program");
                }
            } catch (Exception ex) {
                // The message depends on whether cmd.exe was used in place of a named program.
                var text = string.IsNullOrWhiteSpace(programName)
                    ? "Unable to start command prompt. Please retry using the environment variable $(comspec)."
                    : PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                        new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(
                            "Unable to start program '%s'.")
                    ).Invoke(programName_);

                throw new Exception(text, ex);
            }

            // Asynchronous line reading can only begin after `Start` and only on redirected
            // streams, hence the same `captureOutput` guard. Line events start arriving only after
            // these calls.
            if(captureOutput) {
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
            }

            // Waiting inside a task lets `Wait(token)` end with `OperationCanceledException` when
            // the token is cancelled. In that case the code below, including reading `ExitCode`,
            // is not reached.
            Task.Run(
                    delegate () {
                        proc.WaitForExit();
                    }
                ).Wait(token);

            var exitCode = proc.ExitCode;

            // A non-zero exit only raises when the action asks to halt; otherwise the captured
            // output is returned as usual.
            if (haltIfExitCodeIsNotZero && exitCode != 0) {
                var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>>(
                    new PrintfFormat<FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>, Unit, string, string, Tuple<int, string, string, string>>(
                        "ERROR in call to external program with exit code %i\r\n\r\nrun: %s %s in the folder: %s"
                    )
                );
                // Fills the four placeholders in order: exit code, program, arguments, folder. The
                // folder shown is the `workingDirectory` argument as passed, so it is empty when
                // the project folder default was used.
                var text = FSharpFunc<int, string>.InvokeFast<string, string, string>(format, exitCode, programName_, arguments_1, workingDirectory);

                throw new Exception(text);
            }

            // `Some` with the output and errors fields when capturing, otherwise null, which is F#
            // `None`.
            return
                captureOutput
                ? FSharpOption<Field[]>.Some(new Field[] { output.ToField(), errors.ToField() })
                : null
                ;
        }

        /// <summary>
        /// Run an external program or script file, perhaps capturing its standard output
        /// and standard error.
        /// </summary>
        internal static FSharpOption<Field[]> runExternalProgram(
            EvaluationContext executionContext,
            RunProgramAction tran,
            string programName,
            string workingDirectory,
            string row
        ) =>
            runExternalProgram(
                programName,
                row,
                workingDirectory,
                haltIfExitCodeIsNotZero: tran.HaltIfExitCodeIsNotZero,
                captureOutput: tran.CaptureOutput,
                executionContext
            );

        /// <summary>
        /// Runs a program action. The program path and working directory are computed once.
        /// Arguments come either from one calculated formula, giving a single run, or from
        /// parameter-substituted text, giving one run per line. With capture, the result is the
        /// run's fields or the merged fields of all runs; without capture, it is the action's
        /// declared output fields.
        /// </summary>
        internal static Field[] execute(
            EvaluationContext executionContext,
            RunProgramAction tran
        ) {
            // `Item2` of the action's properties holds the output fields returned when nothing is
            // captured.
            var propertiesOfThisAction = tran.Properties;
            var outputFields = propertiesOfThisAction.Item2;

            var model = executionContext.currentLocation;
            ParameterCollection parameters = model.parameters;
            var transformationErrors = new List<string>();

            // The program path is resolved against the current data sources and parameters before
            // any run, so every run uses the same path.
            var finalProgramPath = MorphUtil.GetTypifiedPathValue(
                tran.ProgramPath,
                model.dataSources,
                parameters,
                true,
                tran.FirstInput
            );

            //R1: evaluate the working directory
            var tupledArg_1 = TypifiedExpression.evaluateOrFail(
                                    tran,
                                    tran.WorkingDirectory,
                                    model
                                );

            // Warnings from evaluating the working directory are gathered here together with the
            // formula warnings added later.
            transformationErrors.AddRange(tupledArg_1.Item2);

            var finalWorkingDirectory = tupledArg_1.Item1;

            // Wraps one run per argument line so that `Choose` can map lines to optional field
            // arrays.
            FSharpFunc<string, FSharpOption<Field[]>> fncEvalRunProgramOnRow =
                FSharpFunc<string, FSharpOption<Field[]>>.FromConverter(row =>
                    runExternalProgram(
                        executionContext,
                        tran,
                        finalProgramPath,
                        finalWorkingDirectory,
                        row
                    ));

            // Calculated arguments are a single formula evaluated once against the model, not per
            // line or per row.
            if (tran.UseCalculatedArguments) {
                var tupledArg = Expressions.Formula.parseGlobalWithWarnings(
                                        tran,
                                        model,
                                        tran.Arguments
                                    );

                var semanticWarningsArguments = tupledArg.Item2;

                var globalFormulaArguments = tupledArg.Item1;

                transformationErrors.AddRange(semanticWarningsArguments);

                // The formula's cell content is used as the whole argument string for a single
                // run.
                var evaluatedArguments = globalFormulaArguments.Execute();

                var runProgramResultSet = runExternalProgram(
                                                executionContext,
                                                tran,
                                                finalProgramPath,
                                                finalWorkingDirectory,
                                                evaluatedArguments.Content
                                            );

                // With capture, the run's fields are returned; `empty.Fields` stands in for a
                // `None` result.
                if (tran.CaptureOutput) {
                    return
                        runProgramResultSet == null
                        ? empty.Fields
                        : runProgramResultSet.Value
                        ;
                }

                // Without capture, the declared output fields are returned unchanged.
                return outputFields;
            }

            // After parameters are inserted, each line is a separate run. Lines split only on
            // "\r\n" (the line break the desktop saves), so a blank line still runs the program with
            // empty arguments. Text "a\r\nb" gives two runs.
            string[] lines = (parameters.InsertInText(tran.Arguments, true, null)).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // `Choose` is lazy: no program runs until the sequence is enumerated by `appendMany`
            // or `Iterate` below. Runs that yield `None` are dropped.
            var choosenResults = SeqModule.Choose(fncEvalRunProgramOnRow, lines);

            if (tran.CaptureOutput) {
                // Enumerating the sequence runs each line in order and appends the output/errors
                // fields of all runs. For example, two lines with three and two captured lines
                // give columns of five rows.
                var fieldsFromTheOutputTable =
                    DatasetModule.appendMany(executionContext.CancellationToken, choosenResults);

                // A null merge result means no field structure could be derived from the runs, and
                // this is reported as an error.
                if (fieldsFromTheOutputTable == null) {
                    throw new ArgumentNullException(
                                "The call to external program does not conform to the specification." + Environment.NewLine +
                                "Cannot determine field structure of output.");
                }

                // Re-creates each merged field under this action through `NewField`, keeping its
                // name and column.
                var resultFields = new Field[fieldsFromTheOutputTable.Length];
                for (int j = 0; j < resultFields.Length; j++) {
                    var field = fieldsFromTheOutputTable[j];
                    resultFields[j] = tran.NewField(field.Name, field.Column, null, null, null);
                }

                return resultFields;
            }

            // The no-op iteration forces the lazy sequence so that every line actually runs when
            // output is not captured.
            SeqModule.Iterate(FSharpFunc<Field[], Unit>.FromConverter(x => null), choosenResults);
            return outputFields;
        }

        /// <summary>
        /// Runs the program once per input row. The working directory and arguments are evaluated
        /// from formulas for that row, and output is never captured. It returns the declared output
        /// fields with any formula warnings as errors.
        /// </summary>
        internal static ActionResult executeIteratedProgram(
            EvaluationContext executionContext,
            IterateProgramAction tran
        ) {
            // The properties tuple supplies the input structure formulas are built against, the
            // output fields, and the number of rows to run.
            var propertiesOfThisAction = tran.Properties;
            var inputStructure = propertiesOfThisAction.Item1;
            var outputFields = propertiesOfThisAction.Item2;
            var linesToRun = propertiesOfThisAction.Item3;

            var model = executionContext.currentLocation;
            var token = executionContext.CancellationToken;

            var transformationErrors = new List<string>();

            // The program path is resolved once and shared by all iterations.
            var finalProgramPath = MorphUtil.GetTypifiedPathValue(
                tran.ProgramPath,
                model.dataSources,
                model.parameters,
                true,
                tran.FirstInput
            );

            //R1: build the working directory formula
            var tupledArg_1 = TypifiedExpression.toFormula(
                                        tran,
                                        inputStructure,
                                        model,
                                        tran.WorkingDirectory
                                    );

            var semanticWarningsWorkingPath = tupledArg_1.Item2;
            var workingPathFormula = tupledArg_1.Item1;
            transformationErrors.AddRange(semanticWarningsWorkingPath);

            //R2: parse the arguments expression
            var argumentsExpression = tran.Arguments;

            // The arguments are parsed as a row formula so that each iteration can evaluate them
            // for its own row index.
            var tupledArgArgument = Expressions.Formula.parseWithWarnings(
                                                tran,
                                                inputStructure,
                                                model,
                                                argumentsExpression
                                            );

            var semanticWarningsArguments = tupledArgArgument.Item2;
            var argumentsFormula = tupledArgArgument.Item1;
            transformationErrors.AddRange(semanticWarningsArguments);

            //R3: repeat the iterations until completed
            FSharpFunc<int, Unit> iteratorLambda =
                FSharpFunc<int, Unit>.FromConverter(i => {
                    // The progress counter is shared through the current location, so it is
                    // incremented under its own lock before the new value is reported.
                    var progress = executionContext.currentLocation.progress;
                    int progressValue;
                    lock (progress) {
                        progressValue = ++progress.contents;
                    }
                    executionContext.raiseProgress(progressValue);

                    // Cancellation is checked before each run, so a cancelled token stops the loop
                    // before the next program starts.
                    token.ThrowIfCancellationRequested();

                    var actionNumber = i;
                    // Only text or number results are accepted as a folder; any other cell kind
                    // stops the whole action with the iteration index and the cell content.
                    var evaluatedWorkingDirectory = workingPathFormula.Execute(actionNumber, inputStructure);
                    string evaluatedWorkingDirectoryAsText = null;

                    switch (evaluatedWorkingDirectory.Tag) {
                        case Cell.Tags.Text:
                        case Cell.Tags.Number:
                            evaluatedWorkingDirectoryAsText = evaluatedWorkingDirectory.Content;
                            break;
                        default:
                            var format = PrintfModule
                                                .PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(
                                                    new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>(
                                                        "Cannot determine the working directory of the program in iteration %i: %s"
                                                    )
                                                );
                            var message = FSharpFunc<int, string>.InvokeFast<string>(format, actionNumber, evaluatedWorkingDirectory.Content);

                            throw new Exception(message);
                    }


                    // Arguments also accept boolean results, using the cell content as text; other
                    // kinds raise an exception naming the iteration.
                    var evaluatedArguments = argumentsFormula.Execute(actionNumber, inputStructure);
                    string argumentsAsText = null;
                    switch (evaluatedArguments.Tag) {
                        case Cell.Tags.Text:
                        case Cell.Tags.Number:
                        case Cell.Tags.Boolean:
                            argumentsAsText = evaluatedArguments.Content;
                            break;
                        default:
                            var format = PrintfModule
                                                .PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(
                                                    new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>(
                                                        "Cannot determine the arguments of the program in iteration %i: %s"
                                                    )
                                                );
                            var message = FSharpFunc<int, string>.InvokeFast<string>(format, actionNumber, evaluatedArguments.Content);

                            throw new Exception(message);
                    }

                    // Each row runs without capture. A non-zero exit raises only when the action
                    // asks to halt.
                    ExternalProgram.runExternalProgram(
                                    finalProgramPath,
                                    argumentsAsText,
                                    evaluatedWorkingDirectoryAsText,
                                    tran.HaltIfExitCodeIsNotZero,
                                    false,
                                    executionContext
                                );
                    return null;
                });

            // Before the loop starts, progress is reported as the current counter plus the number
            // of rows to run. Each iteration afterwards reports its own incremented counter.
            executionContext.raiseProgress(executionContext.currentLocation.progress.contents + linesToRun);

            // `Initialize` with identity yields row indexes 0 to `linesToRun` minus 1; for
            // example, 3 gives runs for rows 0, 1 and 2, in order.
            SeqModule.Iterate(iteratorLambda, SeqModule.Initialize(linesToRun, FSharpFunc<int, int>.FromConverter(x => x)));

            // The collected formula warnings are returned as errors, with an empty warning list.
            return new ActionResult(
                outputFields,
                transformationErrors.ToArray(),
                new Warning[0],
                null
            );
        }
    }
}
