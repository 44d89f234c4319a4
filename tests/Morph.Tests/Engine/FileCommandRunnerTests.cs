using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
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

    [Fact]
    public void A_folder_zipped_with_itself_unzips_into_its_name_and_a_second_unzip_set_to_rename_keeps_both_copies()
    {
        var source = Directory.CreateDirectory(Path.Combine(_folder, "data"));
        File.WriteAllText(Path.Combine(source.FullName, "a.txt"), "A");
        string archive = Path.Combine(_folder, "out", "data.zip");
        var zip = new FileCommandAction { CommandType = FileCommandType.ZipFolder };
        zip.CommandZipFolder.FolderPath = new TypifiedPath(source.FullName, TypifiedPathType.Path);
        zip.CommandZipFolder.ArchivePath = new TypifiedPath(archive, TypifiedPathType.Path);
        zip.CommandZipFolder.IncludeFolderItself = true;
        var unzip = new FileCommandAction { CommandType = FileCommandType.Unzip };
        unzip.CommandUnzip.FilePath = new TypifiedPath(archive, TypifiedPathType.Path);
        unzip.CommandUnzip.FolderPath = new TypifiedPath(Path.Combine(_folder, "target"), TypifiedPathType.Path);
        unzip.CommandUnzip.FileExistsOption = FileExistsOptionWithRename.Rename;

        Run(zip);
        Run(unzip);
        Run(unzip);

        using (var entries = ZipFile.OpenRead(archive))
            Assert.Equal(new[] { "data/", "data/a.txt" }, entries.Entries.Select(e => e.FullName).OrderBy(n => n));
        Assert.Equal(new[] { "a (2).txt", "a.txt" }, Directory.GetFiles(Path.Combine(_folder, "target", "data")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }
}
