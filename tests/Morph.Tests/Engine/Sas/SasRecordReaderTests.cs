using System;
using System.IO;
using System.Linq;
using Morph.Engine.Sas;
using Xunit;

namespace Morph.Tests.Engine.Sas;

public class SasRecordReaderTests
{
    /// <summary>
    /// A 32-bit little-endian file of one metadata page whose only subheader pointer points at a
    /// packed row (flag 4, type 1): the row is unpacked and split into a number and a text column.
    /// </summary>
    [Fact]
    public void PackedRowOfAMetadataPageReadsBack()
    {
        const int headerLength = 8;
        byte[] page = new byte[64];
        // Page type 0 (metadata), one block, one subheader pointer; 16 bytes before them.
        BitConverter.GetBytes((short)0).CopyTo(page, 16);
        BitConverter.GetBytes((short)1).CopyTo(page, 18);
        BitConverter.GetBytes((short)1).CopyTo(page, 20);
        // Pointer: offset 40, length 13, packed (4), row (1).
        BitConverter.GetBytes(40).CopyTo(page, 24);
        BitConverter.GetBytes(13).CopyTo(page, 28);
        page[32] = 4;
        page[33] = 1;
        // Packed row: 8 literal bytes (the number), 2 literal bytes "ab", then 2 blanks.
        page[40] = 0x87;
        BitConverter.GetBytes(1.5).CopyTo(page, 41);
        page[49] = 0x81;
        page[50] = (byte)'a';
        page[51] = (byte)'b';
        page[52] = 0xE0;

        var header = new ComparisonHelpers.Snapshot("t", DateTime.MinValue, DateTime.MinValue, 9, 4, 1, "", "", "", "",
            20, ComparisonHelpers.ByteSliceSpec.LittleEndian, 4, headerLength, page.Length, 1);
        var columns = new[]
        {
            new ComparisonHelpers.Index(1, "x", ComparisonHelpers.ValueKind.Number, 0, "", "", 8),
            new ComparisonHelpers.Index(2, "s", ComparisonHelpers.ValueKind.Text, 8, "", "", 4),
        };
        var layout = new ComparisonHelpers.RecordLayout(12, new ComparisonHelpers.PayloadDescriptor.CompressedPayload("SASYZCRL"), columns);
        var stream = new MemoryStream(new byte[headerLength].Concat(page).ToArray());
        using var reader = new BinaryReader(stream);
        var file = new SasFile("t.sas7bdat", "t", reader, header, layout);

        var rows = file.ReadRowBatches(columns).Select(row => row.ToArray()).ToArray();

        var row = Assert.Single(rows);
        Assert.Equal(1.5, ((ComparisonHelpers.DataValue.DoubleDatum)row[0]).Value);
        Assert.Equal("ab  ", ((ComparisonHelpers.DataValue.TextCase)row[1]).Text);
    }
}
