using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.CSContracts;

public sealed class DelimitedTextActionTests
{
    [Fact]
    public void The_export_file_exists_option_is_kept_only_in_create_mode()
    {
        var create = new ExportDelimitedTextAction { ExportFileMode = ExportFileMode.Create, FileExistsOption = FileExistsOptionWithRename.Rename, DontWriteColumnHeaders = true };
        var append = new ExportDelimitedTextAction { ExportFileMode = ExportFileMode.AppendCreate, FileExistsOption = FileExistsOptionWithRename.Rename };

        var readCreate = new ExportDelimitedTextAction();
        readCreate.ReadOverride(create.Save("action"));
        var readAppend = new ExportDelimitedTextAction { FileExistsOption = FileExistsOptionWithRename.Overwrite };
        readAppend.ReadOverride(append.Save("action"));

        Assert.Equal(FileExistsOptionWithRename.Rename, readCreate.FileExistsOption);
        Assert.True(readCreate.DontWriteColumnHeaders);
        Assert.Equal(ExportFileMode.AppendCreate, readAppend.ExportFileMode);
        Assert.Equal(FileExistsOptionWithRename.Overwrite, readAppend.FileExistsOption);
    }

    // The file an export writes does not exist before its first run.
    [Fact]
    public void An_export_to_a_file_not_written_yet_is_valid()
    {
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"), "out.csv"), false) };
        Morph.Tests.Engine.ConnectorRunnerTests.Place(export, null, null);

        Assert.Null(export.ValidateProperties());
    }
}
