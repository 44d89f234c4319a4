using System;
using System.IO;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class DelimitedTextDriverTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-text-" + Guid.NewGuid().ToString("N"));

    public DelimitedTextDriverTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private static Dataset Sample() => new Dataset(new[]
    {
        new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2.5m) })),
        new Field("Name", new UncompressedColumn(new[] { Cell.NewText("a,b"), Cell.NewText("say \"hi\"") })),
    });

    private static DelimitedTextExportDriverOptions CommaOptions()
    {
        var options = DelimitedTextExportDriverOptions.Default();
        options.Separator = ",";
        return options;
    }

    private static Dataset Read(string path) =>
        new Dataset(new NewDelimitedTextFileImportDriver(path, DelimitedTextImportDriverOptions.CreateDefault(',', Encoding.UTF8), CancellationToken.None)
            .LoadDataset().SingleDataset());

    [Fact]
    public void A_dataset_written_through_the_text_driver_reads_back_the_same()
    {
        string path = Path.Combine(folder, "out.csv");
        new DelimitedTextExportDriver(path, CommaOptions(), Sample(), CancellationToken.None).Export();

        Dataset read = Read(path);

        Assert.Equal(new[] { "Id", "Name" }, read.FieldNames);
        Assert.Equal(2, read.Length);
        Assert.Equal(Cell.NewNumber(2.5m), read.RefCell(0, 1));
        Assert.Equal(Cell.NewText("a,b"), read.RefCell(1, 0));
        Assert.Equal(Cell.NewText("say \"hi\""), read.RefCell(1, 1));
    }

    [Fact]
    public void Appending_adds_the_rows_under_the_existing_header()
    {
        string path = Path.Combine(folder, "append.csv");
        new DelimitedTextExportDriver(path, CommaOptions(), Sample(), CancellationToken.None).Export();
        var append = CommaOptions();
        append.AppendExistingFile = true;
        new DelimitedTextExportDriver(path, append, Sample(), CancellationToken.None).Export();

        Dataset read = Read(path);

        Assert.Equal(new[] { "Id", "Name" }, read.FieldNames);
        Assert.Equal(4, read.Length);
        Assert.Equal(Cell.NewNumber(1m), read.RefCell(0, 2));
    }

    [Fact]
    public void Halting_on_an_existing_file_leaves_it_as_it_was()
    {
        string path = Path.Combine(folder, "keep.csv");
        File.WriteAllText(path, "old");
        var options = CommaOptions();
        options.FileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        Assert.Throws<IOException>(() => new DelimitedTextExportDriver(path, options, Sample(), CancellationToken.None).Export());
        Assert.Equal("old", File.ReadAllText(path));
        Assert.Single(Directory.GetFiles(folder));
    }

    // A file dropped on the desktop or picked in the import editor gets its encoding from its byte order mark.
    [Fact]
    public void A_utf32_export_is_detected_as_utf32_for_its_import()
    {
        string path = Path.Combine(folder, "wide.csv");
        var options = CommaOptions();
        options.Encoding = new TextEncoding(TextEncodingType.UTF32).ToEncoding();
        new DelimitedTextExportDriver(path, options, Sample(), CancellationToken.None).Export();

        Assert.True(Morph.DataDrivers.Util.DataDriversUtil.TryDetectParsingOptionsForDelimitedFile(path, TextSeparatorType.Automatic,
            DecimalSeparator.Dot, ThousandSeparator.Comma, TextSeparator.GetDefaultSingleCharSeparators(), out var detected));
        Assert.Equal(TextEncodingType.UTF32, detected.EncodingType);
    }

    // The paste dialogs' default thousand separator is None.
    [Fact]
    public void Pasted_text_with_no_thousand_separator_reads_its_numbers_and_groups_no_digits()
    {
        var dataset = ClipboardTextImportDriver.ParseDataset("amount\n1234.5\n1,234", false,
            new TextSeparator(TextSeparatorType.Tab), DecimalSeparator.Dot, ThousandSeparator.None);

        Assert.Equal(Cell.NewNumber(1234.5m), dataset.RefCell(0, 0));
        Assert.Equal(Cell.NewText("1,234"), dataset.RefCell(0, 1));
    }
}
