using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Morph.DataDrivers.Qvd;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class QvdExportDriverTests : IDisposable
{
    private readonly string path = Path.Combine(Path.GetTempPath(), "morph-qvd-" + Guid.NewGuid().ToString("N") + ".qvd");

    public void Dispose() => File.Delete(path);

    private struct Symbols : IQvdVocabVisitor
    {
        public List<object> Seen;
        public bool ShouldSkipDualText => false;
        public void OnInt(int i) => Seen.Add(i);
        public void OnDouble(double d) => Seen.Add(d);
        public void OnText(string s) => Seen.Add(s);
        public void OnDualInt(int i, string s) => Seen.Add(s);
        public void OnDualDouble(double d, string s) => Seen.Add(s);
        public void OnUnknown() => Seen.Add("unknown");
        public void OnOutOfBounds() => Seen.Add("out of bounds");
    }

    // The quick export writes the header, the symbol tables and the bit-packed rows; read back with
    // the header reader (QvdFileMetadata) and the symbol reader (QvdLowLevelHelper), each row's
    // index plus the Bias names its symbol, a negative one a null.
    [Fact]
    public void A_dataset_quick_exported_to_qvd_reads_back_row_by_row()
    {
        var fields = new[]
        {
            new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2.5m), Cell.NewNumber(1m) })),
            new Field("Name", new UncompressedColumn(new[] { Cell.NewText("Zürich"), Cell.Nothing, Cell.NewText("Bern") })),
            new Field("Kind", new ConstantColumn(3, Cell.NewText("town"))),
        };
        QvdExportDriver.RunQuickExport(path, fields, "Towns", "project.morph", CancellationToken.None);

        byte[] bytes = File.ReadAllBytes(path);
        int headerLength = Array.IndexOf(bytes, (byte)0);
        var header = QvdFileMetadata.FromXmlDoc(XDocument.Parse(Encoding.UTF8.GetString(bytes, 0, headerLength)), headerLength, bytes.Length, DateTime.Now);
        Assert.Equal("Towns", header.TableName);
        Assert.Equal("project.morph", header.CreatedBy);
        Assert.Equal(3, header.NoOfRecords);
        int data = headerLength + 1;

        var rows = new object[3, 3];
        for (int f = 0; f < 3; f++)
        {
            QvdFieldMetadata field = header.FieldMetadata[f];
            var symbols = new Symbols { Seen = new List<object>() };
            QvdLowLevelHelper.ScanQvdVocab(ref symbols, bytes.AsSpan(data + (int)field.Offset, (int)field.Length), CancellationToken.None);
            for (int r = 0; r < 3; r++)
            {
                int recordStart = data + (int)header.Offset + r * header.RecordByteSize;
                ulong record = 0;
                for (int b = header.RecordByteSize - 1; b >= 0; b--) record = (record << 8) | bytes[recordStart + b];
                int index = (int)((record >> field.BitOffset) & ((1UL << field.BitWidth) - 1)) + field.Bias;
                rows[r, f] = index < 0 ? null : symbols.Seen[index];
            }
        }

        Assert.Equal(new[] { "Id", "Name" }, new[] { header.FieldMetadata[0].FieldName, header.FieldMetadata[1].FieldName });
        Assert.Equal(new object[,] { { 1, "Zürich", "town" }, { 2.5, null, "town" }, { 1, "Bern", "town" } }, rows);
    }
}
