using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Morph.DataServices.Aux.Utils;
using Xunit;

namespace Morph.Tests.DataServices;

public class QvdSymbolTableTests
{
    private struct Recorder : IQvdVocabVisitor
    {
        public List<string> Seen;
        public bool SkipDualText;
        public int OutOfBounds;

        public bool ShouldSkipDualText => SkipDualText;
        public void OnInt(int i) => Seen.Add($"int {i}");
        public void OnDouble(double d) => Seen.Add(FormattableString.Invariant($"double {d}"));
        public void OnText(string s) => Seen.Add($"text {s}");
        public void OnDualInt(int i, string s) => Seen.Add($"dual {i} {s}");
        public void OnDualDouble(double d, string s) => Seen.Add(FormattableString.Invariant($"dual {d} {s}"));
        public void OnUnknown() => Seen.Add("unknown");
        public void OnOutOfBounds() => OutOfBounds++;
    }

    private static Recorder NewRecorder(bool skipDualText = false) => new() { Seen = new List<string>(), SkipDualText = skipDualText };

    // One symbol of each type, in the QVD layout: a type byte, then the value.
    private static byte[] SymbolTable()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write((byte)1); w.Write(42);
        w.Write((byte)2); w.Write(3.5);
        w.Write((byte)4); w.Write(Encoding.UTF8.GetBytes("Zürich")); w.Write((byte)0);
        w.Write((byte)5); w.Write(7); w.Write(Encoding.UTF8.GetBytes("seven")); w.Write((byte)0);
        w.Write((byte)6); w.Write(1.25); w.Write(Encoding.UTF8.GetBytes("1,25")); w.Write((byte)0);
        w.Write((byte)5); w.Write(8); w.Write(Encoding.UTF8.GetBytes("eight")); w.Write((byte)0);
        return ms.ToArray();
    }

    private static readonly string[] Expected =
        { "int 42", "double 3.5", "text Zürich", "dual 7 seven", "dual 1.25 1,25", "dual 8 eight" };

    // A file as QVD lays it out: the XML header, then the symbol tables; the reader starts at the
    // table's offset and reads its declared length.
    [Fact]
    public void Reads_the_symbol_table_behind_a_header()
    {
        var header = Encoding.UTF8.GetBytes("<QvdTableHeader><NoOfRecords>6</NoOfRecords></QvdTableHeader>\r\n\0");
        var table = SymbolTable();
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, [.. header, .. table]);
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            fs.Position = header.Length;
            var recorder = NewRecorder();

            QvdLowLevelHelper.ReadLargeVocabFromStream(ref recorder, fs, table.Length, 6, CancellationToken.None);

            Assert.Equal(Expected, recorder.Seen);
            Assert.Equal(0, recorder.OutOfBounds);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Scans_the_same_table_in_memory()
    {
        var recorder = NewRecorder();
        QvdLowLevelHelper.ScanQvdVocab(ref recorder, SymbolTable(), CancellationToken.None);

        Assert.Equal(Expected, recorder.Seen);
        Assert.Equal(0, recorder.OutOfBounds);
    }

    // After the first dual symbol a visitor may ask for numbers only; the text is then skipped.
    [Fact]
    public void Skips_dual_text_once_the_visitor_asks()
    {
        var recorder = NewRecorder(skipDualText: true);
        QvdLowLevelHelper.ScanQvdVocab(ref recorder, SymbolTable(), CancellationToken.None);

        Assert.Equal(new[] { "int 42", "double 3.5", "text Zürich", "dual 7 seven", "double 1.25", "int 8" }, recorder.Seen);
    }

    [Fact]
    public void Reports_a_cut_number_and_a_wrong_symbol_count()
    {
        var recorder = NewRecorder();
        QvdLowLevelHelper.ScanQvdVocab(ref recorder, new byte[] { 4, (byte)'a', 0, 1, 42, 0 }, CancellationToken.None);
        Assert.Equal(new[] { "text a" }, recorder.Seen);
        Assert.Equal(1, recorder.OutOfBounds);

        var table = SymbolTable();
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, table);
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            recorder = NewRecorder();
            QvdLowLevelHelper.ReadLargeVocabFromStream(ref recorder, fs, table.Length, 7, CancellationToken.None);
            Assert.Equal(1, recorder.OutOfBounds);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
