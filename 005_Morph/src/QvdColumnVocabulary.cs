/*
 * Loads the symbol table of one QVD field into a Cell array in which slot 0 is Cell.Nothing and
 * symbols fill slots 1 onward. The constructor copies the field's metadata, caps the symbol count
 * and works out which bytes of a record hold the field's bit-packed index. ScanVocab reads from an
 * in-memory buffer and ReadVocabFromStream from a file; both hand a struct visitor to
 * QvdLowLevelHelper, which stores one cell per symbol, while a shared collector samples dual
 * values so a column format can be set once reading succeeds.
 */
using Morph.DataDrivers.Qvd;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Localization = Morph.CSContracts.Localization;
internal sealed partial class QvdColumnVocabulary
{
  private QvdFieldMetadata __metadata;
  private int __bitOffset;
  private int __bitWidth;
  private int __bias;
  private int __noOfSymbols;
  private long __offset;
  private long __length;
  private ColumnFormat __columnFormat;
  public Cell[] cells;
  private int __bytesToScan;
  private int __topMagicBits;
  public QvdColumnVocabulary(QvdFieldMetadata fm)
  {
    __SetMetadata(fm);
    __SetBitOffset(FieldMetadata().BitOffset);
    __SetBitWidth(FieldMetadata().BitWidth);
    __SetBias(FieldMetadata().Bias);
    long no_of_symbols = FieldMetadata().NoOfSymbols;
    __SetOffset(FieldMetadata().Offset);
    long byte_length = FieldMetadata().Length;
    // A nonzero bias counts one more against the cap, and the check runs on the long value before
    // the narrowing cast below.
    if (no_of_symbols + (GetBias() != 0 ? 1 : 0) > 536870896L)
      throw new System.Exception(string.Format(_L("Field '{0}' in QVD file has too many vocabulary items (max allowed is {1})"),
          GetFieldName(), 536870896));
    __SetNoOfSymbols((int)no_of_symbols);
    __SetLength(byte_length);
    // A zero bit width still occupies one bit here, so for a non-negative offset the end byte is
    // never before the start byte.
    int literal_bits_and_more_bits = GetBitWidth() == 0 ? 1 : GetBitWidth();
    // The start byte holds the first index bit and the end byte the last: BitOffset 13 with
    // BitWidth 6 gives start 13 >> 3 = 1 and end 18 >> 3 = 2.
    __bytesToScan = GetBitOffset() >> 3;
    __topMagicBits = (GetBitOffset() + literal_bits_and_more_bits - 1) >> 3;
    if (__bytesToScan > __topMagicBits)
      __bytesToScan = __topMagicBits;
  }
  public QvdFieldMetadata FieldMetadata() => __metadata;
  private void __SetMetadata(QvdFieldMetadata value)
  {
    __metadata = value;
  }
  public string GetFieldName() => FieldMetadata().FieldName;
  public int GetBitOffset() => __bitOffset;
  private void __SetBitOffset(int value)
  {
    __bitOffset = value;
  }
  public int GetBitWidth() => __bitWidth;
  private void __SetBitWidth(int value)
  {
    __bitWidth = value;
  }
  public int GetBias() => __bias;
  private void __SetBias(int value)
  {
    __bias = value;
  }
  public int GetNoOfSymbols() => __noOfSymbols;
  private void __SetNoOfSymbols(int value)
  {
    __noOfSymbols = value;
  }
  public long GetOffset() => __offset;
  private void __SetOffset(long value)
  {
    __offset = value;
  }
  public long GetLength() => __length;
  private void __SetLength(long value)
  {
    __length = value;
  }
  public bool IsLengthLarge() => GetLength() >= 2147483575L;
  public ColumnFormat GetColumnFormat() => __columnFormat;
  private void __SetFormat(ColumnFormat value)
  {
    __columnFormat = value;
  }
  public int GetStartByte() => __bytesToScan;
  public int GetEndByte() => __topMagicBits;
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static Cell _NumberOrError(double dv)
  {
    // The bound is decimal's range, so the cast below cannot overflow; infinities fail this test
    // too, while NaN compares false both ways and needs its own check.
    if (dv > 7.922816251426434e+28 || dv < -7.922816251426434e+28)
      return Cell.NewError(string.Format(_L1("Too large or too small value found in QVD/QVF: {0}"), dv));
    if (double.IsNaN(dv))
      return Cell.NewError(_L1("NaN value found in QVD/QVF"));
    return Cell.NewNumber((decimal)dv);
  }
  public void ScanVocab(byte[] buffer, int bufPos, CancellationToken ct)
  {
    // One more slot than the symbol count, because slot 0 holds Nothing and the visitor starts
    // writing at 1.
    int noOfSymbols = GetNoOfSymbols() + 1;
    cells = new Cell[noOfSymbols];
    cells[0] = Cell.Nothing;

    VocabVisitor visitor = new VocabVisitor()
    {
      cells = cells,
      cellIndex = 1,
      dualState = new VocabCollector()
    };
    // The buffer path accepts only lengths within this limit, which also keeps the int cast and
    // the span length valid.
    if (GetLength() > 2147483575L
      || GetLength() >= Int32.MaxValue)
    {
      throw new Exception("The vocabulary is too large.");
    }
    int len = (int)GetLength();
    // The visitor is a struct passed by ref, so its advanced cellIndex is visible here afterwards;
    // a copy would leave it at 1.
    QvdLowLevelHelper.ScanQvdVocab(ref visitor, new ReadOnlySpan<byte>(buffer, bufPos, len), ct);
    // A short vocabulary fails as well as an overlong one, since the count must match exactly.
    if(visitor.cellIndex !=  noOfSymbols)
    {
      throw new Exception(Localization.Localizer.Localize(("Invalid number of symbols found in vocabulary")));
    }
    // The format is set only after a complete, correctly counted scan, from the dual values the
    // collector kept.
    __SetFormat(visitor.dualState.GetHighlightedFormat());
  }
  /// <summary>
  /// Stream variant for vocabularies too large for one buffer; any failure inside the reader other
  /// than cancellation is reported as a symbol count error.
  /// </summary>
  public void ReadVocabFromStream(FileStream fs, CancellationToken ct)
  {
     long noOfSymbols = this.GetNoOfSymbols() + 1;
     cells = new Cell[noOfSymbols];
     cells[0] = Cell.Nothing;
     VocabVisitor visitor = new VocabVisitor()
    {
     cells = cells,
     cellIndex = 1,
     dualState = new VocabCollector()
    };
    // Catch order matters: the cancellation clause has to come first, or the general clause would
    // wrap cancellations too.
    try
    {
     QvdLowLevelHelper.ReadLargeVocabFromStream(ref visitor, fs, this.GetLength(), GetNoOfSymbols(), ct);
    }
    catch (OperationCanceledException)
    {
     throw;
    }
    catch (Exception ex)
    {
     throw new Exception(Localization.Localizer.Localize(("Invalid number of symbols found in vocabulary")), ex);
    }
     if (visitor.cellIndex != noOfSymbols)
    {
     throw new Exception(Localization.Localizer.Localize(("Invalid number of symbols found in vocabulary")));
    }
     __SetFormat(visitor.dualState.GetHighlightedFormat());
  }
    
  private string _L(string message) => Localization.Localizer.Localize(this, message);
  private static string _L1(string message) => Localization.Localizer.Localize(message);
  
  private struct VocabVisitor : IQvdVocabVisitor
  {
    public VocabCollector dualState;
    public Cell[] cells;
    public int cellIndex;

    /// <summary>
    /// Turns true once the collector has stopped sampling, so dual text after that point is of no
    /// further use to it.
    /// </summary>
    public bool ShouldSkipDualText => !dualState.collecting;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnDouble(double d)
    {
      cells[cellIndex] = _NumberOrError(d);
      cellIndex++;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnInt(int i)
    {
      cells[cellIndex] = Cell.NewNumber(i);
      cellIndex++;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnText(string s)
    {
      cells[cellIndex] = Cell.NewText(s);
      cellIndex++;
    }

    /// <summary>
    /// The cell keeps only the number; the text goes solely to the collector.
    /// </summary>
    public void OnDualDouble(double d, string txt)
    {
      cells[cellIndex] = _NumberOrError(d);
      cellIndex++;
      dualState.Collect(d, txt);
    }

    public void OnDualInt(int i, string txt)
    {
      cells[cellIndex] = Cell.NewNumber(i);
      cellIndex++;
      dualState.Collect(i, txt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] // Force cold path
    public void OnUnknown()
    {
      throw new Exception(Localization.Localizer.Localize(("Unknown record type found in vocabulary")));
    }
    [MethodImpl(MethodImplOptions.NoInlining)] // Force cold path
    public void OnOutOfBounds()
    {
      throw new Exception(Localization.Localizer.Localize(("Invalid number of symbols found in vocabulary")));
    }
  }
  /// <summary>
  /// Keeps a buffer, offset and length so that UTF-8 decoding happens only when GetText is called.
  /// </summary>
  private struct Utf8Slice
  {
    public byte[] bytes;
    public int offset;
    public int length;
    public Utf8Slice(byte[] buf, int pos, int len)
    {
      bytes = buf;
      offset = pos;
      length = len;
    }
    public string GetText()
    {
      return Encoding.UTF8.GetString(bytes, offset, length);
    }
  }
  private sealed partial class VocabCollector
  {
    /// <summary>
    /// Samples the first 20 dual values: each call counts, and on the 20th the flag turns off, so
    /// that value is still examined but the 21st returns at once. Only numbers inside the fixed
    /// range keep their text, and any accepted double with a fractional part sets isFloat.
    /// </summary>
    private long counter;
    private bool isFloat;
    internal bool collecting = true;
    List<string> collectedValues = new List<string>(20);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool IsInRange(double d)
    {
      return d >= 7306 && d <= 80355;
    }
    internal void Collect(double d, string s)
    {
      if (!collecting)
        return;
      counter++;
      collecting = counter < 20;
      if (!IsInRange(d))
        return;
      isFloat |= d != System.Math.Truncate(d);
      OnDualAccepted(s);
    }
    internal void Collect(int i, string s)
    {
      if (!collecting)
        return;
      counter++;
      collecting = counter < 20;
      if (!IsInRange(i))
        return;
      OnDualAccepted(s);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void OnDualAccepted(string s)
    {
      collectedValues.Add(s);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool IsSubsetOf(ReadOnlySpan<TokenFmt> arg, ReadOnlySpan<TokenFmt> of)
    {
      // Each token of `of` must share at least one flag bit with the token at the same position in
      // arg, and arg may be longer: [Day|Month, Year] checked against [Day] is true.
      if (arg.Length < of.Length)
        return false;
      for (int i = 0; i < of.Length; i++)
      {
        if ((arg[i] & of[i]) == 0)
          return false;
      }
      return true;
    }
    internal static (bool hasTime, bool hasDate) ClassifyTokens(ReadOnlySpan<TokenFmt> parsedFormat)
    {
      if (parsedFormat.IsEmpty)
        return (false, false);
      bool hasTimePart = false;
      bool hasDatePart = false;
      for (int i = 0; i < parsedFormat.Length; i++)
      {
        // Any token carrying the TimeHour24 bit marks a time part and any with Day or Month marks
        // a date part; tokens with neither leave both flags unchanged.
        if (((long)parsedFormat[i] & (long)TokenFmt.TimeHour24) != 0)
          hasTimePart = true;
        if (((long)parsedFormat[i] & (long)TokenFmt.Day) != 0 || ((long)parsedFormat[i] & (long)TokenFmt.Month) != 0)
          hasDatePart = true;
      }
      return (hasTimePart, hasDatePart);
    }
  }
}
