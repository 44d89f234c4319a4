using System;
using Morph.Server.BusinessLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// Listings and file lookups hide the temporary files that writers put in a folder before the final move: the upload
// ones (named by IFileUtils.GenerateTempFileName) and the result writers' to the public folder (a bare GUID + ".tmp").
public sealed class TemporaryFileNameTests
{
    [Fact]
    public void Upload_and_result_writer_temporary_files_are_recognized_and_a_user_tmp_file_is_not()
    {
        var fileUtils = new FileUtils();

        Assert.True(fileUtils.IsTemporaryFile(fileUtils.GenerateTempFileName()));
        Assert.True(fileUtils.IsTemporaryFile($"{Guid.NewGuid():N}.tmp"));
        Assert.False(fileUtils.IsTemporaryFile("report.tmp"));
    }
}
