// The Invoke bodies of FileCommandWorkflow and TaskAwaiterHolder (FileOperations.cs):
// the file command runs its one command on the file system, through the steps declared beside it,
// and then passes the action's output fields on.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using Project = Morph.CSContracts.Project;

internal static partial class FileOperations
{
  internal sealed partial class TaskAwaiterHolder
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class FileCommandWorkflow
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Tuple<Dataset, Field[], int> properties = Action.Properties;
      Dataset dataset = properties.Item1;
      Field[] outputFields = properties.Item2;
      Project project = Context.Model.Project;
      ParameterCollection parameters = Action.Module.Parameters;
      MetaDataset input = Action.FirstInput;
      CancellationToken token = Context.CancellationToken;
      Ply<Unit> step = TplPrimitives.zero;
      string filePath;
      switch (Action.Command)
      {
        case FileCommandCopyMoveFile copyMoveFile:
          filePath = copyMoveFile.FilePath.GetAbsolutePathValue(project, parameters, input);
          if (CheckFileExists(filePath, copyMoveFile.FileNotFoundOption))
          {
            FileSystemUtil.CopyMoveFile(filePath, copyMoveFile.DestinationPath.GetAbsolutePathValue(project, parameters, input), copyMoveFile.Mode, copyMoveFile.FileExistsOption);
          }
          break;
        case FileCommandCopyMoveFiles copyMoveFiles:
        {
          string[] sourcePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, copyMoveFiles.FileListColumnName, project);
          Action.InvolvedFields(new[] { copyMoveFiles.FileListColumnName }, outputFields);
          string destinationFolder = copyMoveFiles.DestinationPath.GetAbsolutePathValue(project, parameters, input);
          // Every source and the destination folder are checked before anything is copied or
          // moved; when an existing target would halt the run, all target names are checked too.
          FileSystemUtil.CheckFiles(sourcePaths, true, token);
          FileSystemUtil.CheckFolder(destinationFolder, true);
          if (copyMoveFiles.FileExistsOption == FileExistsOptionWithRename.HaltProjectExecution)
          {
            string[] targetPaths = new string[sourcePaths.Length];
            for (int i = 0; i < targetPaths.Length; i++)
            {
              targetPaths[i] = Path.Combine(destinationFolder, Path.GetFileName(sourcePaths[i]));
            }
            FileSystemUtil.CheckFilesNotExists(targetPaths, token);
          }
          step = new CopyMoveFilesWorkflow(token, copyMoveFiles, sourcePaths, destinationFolder).Invoke(null);
          break;
        }
        case FileCommandRenameFile renameFile:
          filePath = renameFile.FilePath.GetAbsolutePathValue(project, parameters, input);
          if (CheckFileExists(filePath, renameFile.FileNotFoundOption))
          {
            FileSystemUtil.RenameCloneFile(filePath, renameFile.NewName.GetTextValue(parameters, input), renameFile.Mode, renameFile.FileExistsOption);
          }
          break;
        case FileCommandRenameFiles renameFiles:
        {
          string[] sourcePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, renameFiles.FileListColumnName, project);
          Action.InvolvedFields(new[] { renameFiles.FileListColumnName }, outputFields);
          // Paths and new names pair by position; lists of different lengths fail before any rename.
          string[] newNames = FileListUtil.GetUniqueFileNamesFromDataset(dataset, renameFiles.NewNamesColumnName);
          ArrayModule.Iterate2<string, string>(new RenameFilesWorkflow(token, renameFiles), sourcePaths, newNames);
          break;
        }
        case FileCommandDeleteFile deleteFile:
          filePath = deleteFile.FilePath.GetAbsolutePathValue(project, parameters, input);
          if (CheckFileExists(filePath, deleteFile.FileNotFoundOption))
          {
            File.Delete(filePath);
          }
          break;
        case FileCommandDeleteFiles deleteFiles:
        {
          string[] paths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, deleteFiles.FileListColumnName, project);
          Action.InvolvedFields(new[] { deleteFiles.FileListColumnName }, outputFields);
          if (deleteFiles.FileNotFoundOption == FileNotFoundOption.HaltProjectExecution)
          {
            FileSystemUtil.CheckFiles(paths, true, token);
          }
          step = new DeleteFilesWorkflow(token, paths).Invoke(null);
          break;
        }
        case FileCommandCreateFolder createFolder:
          step = new CreateFolderValidation(Action, project, createFolder, createFolder.FolderName.GetTextValue(parameters, input)).Invoke(null);
          break;
        case FileCommandDeleteFolder deleteFolder:
        {
          string folderPath = deleteFolder.FolderPath.GetAbsolutePathValue(project, parameters, input);
          FileSystemUtil.CheckFolder(folderPath, false);
          DirectoryInfo folder = new DirectoryInfo(folderPath);
          // A drive root is never deleted.
          if (string.Equals(folder.Root.FullName, folderPath))
          {
            PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("The path \"%s\" is a root drive. Deleting it is not allowed. ")).Invoke(folderPath);
          }
          else if (folder.Exists)
          {
            new DeleteDirectoryWorkflow(token).Invoke(folder);
          }
          else if (deleteFolder.FolderNotExistsOption == FailDoNothingOption.Fail)
          {
            throw new DirectoryNotFoundException($"The folder '{folderPath}' was not found.");
          }
          break;
        }
        case FileCommandCleanFolder cleanFolder:
        {
          string folderPath = cleanFolder.FolderPath.GetAbsolutePathValue(project, parameters, input);
          // The folder must exist (the built CheckFolder creates a missing one).
          FileSystemUtil.CheckFolder(folderPath, false);
          if (!Directory.Exists(folderPath))
          {
            throw new DirectoryNotFoundException($"The folder '{folderPath}' was not found.");
          }
          DirectoryInfo folder = new DirectoryInfo(folderPath);
          switch (cleanFolder.CleanSubfoldersOption)
          {
            case CleanSubfoldersOption.Delete:
              // The folder's files, then each subfolder with all it holds.
              DeleteFilesInFolder(token, folder);
              SeqModule.Iterate<DirectoryInfo>(new DeleteDirectoryWorkflow(token), folder.GetDirectories());
              break;
            case CleanSubfoldersOption.CleanRecursively:
              // Files are deleted at every level; the subfolders stay, empty.
              DeleteFolderContents(token, folder);
              break;
            case CleanSubfoldersOption.DoNothing:
              DeleteFilesInFolder(token, folder);
              break;
            default:
              Helper.systemfail<Unit>("Clean subfolders option not recognized.");
              break;
          }
          break;
        }
        case FileCommandZipFile zipFile:
          filePath = zipFile.FilePath.GetAbsolutePathValue(project, parameters, input);
          FileSystemUtil.CheckFile(filePath, true);
          ZipArchiveUtil.ZipOneFile(filePath, zipFile.ArchivePath.GetAbsolutePathValue(project, parameters, input));
          break;
        case FileCommandZipFolder zipFolder:
          ZipArchiveUtil.ZipFolder(zipFolder.FolderPath.GetAbsolutePathValue(project, parameters, input), zipFolder.ArchivePath.GetAbsolutePathValue(project, parameters, input), token, zipFolder.IncludeFolderItself);
          break;
        case FileCommandZipListOfFiles zipListOfFiles:
        {
          string[] paths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, zipListOfFiles.FileListColumnName, project);
          Action.InvolvedFields(new[] { zipListOfFiles.FileListColumnName }, outputFields);
          TaskAwaiter awaiter = ZipArchiveUtil.ZipListOfFilesAsync(paths, zipListOfFiles.CollisionResolution, zipListOfFiles.ArchivePath.GetAbsolutePathValue(project, parameters, input), null, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new TaskAwaiterHolder(awaiter));
          break;
        }
        case FileCommandUnzip unzip:
          filePath = unzip.FilePath.GetAbsolutePathValue(project, parameters, input);
          FileSystemUtil.CheckFile(filePath, true);
          ZipArchiveUtil.UnzipFile(filePath, unzip.FolderPath.GetAbsolutePathValue(project, parameters, input), unzip.CreateFolderIfDoesntExist, unzip.FileExistsOption);
          break;
        default:
          Helper.systemfail<Unit>("Unknown file command");
          break;
      }
      return TplPrimitives.combine<ActionResult>(step, new FieldsResultWorkflow(outputFields));
    }
  }
}
