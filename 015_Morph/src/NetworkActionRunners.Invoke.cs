// The Invoke bodies of the closures declared in NetworkActionRunners.cs (the file transfer runner).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.FileTransfer;
using Morph.FSContracts;
using Morph.Engine.Types;

internal static partial class NetworkActionRunners
{
    /// <summary>
    /// The result of a command that gives no fields: the first input's fields, unchanged, with the
    /// command's messages as the log lines.
    /// </summary>
    private static Ply.Ply<ActionResult> PassThroughResult(FileTransferAction a, string[] messages)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(a.FirstInput.Dataset.Fields, messages, new Warning[0], null));
    }

    partial class RunFileTransferClosure
    {
        /// <summary>
        /// Creates the SSH driver from the action's connector and the session's file session pool,
        /// runs the action's command in its own closure and awaits its result.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            SshDataConnector connector = Context.RequireConnector<SshDataConnector>(Action);
            SshFileTransferCommandDriver driver = new SshFileTransferCommandDriver(connector, Context.RunSessionConfig.FileSessionPool);
            var project = Action.Project;
            var token = Context.CancellationToken;
            FSharpFunc<Unit, Ply.Ply<ActionResult>> body;
            switch (Action.Command)
            {
                case FileTransferCommandSftpListFiles listFiles:
                    body = new SftpListFilesClosure(Action, project, token, driver, listFiles);
                    break;
                case FileTransferCommandSftpListFolders listFolders:
                    body = new SftpListFoldersClosure(Action, project, token, driver, listFolders);
                    break;
                case FileTransferCommandSftpDeleteFile deleteFile:
                    body = new SftpDeleteFileClosure(Action, project, token, driver, deleteFile);
                    break;
                default:
                    body = new FileTransferClosure(Action, project, token, driver);
                    break;
            }
            TaskAwaiter<ActionResult> awaiter = Ply.TplPrimitives.runAsTask<ActionResult>(body).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref awaiter, new ResultAwaitState(awaiter));
        }
    }

    partial class ResultAwaitState
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return new Ply.Ply<ActionResult>(ResultAwaiter.GetResult());
        }
    }

    partial class SftpListFilesClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            TaskAwaiter<Field[]> awaiter = SshDriver.ListFilesAsync(ListFilesCommand, Project, CancelToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new ListFieldsAwaitState(Action, awaiter));
        }
    }

    partial class ListFieldsAwaitState
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return FormatTransferFields(Action, FieldsAwaiter.GetResult());
        }
    }

    partial class SftpListFoldersClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            TaskAwaiter<Field[]> awaiter = SshDriver.ListFoldersAsync(ListFoldersCommand, Project, CancelToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FormatFieldsAwaitState(Action, awaiter));
        }
    }

    partial class FormatFieldsAwaitState
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return FormatTransferFieldsAsync(Action, FieldsAwaiter.GetResult());
        }
    }

    partial class SftpDeleteFileClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            TaskAwaiter<string[]> awaiter = SshDriver.DeleteFileAsync(DeleteFileCommand, Project, CancelToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<string[]>, string[]>(ref awaiter, new ListNamesAwaitState(Action, awaiter));
        }
    }

    partial class ListNamesAwaitState
    {
        /// <summary>
        /// The driver's messages (a wildcard that matched no file) become the result's log lines.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return PassThroughResult(Action, NamesAwaiter.GetResult());
        }
    }

    partial class FileTransferClosure
    {
        /// <summary>
        /// Runs a command that gives no fields (download, upload, rename, create or delete folder).
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            Task run;
            switch (Action.Command)
            {
                case FileTransferCommandSftpDownload c: run = SshDriver.DownloadFilesAsync(c, Project, CancelToken); break;
                case FileTransferCommandScpDownload c: run = SshDriver.DownloadFilesAsync(c, Project, CancelToken); break;
                case FileTransferCommandSftpUpload c: run = SshDriver.UploadFilesAsync(c, Project, CancelToken); break;
                case FileTransferCommandScpUpload c: run = SshDriver.UploadFilesAsync(c, Project, CancelToken); break;
                case FileTransferCommandSftpRenameFile c: run = SshDriver.RenameFileAsync(c, Project, CancelToken); break;
                case FileTransferCommandSftpCreateFolder c: run = SshDriver.CreateFolderAsync(c, Project, CancelToken); break;
                case FileTransferCommandSftpRenameFolder c: run = SshDriver.RenameFolderAsync(c, Project, CancelToken); break;
                case FileTransferCommandSftpDeleteFolder c: run = SshDriver.DeleteFolderAsync(c, Project, CancelToken); break;
                default: throw new ArgumentOutOfRangeException();
            }
            TaskAwaiter awaiter = run.GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter, Unit>(ref awaiter, new FileTransferAwaitState(Action, awaiter));
        }
    }

    partial class FileTransferAwaitState
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            Awaiter.GetResult();
            return PassThroughResult(Action, new string[0]);
        }
    }
}
