using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Xunit;

namespace Morph.Tests.CSContracts;

// The file commands word their descriptions through ResourceUtil.GetString with their own keys; a key the table
// lacks comes back as the key itself.
public sealed class FileCommandTextTests
{
    [Fact]
    public void Delete_command_description_is_worded_not_its_keys()
    {
        var command = new FileCommandDelete(new FileCommandAction()) { FilePath = new TypifiedPath("a.txt", false) };

        Assert.Equal("Delete file \"a.txt\"", command.GetDescription());
    }
}
