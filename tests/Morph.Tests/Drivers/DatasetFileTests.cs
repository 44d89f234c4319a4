using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Analysis;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

// The .dataset file format: written by HIBCSerializer, read back by HIBCDeserializer.
public class DatasetFileTests
{
    [Fact]
    public void A_written_dataset_file_reads_back_with_its_metadata()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var field = FieldModule.Compress(true, token, new Field("Amount",
            new UncompressedColumn(new[] { Cell.NewNumber(1.5m), Cell.NewText("x"), Cell.Nothing })));
        var meta = new MetaColumn("Amount") { Format = ColumnFormat.Number, Note = "paid" };
        try
        {
            new HIBCSerializer().WriteToFile(new Morph.DataDrivers.Hibc.File(path, new() {
                new FileMetadataItem(DatasetFileMetadata.CreateForQuickExport(3, 1, false)),
                new TableMetadataItem(new AnalysisView()),
                new ColumnsMetadataItem(new[] { meta }),
                new CompressedFieldItem(field) }), token);

            var file = HIBCDeserializer.CreateForNotEncodedDataset().ReadFromFile(path, token);

            Assert.Empty(file.UnrecognizedItemTypes);
            var read = Assert.Single(file.ToDataFields());
            Assert.Equal("Amount", read.Name);
            Assert.Equal(new[] { Cell.NewNumber(1.5m), Cell.NewText("x"), Cell.Nothing }, read.Column.toSeq().ToArray());
            var fileMeta = file.Items.OfType<FileMetadataItem>().Single().FileMetadata;
            Assert.Equal(DatasetFileMetadata.SignatureStatus.Ok, fileMeta.Status);
            Assert.Equal(3, fileMeta.TotalRows);
            var readMeta = file.Items.OfType<ColumnsMetadataItem>().Single().MetaColumns.Single();
            Assert.Equal((ColumnFormat.Number, "paid"), (readMeta.Format, readMeta.Note));
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }

    [Fact]
    public void An_encrypted_column_reads_back_only_with_its_password()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var field = FieldModule.Compress(true, token, new Field("Secret",
            new UncompressedColumn(new[] { Cell.NewText("a"), Cell.NewText("b") })));
        try
        {
            new HIBCSerializer().WriteToFile(new Morph.DataDrivers.Hibc.File(path, new() {
                new EncryptedFieldItem(new CompressedFieldItem(field), new DatasetEncryptionSetting("pw")) }), token);

            var read = Assert.Single(HIBCDeserializer.CreateDefault("pw", new string[0]).ReadFromFile(path, token).ToDataFields());
            Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b") }, read.Column.toSeq().ToArray());
            Assert.ThrowsAny<System.Exception>(() => HIBCDeserializer.CreateDefault("other", new string[0]).ReadFromFile(path, token));
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }
    // The dataset export writes the step's custom metadata as a CustomMetadata item; the import (its metadata fields) and
    // the append (GetCustomMetadata) read it back.
    [Fact]
    public void Custom_metadata_reads_back()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var field = FieldModule.Compress(true, token, new Field("A", new UncompressedColumn(new[] { Cell.NewNumber(1m) })));
        try
        {
            new HIBCSerializer().WriteToFile(new Morph.DataDrivers.Hibc.File(path, new() {
                new CustomMetadataItem(new() { new MetaKeyValuePair("Source", Cell.NewText("ledger")) }),
                new CompressedFieldItem(field) }), token);

            var file = HIBCDeserializer.CreateDefault(null, new string[0]).ReadFromFile(path, token);

            Assert.Empty(file.UnrecognizedItemTypes);
            var pair = Assert.Single(file.GetCustomMetadata());
            Assert.Equal(("Source", Cell.NewText("ledger")), (pair.Key, pair.Value));
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }
    // The desktop's quick export to a dataset file (DatasetExportDriver.RunQuickExport), read back by the dataset import
    // driver (LoadDatasetFromFile, as the server's board charts and the import's file arm read one).
    [Fact]
    public void A_table_exported_to_a_dataset_file_imports_back_with_its_values_and_formats()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var fields = new[]
        {
            new Field("Note", new UncompressedColumn(new[] { Cell.NewText("a,b;\"q\"\r\nnext"), Cell.NewText("Zürich") })),
            new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(12.75m), Cell.NewNumber(-3m) })),
            new Field("Day", new UncompressedColumn(new[] { Cell.NewNumber(45000m), Cell.Nothing }), new MetaColumn("Day", ColumnFormat.DateYYYYMMDD_DashSeparated)),
        };
        try
        {
            DatasetExportDriver.RunQuickExport(path, fields, new AnalysisView(), token);

            var result = new DatasetImportDriver(token).LoadDatasetFromFile(path, true);

            Assert.Empty(result.Warnings);
            Assert.Equal(new[] { "Note", "Amount", "Day" }, result.Fields.Select(f => f.Name).ToArray());
            for (int i = 0; i < fields.Length; i++)
                Assert.Equal(fields[i].Column.toSeq().ToArray(), result.Fields[i].Column.toSeq().ToArray());
            Assert.Equal(ColumnFormat.DateYYYYMMDD_DashSeparated, result.Fields[2].MetaColumn.Format);
            Assert.Equal(2, result.FileMetadata.TotalRows);
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }

    // The dataset export's append to an existing file (DatasetExportDriver.AppendToFile) with an encrypted column: the
    // base rows are read back and rewritten through the encrypted writer's buffers (40 KB), the new rows after them.
    [Fact]
    public void Rows_appended_to_an_encrypted_dataset_file_follow_its_rows()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var encryption = new DatasetEncryptionSetting("pw");
        Field Column(int from) => new Field("Code", new UncompressedColumn(Enumerable.Range(from, 30000).Select(i => Cell.NewText("c" + i)).ToArray()));
        try
        {
            new DatasetExportDriver(new Dataset(new[] { Column(0) }), encryption).ExportToFile(path, Morph.CSContracts.FileExistsOptionWithRename.Overwrite, token);
            new DatasetExportDriver(new Dataset(new[] { Column(30000) }), encryption).AppendToFile(path, Morph.CSContracts.DatasetAppendMode.AddNewColumns, token);

            var read = Assert.Single(HIBCDeserializer.CreateDefault("pw", new string[0]).ReadFromFile(path, token).ToDataFields());
            Assert.Equal(Column(0).Column.toSeq().Concat(Column(30000).Column.toSeq()).ToArray(), read.Column.toSeq().ToArray());
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }

    // An append that ignores the dataset's columns absent from the base file (IgnoreAndWarn) writes the base columns
    // only, so the rewritten file's header names those alone.
    [Fact]
    public void Columns_ignored_by_an_append_are_left_out_of_the_file_header()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dataset");
        var token = CancellationToken.None;
        var encryption = new DatasetEncryptionSetting("pw");
        Field Column(string name) => new Field(name, new UncompressedColumn(new[] { Cell.NewText(name + "1"), Cell.NewText(name + "2") }));
        try
        {
            new DatasetExportDriver(new Dataset(new[] { Column("A") }), encryption).ExportToFile(path, Morph.CSContracts.FileExistsOptionWithRename.Overwrite, token);
            var warnings = new DatasetExportDriver(new Dataset(new[] { Column("A"), Column("B") }), encryption).AppendToFile(path, Morph.CSContracts.DatasetAppendMode.IgnoreAndWarn, token);

            var file = HIBCDeserializer.CreateDefault("pw", new string[0]).ReadFromFile(path, token);
            Assert.NotEmpty(warnings);
            Assert.Equal(new[] { "A" }, file.ToDataFields().Select(f => f.Name).ToArray());
            Assert.Equal(new[] { "A" }, file.Items.OfType<ColumnsMetadataItem>().Single().MetaColumns.Select(c => c.OriginalName).ToArray());
            Assert.Equal(1, file.Items.OfType<FileMetadataItem>().Single().FileMetadata.TotalColumns);
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }
}
