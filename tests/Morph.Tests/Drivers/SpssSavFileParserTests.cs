using System;
using System.IO;
using System.Linq;
using System.Text;
using SpssLib.FileParser;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class SpssSavFileParserTests
{
    /// <summary>
    /// A bytecode-compressed system file after the public layout: AGE (numeric F8.2) and NAME (A10,
    /// one continuation slot), UTF-8 named by an encoding record, two cases, the end code closing the data.
    /// </summary>
    private static byte[] CompressedFile()
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        void Text(string s, int length) => w.Write(Encoding.ASCII.GetBytes(s.PadRight(length)));
        void Format(byte decimals, byte width, byte type) => w.Write(new byte[] { decimals, width, type, 0 });

        Text("$FL2", 4);
        Text("test", 60);
        w.Write(2);      // layout code
        w.Write(3);      // nominal case size
        w.Write(1);      // bytecode compression
        w.Write(0);      // weight index
        w.Write(-1);     // case count unknown
        w.Write(100.0);  // bias
        Text("01 Jan 26", 9);
        Text("00:00:00", 8);
        Text("", 64);
        w.Write(new byte[3]);

        w.Write(2); w.Write(0); w.Write(0); w.Write(0); Format(2, 8, 5); Format(2, 8, 5); Text("AGE", 8);
        w.Write(2); w.Write(10); w.Write(0); w.Write(0); Format(0, 10, 1); Format(0, 10, 1); Text("NAME", 8);
        w.Write(2); w.Write(-1); w.Write(0); w.Write(0); w.Write(0); w.Write(0); Text("", 8);
        w.Write(7); w.Write(20); w.Write(1); w.Write(5); Text("UTF-8", 5);
        w.Write(999); w.Write(0);

        // Case 1: 3 (103 - bias), "Zoë" raw, spaces; case 2: system missing, two raw slots; end of data.
        w.Write(new byte[] { 103, 253, 254, 255, 253, 253, 252, 0 });
        w.Write(new byte[] { (byte)'Z', (byte)'o', 0xC3, 0xAB, 0x20, 0x20, 0x20, 0x20 });
        Text("abcdefgh", 8);
        Text("ij", 8);
        w.Flush();
        return stream.ToArray();
    }

    [Fact]
    public void Reads_the_cases_of_a_compressed_file()
    {
        using var parser = new SavFileParser(new MemoryStream(CompressedFile()));

        var rows = parser.Parse().Select(r => parser.ReadRecordValues(r).ToArray()).ToArray();

        Assert.Equal(new[] { "AGE", "NAME", "" }, parser.MetaData.VariableRecords.Select(v => v.Name));
        Assert.Equal(2, rows.Length);
        Assert.Equal(3.0, rows[0][0]);
        Assert.Equal("Zoë", ((string)rows[0][1]).TrimEnd());
        Assert.Null(rows[1][0]);
        Assert.Equal("abcdefghij", ((string)rows[1][1]).TrimEnd());
    }

    [Fact]
    public void Refuses_a_file_that_is_not_a_system_file()
    {
        using var parser = new SavFileParser(new MemoryStream(Encoding.ASCII.GetBytes("id,name\n1,Ann\n".PadRight(200))));

        Assert.Throws<SpssFileFormatException>(() => parser.ParseMetaData());
    }
}
