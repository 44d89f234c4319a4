/*
 * Carries out one file-system command from a FileCommandAction, choosing the operation by
 * pattern-matching the command's concrete type and resolving its paths through
 * GetAbsolutePathValue against the project, parameters and first input. Single-file commands act
 * on one resolved path. The plural commands read a de-duplicated path list from a column of the
 * action's result dataset and register that column through InvolvedFields. Loops check the
 * evaluation's cancellation token before each file or folder, so a cancel stops between items and
 * leaves earlier items already processed. Failures in per-file helpers are rethrown with a short
 * context message and the original exception as inner exception.
 */
using System;
using Microsoft.FSharp.Core;
using System.IO;
using System.Threading;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;

namespace Morph.Engine
{
    /// <summary>
    /// Stateless helpers plus the single entry point Perform; nothing is cached between calls.
    /// </summary>
    internal static class FileCommand
    {
        /// <summary>
        /// Returns File.Exists for the path; with FailWithError a missing file throws through the
        /// F# failwithf-style formatter with the path inserted, otherwise false lets the caller
        /// skip the operation silently.
        /// </summary>
        static bool checkFileExists(string path, FileNotFoundOption option)
        {
            var exists = File.Exists(path);
            if (option == FileNotFoundOption.FailWithError && exists == false)
            {
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(
                    new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>(
                        "The file \"%s\" doesn't exist. Please make sure you are specifying the correct path.")).Invoke(path);
            }
            return exists;
        }
        /// <summary>
        /// Checks cancellation before touching the file, then copies or moves it into destFolder
        /// using the command's mode and exists-option; any failure becomes a generic Exception
        /// whose inner exception holds the cause.
        /// </summary>
        static void copyMoveFile(CancellationToken token, FileCommandCopyMoveFiles cmd, string destFolder, string path)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                FileSystemUtil.CopyMoveFile(path, destFolder, cmd.Mode, cmd.FileExistsOption);
            }
            catch (Exception exc)
            {
                throw new Exception("Copying/moving a file failed. ", exc);
            }
        }
        /// <summary>
        /// Same cancel-then-wrap pattern as copyMoveFile, used per path by the DeleteFiles command.
        /// </summary>
        static void deleteFile(CancellationToken token, string path)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                File.Delete(path);
            }
            catch (Exception exc)
            {
                throw new Exception("Deleting a file failed. ", exc);
            }
        }
        /// <summary>
        /// GetFiles without a pattern lists only the files directly in this folder, so subfolders
        /// and their contents are untouched here; cancellation is checked before each deletion.
        /// </summary>
        static void deleteFilesInFolder(CancellationToken token, DirectoryInfo folder)
        {
            var items = folder.GetFiles();

            SeqModule.Iterate(FuncConvert.ToFSharpFunc<FileInfo, Unit>(file =>
            {
                token.ThrowIfCancellationRequested();
                file.Delete();
                return null;
            }), items);
        }
        /// <summary>
        /// Depth-first walk: deletes the files of this folder, then applies the same steps to every
        /// subfolder returned by GetDirectories.
        /// </summary>
        static void deleteFolderAndAllSubfolders(CancellationToken token, DirectoryInfo folder)
        {
            // The recursive call is wrapped as an F# function up front so SeqModule.Iterate can
            // apply it to each nested folder.
            FSharpFunc<DirectoryInfo, Unit> fn = FuncConvert.ToFSharpFunc<DirectoryInfo, Unit>(nested =>
            {
                deleteFolderAndAllSubfolders(token, nested);
                return null;
            });

            token.ThrowIfCancellationRequested();

            deleteFilesInFolder(token, folder);

            var nestedFolders = folder.GetDirectories();

            SeqModule.Iterate(fn, nestedFolders);
        }
        /// <summary>
        /// Returns the outputFields taken from action.Properties; the result dataset from the same
        /// tuple supplies file lists for the plural commands.
        /// </summary>
        internal static Field[] Perform(EvaluationContext ctx, FileCommandAction action)
        {
            var (resultDataset, outputFields, _) =
                action.Properties;

            var model = ctx.model;
            var project = model.project;

            var token = ctx.CancellationToken;

            string filePath;

            var command = action.Command;

            switch (command)
            {
                case FileCommandCopyMoveFile mcmd:
                    // Single-file paths resolve with the module's parameters and the action's
                    // first input.
                    filePath = mcmd.FilePath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);
                    // When the file is missing and the option is not FailWithError, the command
                    // does nothing.
                    if (checkFileExists(filePath, mcmd.FileNotFoundOption))
                    {
                        FileSystemUtil.CopyMoveFile(filePath,
                            mcmd.DestinationPath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput), mcmd.Mode, mcmd.FileExistsOption);
                    }
                    break;

                case FileCommandCopyMoveFiles mcmds:
                    // Reads the named column of the result dataset as unique absolute file paths,
                    // resolved relative to the project.
                    var filePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(resultDataset,
                        mcmds.FileListColumnName, project);

                    action.InvolvedFields(new[] { mcmds.FileListColumnName }, outputFields);

                    // The destination resolves with the model's initialParameters, unlike the
                    // other paths in this method, which use action.Module.Parameters.
                    var destFolder = mcmds.DestinationPath.GetAbsolutePathValue(project, model.initialParameters, action.FirstInput);

                    // Sources and destination folder are validated before any file is copied or
                    // moved.
                    FileSystemUtil.CheckFiles(filePaths, true, token);

                    FileSystemUtil.CheckFolder(destFolder, true);

                    // With FailWithError every target path is checked up front, so a name clash is
                    // reported before any file moves instead of part-way through; for example
                    // source C:\in\a.txt with destFolder D:\out is checked as D:\out\a.txt.
                    if (mcmds.FileExistsOption == FileExistsOptionWithRename.FailWithError)
                    {
                        if (filePaths == null)
                        {
                            throw new ArgumentNullException("filePaths");
                        }

                        var checkFilePaths = new string[filePaths.Length];

                        for (int i = 0; i < checkFilePaths.Length; i++)
                        {
                            checkFilePaths[i] = Path.Combine(destFolder, Path.GetFileName(filePaths[i]));
                        }

                        FileSystemUtil.CheckFilesNotExists(checkFilePaths, token);
                    }

                    if (filePaths == null)
                    {
                        throw new ArgumentNullException("filePaths");
                    }

                    // Files are processed in list order; the first failure stops the loop and
                    // files already handled stay copied or moved.
                    for (int i = 0; i < filePaths.Length; i++)
                    {
                        copyMoveFile(token, mcmds, destFolder, filePaths[i]);
                    }

                    break;

                case FileCommandRenameFile rcmd:
                    filePath = rcmd.FilePath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);
                    if (checkFileExists(filePath, rcmd.FileNotFoundOption))
                    {
                        // The new name is resolved as plain text, not as an absolute path, and
                        // passed with the command's own mode.
                        FileSystemUtil.RenameCloneFile(filePath, rcmd.NewName.GetTextValue(action.Module.Parameters,action.FirstInput),
                            rcmd.Mode, rcmd.FileExistsOption);
                    }
                    break;

                case FileCommandRenameFiles rcmds:
                    var sourcePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(resultDataset,
                        rcmds.FileListColumnName, project);

                    action.InvolvedFields(new[] { rcmds.FileListColumnName }, outputFields);

                    // New names come from a second column and are paired with sourcePaths by
                    // position; F# Array.iter2 throws if the two arrays differ in length, before
                    // any rename runs.
                    var newNames = FileListUtil.GetUniqueFileNamesFromDataset(resultDataset, rcmds.NewNamesColumnName);

                    ArrayModule.Iterate2(FuncConvert.ToFSharpFunc<string, FSharpFunc<string, Unit>>(sourcePath =>
                        FuncConvert.ToFSharpFunc<string, Unit>(newName =>
                        {
                            token.ThrowIfCancellationRequested();
                            try
                            {
                                // The plural form always uses FileRenameCloneMode.RenameFile.
                                FileSystemUtil.RenameCloneFile(sourcePath, newName,
                                    FileRenameCloneMode.RenameFile, rcmds.FileExistsOption);
                            }
                            catch (Exception exc)
                            {
                                throw new Exception("Renaming a file failed. ", exc);
                            }
                            return null;
                        })), sourcePaths, newNames);
                    break;

                case FileCommandDeleteFile fcmd:
                    filePath = fcmd.FilePath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);
                    if (checkFileExists(filePath, fcmd.FileNotFoundOption))
                    {
                        File.Delete(filePath);
                    }

                    break;

                case FileCommandDeleteFiles fcmds:
                    var filesToDelete = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(resultDataset,
                        fcmds.FileListColumnName, project);

                    action.InvolvedFields(new[] { fcmds.FileListColumnName }, outputFields);

                    // Missing files are only reported under FailWithError; otherwise File.Delete
                    // on a nonexistent path does not throw, so such entries pass silently.
                    if (fcmds.FileNotFoundOption == FileNotFoundOption.FailWithError)
                    {
                        FileSystemUtil.CheckFiles(filesToDelete, true, token);
                    }

                    if (filesToDelete == null)
                    {
                        throw new ArgumentNullException("filesToDelete");
                    }

                    // Deletion goes through deleteFile so each path gets a cancellation check and
                    // a wrapped error.
                    for (int i = 0; i < filesToDelete.Length; i++)
                    {
                        deleteFile(token, filesToDelete[i]);
                    }

                    break;

                case FileCommandCreateFolder fccmd:

                    var folderName =
                        fccmd.FolderName.GetTextValue(action.Module.Parameters, action.FirstInput);

                    // Null and empty names are rejected; a name of only whitespace passes this
                    // check.
                    if (String.IsNullOrEmpty(folderName))
                    {
                        throw new Exception("Folder name is not specified. ");
                    }

                    // Path separators are among the invalid file-name characters, so the folder
                    // name must be a single path segment; Regex.Escape keeps characters such as
                    // backslash from acting as regex syntax inside the character class.
                    var invalidCharsInName = new string(Path.GetInvalidFileNameChars());

                    var invalidFileNameRegex = new Regex("[" + Regex.Escape(invalidCharsInName) + "]");

                    // The parent path is checked against the looser invalid-path set, which allows
                    // separators.
                    var invalidCharsInPath = new string(Path.GetInvalidPathChars());

                    var invalidFolderNameRegex = new Regex("[" + Regex.Escape(invalidCharsInPath) + "]");

                    if (invalidFileNameRegex.IsMatch(folderName))
                    {
                        throw new Exception("Folder name contains invalid characters. ");
                    }

                    var folderPath =
                        fccmd.ParentFolderPath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    if (invalidFolderNameRegex.IsMatch(folderPath))
                    {
                        throw new Exception("Parent folder path contains invalid characters. ");
                    }

                    FileSystemUtil.CheckFolder(folderPath, true);

                    // The folder is created inside the resolved parent, for example parent D:\out
                    // and name logs gives D:\out\logs.
                    var newFolderFullName = Path.Combine(folderPath, folderName);

                    var newFolder = new DirectoryInfo(newFolderFullName);

                    // An existing folder either fails or is left as it is, depending on
                    // FolderExistsOption.
                    if (newFolder.Exists)
                    {
                        if (fccmd.FolderExistsOption == FailDoNothingOption.FailWithError)
                        {
                            PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(
                                new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>(
                                    "The folder \"%s\" already exists.")).Invoke(newFolderFullName);
                        }
                    }
                    else
                    {
                        newFolder.Create();
                    }

                    break;

                case FileCommandDeleteFolder fdcmd:

                    filePath =
                        fdcmd.FolderPath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    FileSystemUtil.CheckFolder(filePath, false);

                    var folderToDelete = new DirectoryInfo(filePath);

                    // Guards against deleting a drive root: a path equal to its own Root.FullName,
                    // such as C:\, fails instead of being deleted.
                    if (String.Equals(folderToDelete.Root.FullName, filePath))
                    {
                        PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(
                            new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>(
                                "The path \"%s\" is a root drive. Deleting it is not allowed. ")).Invoke(filePath);
                    }
                    else if (folderToDelete.Exists)
                    {
                        // Recursive delete removes the folder with all its files and subfolders in
                        // one call.
                        folderToDelete.Delete(true);
                    }
                    else if (fdcmd.FolderNotExistsOption == FailDoNothingOption.FailWithError)
                    {
                        // Reached only when the folder is missing and the option asks for an
                        // error; CheckFolder is called again, this time with true.
                        FileSystemUtil.CheckFolder(filePath, true);
                    }

                    break;

                case FileCommandCleanFolder ccmd:
                    filePath =
                        ccmd.FolderPath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    FileSystemUtil.CheckFolder(filePath, true);

                    var folderToDeleteFilesFrom = new DirectoryInfo(filePath);

                    // All three modes keep the folder itself; they differ in how deep the removal
                    // goes below it.
                    switch (ccmd.CleanSubfoldersOption)
                    {
                        case CleanSubfoldersOption.FilesRecursively:
                            // FilesRecursively: deletes the top-level files, then removes each
                            // subfolder entirely with Delete(true).
                            deleteFilesInFolder(token, folderToDeleteFilesFrom);

                            var folders = folderToDeleteFilesFrom.GetDirectories();

                            SeqModule.Iterate(FuncConvert.ToFSharpFunc<DirectoryInfo, Unit>(folder =>
                            {
                                // Cancellation is checked between subfolders, not inside a single
                                // recursive Delete.
                                token.ThrowIfCancellationRequested();
                                folder.Delete(true);
                                return null;
                            }), folders);

                            break;
                        case CleanSubfoldersOption.CompleteRemoval:
                            // CompleteRemoval walks the tree through deleteFolderAndAllSubfolders,
                            // checking cancellation at each level.
                            deleteFolderAndAllSubfolders(token, folderToDeleteFilesFrom);
                            break;
                        case CleanSubfoldersOption.FilesInRootFolder:
                            deleteFilesInFolder(token, folderToDeleteFilesFrom);
                            break;
                        default:
                            // Any enum value outside the three handled modes ends in a system
                            // failure.
                            Helper.systemfail<Unit>("Clean subfoders option not recognized.");
                            break;
                    }

                    break;

                case FileCommandZipFile zcmd:
                    filePath =
                        zcmd.FilePath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    // The source file is checked before ZipOneFile writes the archive.
                    FileSystemUtil.CheckFile(filePath, true);

                    var archivePath = zcmd.ArchivePath.GetAbsolutePathValue(project,
                        action.Module.Parameters, action.FirstInput);

                    ZipArchiveUtil.ZipOneFile(filePath, archivePath);

                    break;

                case FileCommandZipFolder zfcmd:
                    var folderPath2 =
                        zfcmd.FolderPath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    var archivePath2 = zfcmd.ArchivePath.GetAbsolutePathValue(project,
                        action.Module.Parameters, action.FirstInput);

                    var includeFolder = zfcmd.IncludeFolderItself;

                    // The token is passed on so zipping a large folder can be cancelled;
                    // includeFolder controls whether the folder itself appears in the archive.
                    ZipArchiveUtil.ZipFolder(folderPath2, archivePath2, token, includeFolder);
                    break;

                case FileCommandUnzip ucmd:
                    filePath =
                        ucmd.FilePath.GetAbsolutePathValue(project, action.Module.Parameters, action.FirstInput);

                    // The archive must exist before extraction; creating a missing target folder
                    // and handling existing files are left to ucmd's options.
                    FileSystemUtil.CheckFile(filePath, true);

                    var targetFolderPath = ucmd.FolderPath.GetAbsolutePathValue(project,
                        action.Module.Parameters, action.FirstInput);

                    ZipArchiveUtil.UnzipFile(filePath, targetFolderPath, ucmd.CreateFolderIfDoesntExist, ucmd.FileExistsOption);
                    break;
                default:
                    // Command types not matched above end in a system failure rather than being
                    // ignored.
                    Helper.systemfail<Unit>("Unknown file command");
                    break;
            }

            // Every successful path through the switch returns the same outputFields from the
            // action's properties.
            return outputFields;
        }
    }
}
