/*
 * Runs network actions for the engine. DownloadFile evaluates the action's URL expression,
 * resolves the target path, picks one of two driver download methods by URL prefix and blocks
 * until the download ends. RunFileTransfer passes a RunFileTransferClosure, built from the
 * evaluation context and action, to the Ply task runner and returns the resulting task. The nested
 * FSharpFunc classes carry state between steps: the action, project, cancellation token, SSH
 * driver and an SFTP command, or a pending task awaiter. ParameterNameFunctions supplies function
 * objects that filter parameters by name, select names and wrap curried string functions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.FileTransfer;
using Morph.DataDrivers.Network;
using Util = Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class NetworkActionRunners
{
    /// <summary>
    /// Marks the two parameters as separate curried argument groups for F# callers.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static ActionResult DownloadFile(EvaluationContext ec, DownloadFileAction a)
    {
        // The evaluation yields the URL text plus the parameter resolution strings, which are
        // returned unchanged in the action result.
        Tuple<string, string[]> tuple = ExpressionCompiler.EvaluateExpression(a, a.Url, ec.Model);
        string[] parameterResolutionString = tuple.Item2;
        string url = tuple.Item1;

        string fileName;
        // Wildcards are allowed here, and the first input is passed along so the path can take
        // values from it.
        fileName = Util.MorphUtil.GetTypifiedPathValue(a.FileName, a.Project, a.Module.Parameters, wildcardsAllowed: true, firstInput: a.FirstInput);
        // Holds the user name and password as an F# option; null is how F# represents None.
        FSharpOption<Tuple<string, string>> credentials;
        if (a.UseCredentials)
        {
            string userName;
            userName = a.UserName;
            string password;
            password = a.Password;
            credentials = new FSharpOption<Tuple<string, string>>(new Tuple<string, string>(userName, password));
        }
        else
        {
            credentials = null;
        }

        DownloadFileDriver driver;
        // The driver gets the run session's cookie container and the optional credentials.
        driver = new DownloadFileDriver(ec.RunSessionConfig.CookieContainer, credentials);
        string lower;
        // Lowercasing with the invariant culture makes the prefix test ignore case and not depend
        // on the current culture.
        lower = url.ToLowerInvariant();
        // A URL that starts with either looked-up prefix goes through the asynchronous
        // HttpDownload. Any other URL goes through the blocking WebDownload. Both receive the same
        // path, file-exists option and cancellation token.
        if (lower.StartsWith(StringLookup.LookupString(-1667717418)) || lower.StartsWith(StringLookup.LookupString(-1667717440)))
        {
            FSharpAsync<Unit> download;
            download = FSharpAsync.AwaitTask(driver.HttpDownload(url, fileName, a.FileExistsOption, ec.CancellationToken));
            // A timeout of -1 means no timeout, so this call blocks until the download finishes,
            // fails or is cancelled through the context's token.
            FSharpAsync.RunSynchronously(download, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(ec.CancellationToken));
        }
        else
        {
            driver.WebDownload(url, fileName, a.FileExistsOption, ec.CancellationToken);
        }

        // Downloading doesn't change the data, so the first input's dataset fields pass through as
        // the output fields, with no warnings and a null final argument.
        return new ActionResult(a.FirstInput.Dataset.Fields, parameterResolutionString, new Warning[0], null);
    }

    /// <summary>
    /// Builds an already completed Ply result holding the fields reformatted by the action. It has
    /// no parameter resolution strings and no warnings.
    /// </summary>
    internal static Ply.Ply<ActionResult> FormatTransferFields(FileTransferAction a, Field[] v)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(a.NewFieldsWithFormat(v), new string[0], new Warning[0], null));
    }

    /// <summary>
    /// Gives exactly the same result as FormatTransferFields; nothing here waits on anything.
    /// </summary>
    internal static Ply.Ply<ActionResult> FormatTransferFieldsAsync(FileTransferAction a, Field[] v)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(a.NewFieldsWithFormat(v), new string[0], new Warning[0], null));
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Task<ActionResult> RunFileTransfer(EvaluationContext ec, FileTransferAction a)
    {
        Task<ActionResult> builder;
        // runAsTask runs the Ply computation held by the closure and returns it as a Task, so
        // callers can await the transfer result.
        builder = Ply.TplPrimitives.runAsTask<ActionResult>(new NetworkActionRunners.RunFileTransferClosure(ec, a));
        return builder;
    }

    [Serializable]
    internal sealed partial class SftpListFilesClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds everything the SFTP list-files step needs: the action, its project, the
        /// cancellation token, the SSH driver and the list-files command.
        /// </summary>
        public FileTransferAction Action;

        public Project Project;

        public CancellationToken CancelToken;

        public SshFileTransferCommandDriver SshDriver;

        public FileTransferCommandSftpListFiles ListFilesCommand;

        [DebuggerNonUserCode]
        internal SftpListFilesClosure(FileTransferAction a, Project projectConfiguration2, CancellationToken morphCancellationToken, SshFileTransferCommandDriver driver, FileTransferCommandSftpListFiles sftpListFilesCommand)
        {
            this.Action = a;
            this.Project = projectConfiguration2;
            this.CancelToken = morphCancellationToken;
            this.SshDriver = driver;
            this.ListFilesCommand = sftpListFilesCommand;
        }
    }

    [Serializable]
    internal sealed partial class FileTransferAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the action together with the awaiter of a task that returns no value, so the step
        /// can resume once that task completes.
        /// </summary>
        public FileTransferAction Action;

        /// <summary>
        /// Hidden from the debugger's variable views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCodeAttribute]
        internal FileTransferAwaitState(FileTransferAction a, TaskAwaiter awaiter)
        {
            this.Action = a;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class SftpDeleteFileClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the same state as SftpListFilesClosure, but with a delete-file command in place of
        /// the list-files command.
        /// </summary>
        public FileTransferAction Action;

        public Project Project;

        public CancellationToken CancelToken;

        public SshFileTransferCommandDriver SshDriver;

        public FileTransferCommandSftpDeleteFile DeleteFileCommand;

        [DebuggerNonUserCodeAttribute]
        internal SftpDeleteFileClosure(FileTransferAction a, Project projectConfiguration2, CancellationToken morphCancellationToken, SshFileTransferCommandDriver driver, FileTransferCommandSftpDeleteFile sftpDeleteFilesCommand)
        {
            this.Action = a;
            this.Project = projectConfiguration2;
            this.CancelToken = morphCancellationToken;
            this.SshDriver = driver;
            this.DeleteFileCommand = sftpDeleteFilesCommand;
        }
    }

    [Serializable]
    internal sealed partial class FileTransferClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the action, project, cancellation token and SSH driver, with no SFTP command
        /// object.
        /// </summary>
        public FileTransferAction Action;

        public Project Project;

        public CancellationToken CancelToken;

        public SshFileTransferCommandDriver SshDriver;

        [DebuggerNonUserCodeAttribute]
        internal FileTransferClosure(FileTransferAction a, Project projectConfiguration2, CancellationToken morphCancellationToken, SshFileTransferCommandDriver driver)
        {
            this.Action = a;
            this.Project = projectConfiguration2;
            this.CancelToken = morphCancellationToken;
            this.SshDriver = driver;
        }
    }

    [Serializable]
    internal sealed partial class ListFieldsAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Pairs the action with an awaiter for a task that yields a Field array.
        /// </summary>
        public FileTransferAction Action;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> FieldsAwaiter;

        [DebuggerNonUserCodeAttribute]
        internal ListFieldsAwaitState(FileTransferAction a, TaskAwaiter<Field[]> awaiter)
        {
            this.Action = a;
            this.FieldsAwaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class RunFileTransferClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// The state that RunFileTransfer passes to runAsTask: the evaluation context and the
        /// file-transfer action.
        /// </summary>
        public EvaluationContext Context;

        public FileTransferAction Action;

        [DebuggerNonUserCodeAttribute]
        internal RunFileTransferClosure(EvaluationContext ec, FileTransferAction a)
        {
            this.Context = ec;
            this.Action = a;
        }
    }

    [Serializable]
    internal sealed partial class ListNamesAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Pairs the action with an awaiter for a task that yields a string array of names.
        /// </summary>
        public FileTransferAction Action;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<string[]> NamesAwaiter;

        [DebuggerNonUserCodeAttribute]
        internal ListNamesAwaitState(FileTransferAction a, TaskAwaiter<string[]> awaiter)
        {
            this.Action = a;
            this.NamesAwaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ResultAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds only an awaiter whose task already yields the final ActionResult, so it needs no
        /// action reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<ActionResult> ResultAwaiter;

        [DebuggerNonUserCodeAttribute]
        internal ResultAwaitState(TaskAwaiter<ActionResult> awaiter)
        {
            this.ResultAwaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FormatFieldsAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Pairs the action with an awaiter for a task that yields fields, as FormatTransferFields
        /// and FormatTransferFieldsAsync take fields and the action.
        /// </summary>
        public FileTransferAction Action;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> FieldsAwaiter;

        [DebuggerNonUserCodeAttribute]
        internal FormatFieldsAwaitState(FileTransferAction a, TaskAwaiter<Field[]> awaiter)
        {
            this.Action = a;
            this.FieldsAwaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class SftpListFoldersClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the same state as SftpListFilesClosure, but with a list-folders command.
        /// </summary>
        public FileTransferAction Action;

        public Project Project;

        public CancellationToken CancelToken;

        public SshFileTransferCommandDriver SshDriver;

        public FileTransferCommandSftpListFolders ListFoldersCommand;

        [DebuggerNonUserCodeAttribute]
        internal SftpListFoldersClosure(FileTransferAction a, Project projectConfiguration2, CancellationToken morphCancellationToken, SshFileTransferCommandDriver driver, FileTransferCommandSftpListFolders sftpListFoldersCommand)
        {
            this.Action = a;
            this.Project = projectConfiguration2;
            this.CancelToken = morphCancellationToken;
            this.SshDriver = driver;
            this.ListFoldersCommand = sftpListFoldersCommand;
        }
    }
}

/// <summary>
/// Small FSharpFunc implementations that F# collection functions can take as predicates and mappers
/// over parameters and strings.
/// </summary>
internal static class ParameterNameFunctions
{
    [Serializable]
    internal sealed class ExcludeNamedParameterPredicate : FSharpFunc<ParameterBase, bool>
    {
        /// <summary>
        /// The names to exclude. FSharpSet membership uses ordinal string comparison, so matching
        /// is case-sensitive.
        /// </summary>
        public FSharpSet<string> NameSet;

        [DebuggerNonUserCodeAttribute]
        internal ExcludeNamedParameterPredicate(FSharpSet<string> nameSet)
        {
            this.NameSet = nameSet;
        }

        public override bool Invoke(ParameterBase v)
        {
            // Keeps only parameters that are not calculated and whose name is not in the set. For
            // the set {"A"}: an uncalculated "A" gives false, a calculated "B" gives false, and an
            // uncalculated "B" gives true.
            return !v.IsCalculated && !SetModule.Contains<string>(v.Name, this.NameSet);
        }
    }

    [Serializable]
    internal sealed class ChainedStringFunction : FSharpFunc<string, string>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Inner;

        [DebuggerNonUserCodeAttribute]
        internal ChainedStringFunction(FSharpFunc<string, string> inner)
        {
            this.Inner = inner;
        }

        /// <summary>
        /// Passes the argument straight to the wrapped function and returns its result unchanged.
        /// </summary>
        public override string Invoke(string v)
        {
            return this.Inner.Invoke(v);
        }
    }

    [Serializable]
    internal sealed class CurriedStringMapper : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> Inner;

        [DebuggerNonUserCodeAttribute]
        internal CurriedStringMapper(FSharpFunc<string, FSharpFunc<string, string>> inner)
        {
            this.Inner = inner;
        }

        /// <summary>
        /// Applies the wrapped curried function to the first string and wraps the partly applied
        /// result. Invoke(x).Invoke(y) therefore gives the same as Inner.Invoke(x).Invoke(y).
        /// </summary>
        public override FSharpFunc<string, string> Invoke(string v)
        {
            FSharpFunc<string, string> arg10 = this.Inner.Invoke(v);
            return new ParameterNameFunctions.ChainedStringFunction(arg10);
        }
    }

    [Serializable]
    internal sealed class ParameterNameSelector : FSharpFunc<ParameterBase, string>
    {
        [DebuggerNonUserCodeAttribute]
        internal ParameterNameSelector()
        {
        }

        /// <summary>
        /// The selector keeps no state, so one shared instance serves every caller.
        /// </summary>
        internal static readonly ParameterNameFunctions.ParameterNameSelector Instance = new ParameterNameFunctions.ParameterNameSelector();

        /// <summary>
        /// Maps a parameter to its name, for example to project parameter lists onto name lists.
        /// </summary>
        public override string Invoke(ParameterBase v)
        {
            return v.Name;
        }
    }

    [Serializable]
    internal sealed class CurriedStringFunctionWrapper : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, FSharpFunc<string, string>> Inner;

        [DebuggerNonUserCodeAttribute]
        internal CurriedStringFunctionWrapper(FSharpFunc<string, FSharpFunc<string, string>> inner)
        {
            this.Inner = inner;
        }

        /// <summary>
        /// Works like CurriedStringMapper, but wraps the partly applied function in
        /// ChainedStringMapper instead.
        /// </summary>
        public override FSharpFunc<string, string> Invoke(string v)
        {
            FSharpFunc<string, string> arg10 = this.Inner.Invoke(v);
            return new ParameterNameFunctions.ChainedStringMapper(arg10);
        }
    }

    [Serializable]
    internal sealed class ChainedStringMapper : FSharpFunc<string, string>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Inner;

        [DebuggerNonUserCodeAttribute]
        internal ChainedStringMapper(FSharpFunc<string, string> inner)
        {
            this.Inner = inner;
        }

        /// <summary>
        /// Forwards to the wrapped function; the result matches calling Inner directly.
        /// </summary>
        public override string Invoke(string v)
        {
            return this.Inner.Invoke(v);
        }
    }

    [Serializable]
    internal sealed class ParameterNameEquals : FSharpFunc<ParameterBase, bool>
    {
        public string Name;

        [DebuggerNonUserCodeAttribute]
        internal ParameterNameEquals(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The static string.Equals compares ordinally and is case-sensitive, so "Name" and "name"
        /// don't match, while two null names do.
        /// </summary>
        public override bool Invoke(ParameterBase v)
        {
            return string.Equals(v.Name, this.Name);
        }
    }

    [Serializable]
    internal sealed class ParameterNameMatches : FSharpFunc<ParameterBase, bool>
    {
        public string Name;

        [DebuggerNonUserCodeAttribute]
        internal ParameterNameMatches(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Applies the same exact, case-sensitive test as ParameterNameEquals.
        /// </summary>
        public override bool Invoke(ParameterBase v)
        {
            return string.Equals(v.Name, this.Name);
        }
    }
}
