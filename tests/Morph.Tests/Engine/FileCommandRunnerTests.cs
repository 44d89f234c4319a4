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
}
