/*
 * Carries out file-system commands as F# closures that the Ply task builder runs, so each step can
 * be chained and turned into a Task. ExecuteFileCommandAsync hands a FileCommandWorkflow to
 * runAsTask. Folder creation runs as a chain: CreateFolderValidation checks the name,
 * ParentPathCheck resolves and checks the parent path, and CreateFolderWorkflow creates the
 * folder. Each step is linked to the next through TplPrimitives.combine. Deletion, copy/move and
 * rename closures each hold the caller's CancellationToken and check it before every item they
 * touch. DeleteFolderContents and DirectoryWalker call each other to walk a folder tree.
 */
using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.Engine.Types;
using Morph.Engine;
using Morph.CSContracts.Commands;
using System.Text.RegularExpressions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Threading.Tasks;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Ply;
using System.Runtime.CompilerServices;

internal static partial class FileOperations{
  internal static bool CheckFileExists(string filePath, FileNotFoundOption notFoundOption)
  {
    var exists = File.Exists(filePath);
    // A missing file throws only under HaltProjectExecution; any other option just returns false.
    if (!exists && notFoundOption == FileNotFoundOption.HaltProjectExecution)
    {
      // PrintFormatToStringThenFail is what F# failwithf compiles to, so this formats the message
      // with the path and throws instead of returning.
      PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string,Microsoft.FSharp.Core.Unit>,Microsoft.FSharp.Core.Unit,string,Microsoft.FSharp.Core.Unit,string>(StringLookup.LookupString(-1667702146)))
          .Invoke(filePath);
    } 

    return exists;
  }

  internal static void DeleteFilesInFolder(CancellationToken token, DirectoryInfo dir )
  {
    // GetFiles lists only this folder's own files; subfolders are handled by the recursion in
    // DeleteFolderContents.
    var files = dir.GetFiles();
    SeqModule.Iterate<FileInfo>(new FileDeleter(token), files);
  }

  /// <summary>
  /// Deletes files at every depth but removes no directory, so the empty folder tree stays. For
  /// example, dir/a.txt and dir/sub/b.txt are both deleted, and dir/sub remains.
  /// </summary>
  internal static void DeleteFolderContents(CancellationToken token, DirectoryInfo dir  )
  {
    var walker = new DirectoryWalker(token);
    // Checked once per directory before its files, while FileDeleter checks again before each
    // file, so cancellation stops the walk between any two deletions.
    token.ThrowIfCancellationRequested();
    DeleteFilesInFolder(token, dir);
    var dirs = dir.GetDirectories();
    // Each subfolder goes to DirectoryWalker, which calls back into this method, so the recursion
    // depth equals the folder nesting depth.
    SeqModule.Iterate<DirectoryInfo>(walker, dirs);
  }

  /// <summary>
  /// The returned Task completes with the ActionResult that FileCommandWorkflow produces.
  /// </summary>
  internal static Task<ActionResult> ExecuteFileCommandAsync(EvaluationContext ctx, FileCommandAction cmd_)
  {
    return TplPrimitives.runAsTask<ActionResult>(new FileCommandWorkflow(ctx, cmd_));
  }

  /// <summary>
  /// Final step of the create-folder chain; it runs only after the folder name and parent path have
  /// passed validation.
  /// </summary>
  internal sealed class CreateFolderWorkflow : FSharpFunc<Unit, Ply<Unit>>
  {
    public FileCommandCreateFolder Command;
    public string FolderName;
    public string ParentPath;

    internal CreateFolderWorkflow(FileCommandCreateFolder command, string folderName, string parentPath)
    {
      Command = command;
      FolderName = folderName;
      ParentPath = parentPath;
    }

    public override Ply<Unit> Invoke(Unit unit)
    {
      FileSystemUtil.CheckFolder(ParentPath, true);
      string folderPath = Path.Combine(ParentPath, FolderName);
      var folder = new DirectoryInfo(folderPath);
      // When the folder already exists, Fail throws through failwithf; any other option leaves the
      // folder as it is and the step completes normally.
      if (folder.Exists)
      {
        if (Command.FolderExistsOption == FailDoNothingOption.Fail)
        {
          PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>(StringLookup.LookupString(-1667702305)))
              .Invoke(folderPath);
          return TplPrimitives.zero;
        }
        return TplPrimitives.zero;
      }
      // DirectoryInfo.Create also creates any missing intermediate directories in the path.
      folder.Create();
      return TplPrimitives.zero;
    }
  }

  /// <summary>
  /// Used by DeleteFilesInFolder through SeqModule.Iterate, one call per file.
  /// </summary>
  internal sealed class FileDeleter : FSharpFunc<FileInfo, Unit>
  {
    public CancellationToken CancelToken;

    internal FileDeleter(CancellationToken token)
    {
      CancelToken = token;
    }

    public override Unit Invoke(FileInfo file)
    {
      CancelToken.ThrowIfCancellationRequested();
      file.Delete();
      return null;
    }
  }

  internal sealed class DeleteFilesWorkflow : FSharpFunc<Unit, Ply<Unit>>
  {
    public CancellationToken CancelToken;
    public string[] FilePaths;

    internal DeleteFilesWorkflow(CancellationToken token, string[] filePaths)
    {
      CancelToken = token;
      FilePaths = filePaths;
    }

    public override Ply<Unit> Invoke(Unit unit)
    {
      // A null array is rejected before anything is deleted, while an empty array deletes nothing
      // and completes.
      if (FilePaths == null)
      {
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      }
      foreach (string filePath in FilePaths)
      {
        CancelToken.ThrowIfCancellationRequested();
        // The first failure stops the loop, so earlier files stay deleted and later ones are left.
        // For [a, b, c] with b failing, a is gone and c is untouched, and the original error is
        // kept as the inner exception.
        try
        {
          File.Delete(filePath);
        }
        catch (Exception ex)
        {
          throw new Exception(StringLookup.LookupString(-1667702543), ex);
        }
      }
      return TplPrimitives.zero;
    }
  }

  internal sealed class CopyMoveFilesWorkflow : FSharpFunc<Unit, Ply<Unit>>
  {
    public CancellationToken CancelToken;
    public FileCommandCopyMoveFiles Command;
    public string[] SourcePaths;
    public string DestinationFolder;

    internal CopyMoveFilesWorkflow(CancellationToken token, FileCommandCopyMoveFiles command, string[] sourcePaths, string destinationFolder)
    {
      CancelToken = token;
      Command = command;
      SourcePaths = sourcePaths;
      DestinationFolder = destinationFolder;
    }

    public override Ply<Unit> Invoke(Unit unit)
    {
      // Same null rule as DeleteFilesWorkflow: null throws, and empty completes without copying.
      if (SourcePaths == null)
      {
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      }
      foreach (string sourcePath in SourcePaths)
      {
        CancelToken.ThrowIfCancellationRequested();
        try
        {
          // Every file uses the command's single Mode and FileExistsOption. A failure ends the
          // loop with the cause wrapped, and files already handled stay copied or moved.
          FileSystemUtil.CopyMoveFile(sourcePath, DestinationFolder, Command.Mode, Command.FileExistsOption);
        }
        catch (Exception ex)
        {
          throw new Exception(StringLookup.LookupString(-1667702427), ex);
        }
      }
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class TaskAwaiterHolder : FSharpFunc<Unit, Ply<Unit>>
  {
    /// <summary>
    /// Keeps the awaiter of a Task in a field, so a waited-on operation can be picked up again when
    /// the closure resumes.
    /// </summary>
    public TaskAwaiter Awaiter;

    internal TaskAwaiterHolder(TaskAwaiter awaiter)
    {
      Awaiter = awaiter;
    }
  }

  internal sealed class FieldsResultWorkflow : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public Field[] Fields;

    internal FieldsResultWorkflow(Field[] fields)
    {
      Fields = fields;
    }

    public override Ply<ActionResult> Invoke(Unit unit)
    {
      // Wraps the given fields in a result that has empty string and warning arrays and null as
      // the last argument.
      return new Ply<ActionResult>(new ActionResult(Fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
    }
  }

  internal sealed class CreateFolderValidation : FSharpFunc<Unit, Ply<Unit>>
  {
    public FileCommandAction Action;
    public Project Project;
    public FileCommandCreateFolder Command;
    public string FolderName;

    internal CreateFolderValidation(FileCommandAction action, Project project, FileCommandCreateFolder command, string folderName)
    {
      Action = action;
      Project = project;
      Command = command;
      FolderName = folderName;
    }

    public override Ply<Unit> Invoke(Unit unit)
    {
      // Regex.Escape makes each invalid character match literally between the looked-up prefix and
      // suffix strings.
      string invalidNameChars = new string(Path.GetInvalidFileNameChars());
      var invalidNameRegex = new Regex(string.Concat(StringLookup.LookupString(-1667702710), Regex.Escape(invalidNameChars), StringLookup.LookupString(-1667702670)));
      string invalidPathChars = new string(Path.GetInvalidPathChars());
      var invalidPathRegex = new Regex(string.Concat(StringLookup.LookupString(-1667702710), Regex.Escape(invalidPathChars), StringLookup.LookupString(-1667702670)));
      // Only the folder name is tested here. The path regex is passed on, because the parent path
      // is resolved only in the next step.
      if (invalidNameRegex.IsMatch(FolderName))
      {
        throw new Exception(StringLookup.LookupString(-1667702662));
      }
      // combine with zero runs the ParentPathCheck step next, within the same workflow.
      return TplPrimitives.combine<Unit>(TplPrimitives.zero, new ParentPathCheck(Action, Project, Command, FolderName, invalidPathRegex));
    }
  }

  /// <summary>
  /// Two-argument closure that is called once per pair of source path and new name.
  /// </summary>
  internal sealed class RenameFilesWorkflow : OptimizedClosures.FSharpFunc<string, string, Unit>
  {
    public CancellationToken CancelToken;
    public FileCommandRenameFiles Command;

    internal RenameFilesWorkflow(CancellationToken token, FileCommandRenameFiles command)
    {
      CancelToken = token;
      Command = command;
    }

    public override Unit Invoke(string sourcePath, string newName)
    {
      CancelToken.ThrowIfCancellationRequested();
      try
      {
        // The mode is always Rename, and only the file-exists option comes from the command.
        FileSystemUtil.RenameCloneFile(sourcePath, newName, FileRenameCloneMode.Rename, Command.FileExistsOption);
      }
      catch (Exception ex)
      {
        throw new Exception(StringLookup.LookupString(-1667702043), ex);
      }
      return null;
    }
  }

  internal sealed class ParentPathCheck : FSharpFunc<Unit, Ply<Unit>>
  {
    public FileCommandAction Action;
    public Project Project;
    public FileCommandCreateFolder Command;
    public string FolderName;
    public Regex InvalidPathRegex;

    internal ParentPathCheck(FileCommandAction action, Project project, FileCommandCreateFolder command, string folderName, Regex invalidPathRegex)
    {
      Action = action;
      Project = project;
      Command = command;
      FolderName = folderName;
      InvalidPathRegex = invalidPathRegex;
    }

    public override Ply<Unit> Invoke(Unit unit)
    {
      // The parent path is resolved when the step runs, from the project, the module's parameters
      // and the action's first input.
      string parentPath = Command.ParentFolderPath.GetAbsolutePathValue(Project, Action.Module.Parameters, Action.FirstInput);
      // The resolved parent path is tested against invalid path characters, not invalid name
      // characters, because it may contain separators.
      if (InvalidPathRegex.IsMatch(parentPath))
      {
        throw new Exception(StringLookup.LookupString(-1667702395));
      }
      return TplPrimitives.combine<Unit>(TplPrimitives.zero, new CreateFolderWorkflow(Command, FolderName, parentPath));
    }
  }

  internal sealed class DirectoryWalker : FSharpFunc<DirectoryInfo, Unit>
  {
    public CancellationToken CancelToken;

    internal DirectoryWalker(CancellationToken token)
    {
      CancelToken = token;
    }

    /// <summary>
    /// Recursion step for DeleteFolderContents, which runs with the same token.
    /// </summary>
    public override Unit Invoke(DirectoryInfo dir)
    {
      DeleteFolderContents(CancelToken, dir);
      return null;
    }
  }

  internal sealed class DeleteDirectoryWorkflow : FSharpFunc<DirectoryInfo, Unit>
  {
    public CancellationToken CancelToken;

    internal DeleteDirectoryWorkflow(CancellationToken token)
    {
      CancelToken = token;
    }

    /// <summary>
    /// The token is checked once before the whole recursive delete, not per file, so a deletion
    /// that has started runs to completion.
    /// </summary>
    public override Unit Invoke(DirectoryInfo dir)
    {
      CancelToken.ThrowIfCancellationRequested();
      // Passing true removes the directory together with all its files and subdirectories.
      dir.Delete(true);
      return null;
    }
  }

  internal sealed partial class FileCommandWorkflow : FSharpFunc<Unit, Ply<ActionResult>>
  {
    /// <summary>
    /// Holds the evaluation context and file action that ExecuteFileCommandAsync passes in for the
    /// workflow run.
    /// </summary>
    public EvaluationContext Context;
    public FileCommandAction Action;

    internal FileCommandWorkflow(EvaluationContext ctx, FileCommandAction action)
    {
      Context = ctx;
      Action = action;
    }
  }
}
