using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Xunit;

namespace Morph.Tests.Server;

// The files quick search of a space (SpaceFilesSearchController -> the agent's FilesLookup) walks the folder asked
// for with FilesLookupUtility: an empty search string finds every file, and the public folder itself is listed
// under its fixed label, also when the mapped folder path ends with a slash.
public class FilesLookupUtilityTests
{
    [Fact]
    public void An_empty_search_lists_every_file_of_the_public_folder_under_its_label()
    {
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllText(Path.Combine(folder, "report.pdf"), "x");
            File.WriteAllText(Path.Combine(folder, "sales.csv"), "y");

            var result = new FilesLookupUtility(new FileSystem(), new FileUtils()).Lookup(
                new FilesLookupRequest(folder, folder + Path.DirectorySeparatorChar, "", Array.Empty<string>(), false),
                new PagingConfiguration(10, 0), CancellationToken.None);

            var listed = Assert.Single(result.Values);
            Assert.Equal("Public folder", listed.FolderName);
            Assert.Equal(new[] { "report.pdf", "sales.csv" }, listed.GetFiles().Select(f => f.FileName));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
