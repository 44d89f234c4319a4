using System;
using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.Engine;

// The file command action run through the engine's dispatch.
public class FileCommandRunnerTests
{
    [Fact]
    public void Delete_folder_fails_on_a_missing_folder_when_its_option_says_fail_and_creates_nothing()
    {
        var missing = Path.Combine(Path.GetTempPath(), "ga11-" + Guid.NewGuid().ToString("N"));
        var action = new FileCommandAction { CommandType = FileCommandType.DeleteFolder };
        action.CommandDeleteFolder.FolderPath = new TypifiedPath(missing, TypifiedPathType.Path);
        action.CommandDeleteFolder.FolderNotExistsOption = FailDoNothingOption.Fail;
        var context = ConnectorRunnerTests.Place(action, null, null);

        Assert.ThrowsAny<IOException>(() => DispatchedRunnerTests.Dispatch(action, context));
        Assert.False(Directory.Exists(missing));
    }
}
