/*
 * Runs two network actions: a blocking file download and an asynchronous file transfer. The
 * download evaluates the URL expression and resolves the target path. It builds a driver with the
 * run session's cookie container and optional credentials, then picks the HTTP or web download by
 * the URL's lowercased prefix. The transfer hands a bex closure to Ply's task runner. The
 * remaining classes are closures that hold either the transfer's action, project, token, SFTP
 * driver and command, or an awaiter for a pending step's fields, file names or completion.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions.ExchangeServer;
using Morph.CSContracts.Commands;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.DataDrivers.Network;
using Morph.DataDrivers.WebAPI;
using Morph.DataDrivers.FileSystem;
using Morph.Engine.Types;
using Morph.Engine.WebAPI;
using Morph.DataDrivers.FileTransfer;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.ApiConnector;
using MailKit;

namespace Morph.Engine
{
	[CompilationMapping(SourceConstructFlags.Module)]
	static partial class Network
    {
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static ActionResult dva(EvaluationContext context, DownloadFileAction action)
		{
			// evaluateOrFail returns a pair: Item1 is the evaluated URL string and Item2 the field
			// logs, which are passed unchanged into the returned ActionResult.
			var inputData = TypifiedExpression.evaluateOrFail(action, action.Url, context.Model);
			var iPath = inputData.Item1;
			var fieldLogs = inputData.Item2;
			// The destination path is resolved from the action's FileName against the project and
			// the module's parameters, with the action's first input also supplied.
			var pPath = Morph.CSContracts.Util.MorphUtil.GetTypifiedPathValue(action.FileName, action.Project, action.Module.Parameters, true, action.FirstInput);
			FSharpOption<Tuple<string, string>> credentials;
            // The user name and password are wrapped as Some only when UseCredentials is set; the
            // null in the other branch is how F# represents None.
            if (action.UseCredentials)
            {
                string userName = action.UserName;
                string password = action.Password;
                credentials = FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(userName, password));
            }
            else
            {
                credentials = null;
            }
			// The driver gets the run session's cookie container, so cookies come from the same
			// RunSessionConfig as the rest of the run.
			var downloadUrlDriver = new DownloadFileDriver((context.RunSessionConfig.CookieContainer), credentials);

            // The lowercased copy is used only for the prefix test, which makes the test
            // case-insensitive; the original iPath is what the driver receives.
            string lowerUri = iPath.ToLowerInvariant();
            // When the URL starts with either fp.cja value, HttpDownload's task is awaited through
            // FSharpAsync and run synchronously with a timeout of -1, meaning no timeout, and the
            // context's cancellation token; any other URL goes to WebDownload with the same path,
            // file-exists option and token.
            if (lowerUri.StartsWith(fp.cja(-1604472197)) || lowerUri.StartsWith(fp.cja(-1604472215)))
                FSharpAsync.RunSynchronously<Unit>(FSharpAsync.AwaitTask(downloadUrlDriver.HttpDownload(iPath, pPath, action.FileExistsOption, context.CancellationToken)), FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
            else
                downloadUrlDriver.WebDownload(iPath, pPath, action.FileExistsOption, context.CancellationToken); 
			// The first input's fields are returned as they are, with the evaluated field logs, an
			// empty warning array and null as the last argument.
			return new ActionResult(action.FirstInput.Dataset.Fields, fieldLogs, new Warning[0], null);
		}

		/// <summary>
		/// Wraps the transfer's result fields, formatted by the action through NewFieldsWithFormat,
		/// in a completed Ply with empty logs and warnings; dvb builds the same result.
		/// </summary>
		internal static Ply.Ply<ActionResult> dva(FileTransferAction action, Field[] resultFields)
		{
			return new Ply.Ply<ActionResult>(new ActionResult(action.NewFieldsWithFormat(resultFields), new string[0], new CSContracts.Errors.Warning[0], null));
		}

		internal static Ply.Ply<ActionResult> dvb(FileTransferAction action, Field[] resultFields)
		{
			return new Ply.Ply<ActionResult>(new ActionResult(action.NewFieldsWithFormat(resultFields), new string[0], new CSContracts.Errors.Warning[0], null));
		}

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static Task<ActionResult> dva(EvaluationContext context, FileTransferAction action)
		{
			// The transfer's work happens when runAsTask invokes the bex closure; runAsTask turns
			// the Ply it returns into a Task.
			return Ply.TplPrimitives.runAsTask<ActionResult>(new bex(context, action));
		}

        [Serializable]
        internal sealed partial class bex : FSharpFunc<Unit, Ply.Ply<ActionResult>>
	    {
            public EvaluationContext context;

            public FileTransferAction action;

            [DebuggerNonUserCode]
            internal bex(EvaluationContext context, FileTransferAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        #region *** SftpTransfer ***
        [Serializable]
        internal sealed partial class bey : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			/// <summary>
			/// Holds the awaiter of a step that yields an ActionResult, so the chain can continue
			/// once that task completes.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<ActionResult> awt;

			[DebuggerNonUserCode]
			internal bey(TaskAwaiter<ActionResult> a)
			{
				awt = a;
			}
		}

		[Serializable]
		internal sealed partial class bez : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			/// <summary>
			/// SFTP file-listing step state: the action, its project, the cancellation token, the
			/// SSH driver and the list-files command.
			/// </summary>
			public FileTransferAction action;
			public Project project;
			public CancellationToken token;
			public SshFileTransferCommandDriver driver;
			public FileTransferCommandSftpListFiles cmd;

			[DebuggerNonUserCode]
			internal bez(FileTransferAction action, Project project, CancellationToken token, SshFileTransferCommandDriver driver, FileTransferCommandSftpListFiles cmd)
			{
				this.action = action;
				this.project = project;
				this.token = token;
				this.driver = driver;
				this.cmd = cmd;
			}
		}

        [Serializable]
        internal sealed partial class bfa : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public FileTransferAction action;
			/// <summary>
			/// Awaiter for the fields produced by a listing, kept with the action so the fields can
			/// be turned into the action's result.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<Field[]> awt;

			[DebuggerNonUserCode]
			internal bfa(FileTransferAction action, TaskAwaiter<Field[]> awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

        [Serializable]
        internal sealed partial class bfb : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			/// <summary>
			/// Same state as bez, but carrying the folder-listing command.
			/// </summary>
			public FileTransferAction action;
			public Project project;
			public CancellationToken token;
			public SshFileTransferCommandDriver driver;
			public FileTransferCommandSftpListFolders cmd;

			[DebuggerNonUserCode]
			internal bfb(FileTransferAction action, Project project, CancellationToken token, SshFileTransferCommandDriver driver, FileTransferCommandSftpListFolders cmd)
			{
				this.action = action;
				this.project = project;
				this.token = token;
				this.driver = driver;
				this.cmd = cmd;
			}
		}

        [Serializable]
        internal sealed partial class bfc : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public FileTransferAction action;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<Field[]> awt;

			[DebuggerNonUserCode]
			internal bfc(FileTransferAction action, TaskAwaiter<Field[]> awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

        [Serializable]
        internal sealed partial class bfd : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			/// <summary>
			/// Same state as bez, but carrying the delete-file command.
			/// </summary>
			public FileTransferAction action;
			public Project project;
			public CancellationToken token;
			public SshFileTransferCommandDriver driver;
			public FileTransferCommandSftpDeleteFile cmd;

			[DebuggerNonUserCode]
			internal bfd(FileTransferAction action, Project project, CancellationToken token, SshFileTransferCommandDriver driver, FileTransferCommandSftpDeleteFile cmd)
			{
				this.action = action;
				this.project = project;
				this.token = token;
				this.driver = driver;
				this.cmd = cmd;
			}
		}

        [Serializable]
        internal sealed partial class bfe : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public FileTransferAction action;
			/// <summary>
			/// Awaiter for a step that yields an array of strings, paired with the action that
			/// consumes them.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<string[]> awt;

			[DebuggerNonUserCode]
			internal bfe(FileTransferAction action, TaskAwaiter<string[]> awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

        [Serializable]
        internal sealed partial class bff : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			/// <summary>
			/// Step state without a command: only the action, project, token and SSH driver.
			/// </summary>
			public FileTransferAction action;
			public Project project;
			public CancellationToken token;
			public SshFileTransferCommandDriver driver;

			[DebuggerNonUserCode]
			internal bff(FileTransferAction action, Project project, CancellationToken token, SshFileTransferCommandDriver driver)
			{
				this.action = action;
				this.project = project;
				this.token = token;
				this.driver = driver;
			}
		}

        [Serializable]
        internal sealed partial class bfg : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public FileTransferAction action;
			/// <summary>
			/// A non-generic awaiter, used for a step that yields no value and is awaited only for
			/// completion.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter awt;

			[DebuggerNonUserCode]
			internal bfg(FileTransferAction action, TaskAwaiter awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

		#endregion
	}
}
