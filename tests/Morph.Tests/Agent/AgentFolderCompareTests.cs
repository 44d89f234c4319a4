// The folder comparison the agent runs for the server (003 AgentRpcController.CompareFolders -> 021
// FolderCompareUtility, registered by Startup), on the machine's own file system.
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Morph.Server.BusinessLogic.Services;
using Xunit;

namespace Morph.Tests.Agent;

public class AgentFolderCompareTests
{
    [Fact]
    public void Files_added_missing_and_changed_in_the_other_folder_are_reported_by_relative_path()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string baseFolder = Path.Combine(root, "base"), other = Path.Combine(root, "other");
        Directory.CreateDirectory(Path.Combine(baseFolder, "sub"));
        Directory.CreateDirectory(Path.Combine(other, "sub"));
        try
        {
            File.WriteAllText(Path.Combine(baseFolder, "gone.txt"), "x");
            File.WriteAllText(Path.Combine(baseFolder, "sub", "same.txt"), "same");
            File.WriteAllText(Path.Combine(other, "sub", "same.txt"), "same");
            File.SetLastWriteTimeUtc(Path.Combine(other, "sub", "same.txt"), File.GetLastWriteTimeUtc(Path.Combine(baseFolder, "sub", "same.txt")));
            File.WriteAllText(Path.Combine(baseFolder, "changed.txt"), "1");
            File.WriteAllText(Path.Combine(other, "changed.txt"), "22");
            File.WriteAllText(Path.Combine(other, "sub", "new.txt"), "n");

            var result = new FolderCompareUtility(new FileSystem()).Compare(baseFolder, other, default);

            var sep = Path.DirectorySeparatorChar;
            Assert.Equal(
                new[] { ($"{sep}changed.txt", DifferenceType.FileModified), ($"{sep}gone.txt", DifferenceType.FileMissing), ($"{sep}sub{sep}new.txt", DifferenceType.FileAdded) },
                result.Values.Select(v => (v.RelativePath, v.DifferenceType)).OrderBy(v => v.RelativePath));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
