using System;
using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.FSContracts;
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

    [Fact]
    public void Moving_the_files_of_a_column_renames_a_file_that_exists_in_the_folder()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "in"));
        string target = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;
        File.WriteAllText(Path.Combine(_folder, "in", "a.txt"), "A");
        File.WriteAllText(Path.Combine(_folder, "in", "b.txt"), "B");
        File.WriteAllText(Path.Combine(target, "b.txt"), "old");
        var move = new FileCommandAction { CommandType = FileCommandType.CopyMoveFiles };
        move.CommandCopyMoveFiles.Mode = FileCopyMoveMode.Move;
        move.CommandCopyMoveFiles.FileListColumnName = "F";
        move.CommandCopyMoveFiles.FileExistsOption = FileExistsOptionWithRename.Rename;
        move.CommandCopyMoveFiles.DestinationPath = new TypifiedPath(target, TypifiedPathType.Path);
        var context = ConnectorRunnerTests.Place(move, null, null);
        move.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("F", new UncompressedColumn(new[] { Cell.NewText(Path.Combine(_folder, "in", "a.txt")), Cell.NewText(Path.Combine(_folder, "in", "b.txt")) })) }),
        };

        DispatchedRunnerTests.Dispatch(move, context);

        Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "in")));
        Assert.Equal("A", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(target, "b.txt")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(target, "b (1).txt")));
    }
}
