using System;
using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Xunit;

namespace Morph.Tests.Engine;

// The file command runner as the dispatch calls it, on a temp folder.
public class FileCommandRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-filecommand").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static void Run(FileCommandAction action) => DispatchedRunnerTests.Dispatch(action, ConnectorRunnerTests.Place(action, null, null));

    [Fact]
    public void Deleting_or_cleaning_a_missing_folder_set_to_fail_fails_and_creates_no_folder()
    {
        string missing = Path.Combine(_folder, "missing");
        var delete = new FileCommandAction { CommandType = FileCommandType.DeleteFolder };
        delete.CommandDeleteFolder.FolderPath = new TypifiedPath(missing, TypifiedPathType.Path);
        delete.CommandDeleteFolder.FolderNotExistsOption = FailDoNothingOption.Fail;
        var clean = new FileCommandAction { CommandType = FileCommandType.CleanFolder };
        clean.CommandCleanFolder.FolderPath = new TypifiedPath(missing, TypifiedPathType.Path);

        Assert.Throws<DirectoryNotFoundException>(() => Run(delete));
        Assert.Throws<DirectoryNotFoundException>(() => Run(clean));
        Assert.False(Directory.Exists(missing));
    }

    private static void Run(FileCommandAction action, string column, params string[] values)
    {
        var context = ConnectorRunnerTests.Place(action, null, null);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Morph.FSContracts.Dataset(new[] { new Morph.FSContracts.Field(column, new Morph.FSContracts.UncompressedColumn(Array.ConvertAll(values, Morph.FSContracts.Cell.NewText))) }),
        };
        DispatchedRunnerTests.Dispatch(action, context);
    }

    private TypifiedPath PathTo(string name) => new TypifiedPath(Path.Combine(_folder, name), TypifiedPathType.Path);

    // The file list commands take the files named in a column: copied into a folder, then deleted there.
    [Fact]
    public void Files_listed_in_a_column_are_copied_and_deleted()
    {
        File.WriteAllText(Path.Combine(_folder, "a.txt"), "a");
        var copy = new FileCommandAction { CommandType = FileCommandType.CopyMoveFiles };
        copy.CommandCopyMoveFiles.FileListColumnName = "File";
        copy.CommandCopyMoveFiles.DestinationPath = PathTo("out");
        var delete = new FileCommandAction { CommandType = FileCommandType.DeleteFiles };
        delete.CommandDeleteFiles.FileListColumnName = "File";

        Run(copy, "File", Path.Combine(_folder, "a.txt"));
        Assert.Equal("a", File.ReadAllText(Path.Combine(_folder, "out", "a.txt")));
        Run(delete, "File", Path.Combine(_folder, "out", "a.txt"));

        Assert.False(File.Exists(Path.Combine(_folder, "out", "a.txt")));
        Assert.True(File.Exists(Path.Combine(_folder, "a.txt")));
    }

    // A folder zipped and unzipped into another comes back with its subfolder; cleaning that folder recursively
    // deletes the files and keeps the subfolders.
    [Fact]
    public void A_zipped_folder_unzips_with_its_subfolder_and_a_recursive_clean_keeps_only_the_folders()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "src", "deep"));
        File.WriteAllText(Path.Combine(_folder, "src", "deep", "d.txt"), "d");
        var zip = new FileCommandAction { CommandType = FileCommandType.ZipFolder };
        zip.CommandZipFolder.FolderPath = PathTo("src");
        zip.CommandZipFolder.ArchivePath = PathTo("src.zip");
        var unzip = new FileCommandAction { CommandType = FileCommandType.Unzip };
        unzip.CommandUnzip.FilePath = PathTo("src.zip");
        unzip.CommandUnzip.FolderPath = PathTo("dst");
        var clean = new FileCommandAction { CommandType = FileCommandType.CleanFolder };
        clean.CommandCleanFolder.FolderPath = PathTo("dst");
        clean.CommandCleanFolder.CleanSubfoldersOption = CleanSubfoldersOption.CleanRecursively;

        Run(zip);
        Run(unzip);
        Assert.Equal("d", File.ReadAllText(Path.Combine(_folder, "dst", "deep", "d.txt")));
        Run(clean);

        Assert.True(Directory.Exists(Path.Combine(_folder, "dst", "deep")));
        Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "dst"), "*", SearchOption.AllDirectories));
    }
}
