using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.CSContracts;

public sealed class DelimitedTextActionTests
{
    [Fact]
    public void The_import_settings_read_back_from_what_Save_writes()
    {
        var action = new ImportDelimitedTextAction("data.csv")
        {
            DecimalSeparator = DecimalSeparator.Comma,
            ThousandSeparator = ThousandSeparator.Space,
            ShowParsingErrors = false,
            IgnoreQuoting = true,
            ColumnsDontHaveHeaders = true,
            LoadAllColumns = true,
            AddColumnsWhenRowsHaveMoreValuesThanHeaders = true,
        };

        var read = new ImportDelimitedTextAction();
        read.ReadOverride(action.Save("action"));

        Assert.Equal(DecimalSeparator.Comma, read.DecimalSeparator);
        Assert.Equal(ThousandSeparator.Space, read.ThousandSeparator);
        Assert.False(read.ShowParsingErrors);
        Assert.True(read.IgnoreQuoting);
        Assert.True(read.ColumnsDontHaveHeaders);
        Assert.True(read.LoadAllColumns);
        Assert.True(read.AddColumnsWhenRowsHaveMoreValuesThanHeaders);
    }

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
}
