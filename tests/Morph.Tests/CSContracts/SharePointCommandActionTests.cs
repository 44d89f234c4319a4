using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Xunit;

namespace Morph.Tests.CSContracts;

public sealed class SharePointCommandActionTests
{
    [Fact]
    public void The_rename_folder_command_reads_back_what_its_action_saves()
    {
        var action = new SharePointCommandAction { CommandType = SharePointCommandType.RenameFolder };
        action.CommandRenameFolder.FolderPath = new TypifiedText("Reports/2024", TypifiedTextType.Text);
        action.CommandRenameFolder.NewName = new TypifiedText("FolderName", TypifiedTextType.Parameter);
        action.CommandRenameFolder.FolderNotFoundOption = FolderNotFoundOption.Fail;
        action.CommandRenameFolder.FolderExistsOption = FolderConflictOption.HaltProjectExecution;

        var read = new SharePointCommandAction();
        read.ReadOverride(action.Save("action"));

        Assert.Equal(SharePointCommandType.RenameFolder, read.CommandType);
        Assert.Same(read.CommandRenameFolder, read.Command);
        Assert.Equal("Reports/2024", read.CommandRenameFolder.FolderPath.Value);
        Assert.Equal(TypifiedTextType.Parameter, read.CommandRenameFolder.NewName.Type);
        Assert.Equal("FolderName", read.CommandRenameFolder.NewName.Value);
        Assert.Equal(FolderNotFoundOption.Fail, read.CommandRenameFolder.FolderNotFoundOption);
        Assert.Equal(FolderConflictOption.HaltProjectExecution, read.CommandRenameFolder.FolderExistsOption);
    }
}
