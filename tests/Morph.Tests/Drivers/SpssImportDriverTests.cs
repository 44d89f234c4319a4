using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.DataDrivers.Spss;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class SpssImportDriverTests : IDisposable
{
    private readonly string path = Path.Combine(Path.GetTempPath(), "morph-spss-" + Guid.NewGuid().ToString("N") + ".sav");

    public void Dispose() => File.Delete(path);

    private static readonly DateTime Born = new DateTime(2000, 1, 1);

    /// <summary>
    /// An uncompressed system file: Q1 (F8.0, label "Answer", value labels 1 "Yes" and 2 "No") and BORN
    /// (DATE11, long name BirthDate); cases (1, 2000-01-01) and (3, system missing).
    /// </summary>
    internal static byte[] LabelledFile()
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        void Text(string s, int length) => w.Write(Encoding.ASCII.GetBytes(s.PadRight(length, ' ')));
        void Format(byte decimals, byte width, byte type) => w.Write(new byte[] { decimals, width, type, 0 });

        Text("$FL2", 4);
        Text("test", 60);
        w.Write(2); w.Write(2); w.Write(0); w.Write(0); w.Write(2); w.Write(100.0);
        Text("01 Jan 26", 9); Text("00:00:00", 8); Text("", 64); w.Write(new byte[3]);

        w.Write(2); w.Write(0); w.Write(1); w.Write(0); Format(0, 8, 5); Format(0, 8, 5); Text("Q1", 8);
        w.Write(6); Text("Answer", 8);
        w.Write(2); w.Write(0); w.Write(0); w.Write(0); Format(0, 11, 20); Format(0, 11, 20); Text("BORN", 8);
        w.Write(3); w.Write(2);
        w.Write(1.0); w.Write((byte)3); Text("Yes", 7);
        w.Write(2.0); w.Write((byte)2); Text("No", 7);
        w.Write(4); w.Write(1); w.Write(1);
        var longNames = Encoding.ASCII.GetBytes("Q1=Q1\tBORN=BirthDate");
        w.Write(7); w.Write(13); w.Write(1); w.Write(longNames.Length); w.Write(longNames);
        w.Write(999); w.Write(0);

        w.Write(1.0); w.Write((Born - new DateTime(1582, 10, 14)).TotalSeconds);
        w.Write(3.0); w.Write(-double.MaxValue);
        w.Flush();
        return stream.ToArray();
    }

    [Fact]
    public void Reads_labels_value_labels_and_dates_of_a_system_file()
    {
        File.WriteAllBytes(path, LabelledFile());

        var read = new Dataset(new SpssImportDriver(path, importValueLabels: true, CancellationToken.None).LoadDataset());

        Assert.Equal(new[] { "Answer", "BirthDate" }, read.FieldNames);
        Assert.Equal(2, read.Length);
        Assert.Equal(Cell.NewText("Yes"), read.RefCell(0, 0));
        Assert.Equal(Cell.NewNumber(3m), read.RefCell(0, 1));
        Assert.Equal(Cell.NewNumber((decimal)Born.ToOADate()), read.RefCell(1, 0));
        Assert.Equal(Cell.Nothing, read.RefCell(1, 1));
    }
}
