/*
 * Converts spans of spreadsheet-style Cell values into typed spans ready for Parquet column
 * writers. Each Fill method walks the source span by index and writes the converted value into the
 * target at that same index. When a cell cannot be converted, it calls ValidateCell on the writer
 * with the cell and its index, then stores null or the type's default. The nullable variants map
 * Nothing cells to null without calling ValidateCell. The non-nullable variants send every cell
 * they cannot convert to ValidateCell, Nothing cells included. The target span must be at least as
 * long as the source, or indexing throws.
 */
using System;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;using ParquetSharp;
static class CellSpanConverters
{
    /// <summary>
    /// DateTime for OLE Automation date 0. The TimeSpan fillers subtract it from a converted cell,
    /// so the result is that date's distance from this epoch.
    /// </summary>
    private static DateTime oaDateEpoch = DateTime.FromOADate(0);
    /// <summary>
    /// Inclusive bounds. The long and ulong limits convert implicitly to decimal, so comparisons
    /// are exact. For example, 127.4 lies within -128..127, but 127.6 does not.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]internal static bool IsInRange(decimal x, long l,long y){return x>=l&&x<=y;}[MethodImpl(MethodImplOptions.AggressiveInlining)]internal static bool IsInRange(decimal x, ulong l,ulong y){return x>=l&&x<=y;}[MethodImpl(MethodImplOptions.AggressiveInlining)]internal static bool IsInRange(decimal x, ulong y){return x>=0&&x<=y;}
/// <summary>
/// No validation happens here: every non-Nothing cell contributes its Content, error cells
/// included.
/// </summary>
internal static void FillStrings(ParquetColumnWriterBase c,Span<Cell>s,Span<string>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e.IsNothing)t[i]=null;else t[i]=e.Content;}}
/// <summary>
/// Same as FillStrings, except that error cells are also written as null instead of their Content.
/// </summary>
internal static void FillStringsNullingErrors(ParquetColumnWriterBase c,Span<Cell>s,Span<string>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e.IsNothing||e.IsError)t[i]=null;else t[i]=e.Content;}}
/// <summary>
/// Pattern shared by every nullable filler: a matching cell is converted, a Nothing cell becomes
/// null silently, and any other cell goes to ValidateCell and is then stored as null.
/// </summary>
internal static void FillNullableBooleans(ParquetColumnWriterBase c,Span<Cell>s,Span<bool?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Boolean v)t[i]=v.Item;else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Convert.ToSByte rounds fractions to the nearest integer, with ties going to the even one (2.5
/// becomes 2, 3.5 becomes 4). The decimal.To* calls in the other integer fillers truncate toward
/// zero instead.
/// </summary>
internal static void FillNullableSBytes(ParquetColumnWriterBase c,Span<Cell>s,Span<sbyte?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-128L,127L))t[i]=Convert.ToSByte(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Fractions truncate: 254.9 becomes 254. A value of -0.5 fails the range check and is validated,
/// even though truncating it would give 0.
/// </summary>
internal static void FillNullableBytes(ParquetColumnWriterBase c,Span<Cell>s,Span<byte?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,255L))t[i]=decimal.ToByte(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableShorts(ParquetColumnWriterBase c,Span<Cell>s,Span<short?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-32768L,32767L))t[i]=decimal.ToInt16(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableUShorts(ParquetColumnWriterBase c,Span<Cell>s,Span<ushort?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,65535L))t[i]=decimal.ToUInt16(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableInts(ParquetColumnWriterBase c,Span<Cell>s,Span<int?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-2147483648L,2147483647L))t[i]=decimal.ToInt32(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableUInts(ParquetColumnWriterBase c,Span<Cell>s,Span<uint?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,4294967295L))t[i]=decimal.ToUInt32(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Decimal can hold values far beyond long's range, so the check is still needed. decimal.ToInt64
/// truncates, so -3.7 becomes -3.
/// </summary>
internal static void FillNullableLongs(ParquetColumnWriterBase c,Span<Cell>s,Span<long?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,long.MinValue,long.MaxValue))t[i]=decimal.ToInt64(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// The lower bound is 0, so any negative value, even -0.2, is sent to ValidateCell.
/// </summary>
internal static void FillNullableULongs(ParquetColumnWriterBase c,Span<Cell>s,Span<ulong?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0UL,ulong.MaxValue))t[i]=decimal.ToUInt64(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// No range check is made because every decimal fits in a float, but precision can drop. For
/// example, 16777217 is stored as 16777216.
/// </summary>
internal static void FillNullableFloats(ParquetColumnWriterBase c,Span<Cell>s,Span<float?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=decimal.ToSingle(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Double keeps about 15 to 17 significant digits, so decimals with more digits are rounded rather
/// than rejected.
/// </summary>
internal static void FillNullableDoubles(ParquetColumnWriterBase c,Span<Cell>s,Span<double?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=decimal.ToDouble(v.Item);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// The cell's decimal is stored unchanged. Scale and precision handling is left to the column
/// writer.
/// </summary>
internal static void FillNullableDecimals(ParquetColumnWriterBase c,Span<Cell>s,Span<decimal?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=v.Item;else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Any cell that ContractsUtil.CellToDateTime accepts is converted, whatever its Cell kind. Only
/// cells it rejects reach the Nothing and ValidateCell branches.
/// </summary>
internal static void FillNullableParquetDates(ParquetColumnWriterBase c,Span<Cell>s,Span<Date?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=new Date(v);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableDateTimes(ParquetColumnWriterBase c,Span<Cell>s,Span<DateTime?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=v;else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
internal static void FillNullableDateTimeNanos(ParquetColumnWriterBase c,Span<Cell>s,Span<DateTimeNanos?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=new DateTimeNanos(v);else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Only Number cells that also convert to a DateTime are accepted. A span longer than one day is
/// passed to ValidateCell but is still written, unlike the other failures. Exactly one day passes,
/// and negative spans pass unchecked.
/// </summary>
internal static void FillNullableTimeSpans(ParquetColumnWriterBase c,Span<Cell>s,Span<TimeSpan?>t){for(int i=0;i<s.Length;i++){var e=s[i];var v=ContractsUtil.CellToDateTime(e);if(e is Cell.Number&&v.HasValue){var ts=v.Value-oaDateEpoch;if(ts.TotalDays>1){c.ValidateCell(e,i);}t[i]=ts;}else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Only Text cells are parsed. Text that Guid.TryParse rejects is validated and stored as null, the
/// same as a non-text cell.
/// </summary>
internal static void FillNullableGuids(ParquetColumnWriterBase c,Span<Cell>s,Span<Guid?>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Text v&&Guid.TryParse(v.Item,out var g))t[i]=g;else if(e.IsNothing)t[i]=null;else{c.ValidateCell(e,i);t[i]=null;}}}
/// <summary>
/// Follows the nullable date pattern, but stores ParquetUtils.ToInt96Timestamp of the converted
/// DateTime. Its parameters are named a, b and c, not c, s and t.
/// </summary>
public static void FillNullableInt96s(ParquetColumnWriterBase a,Span<Cell>b,Span<Int96?>c){for(int i=0;i<b.Length;i++){var e=b[i];if(ContractsUtil.CellToDateTime(e)is{}v)c[i]=ParquetUtils.ToInt96Timestamp(v);else if(e.IsNothing)c[i]=null;else{a.ValidateCell(e,i);c[i]=null;}}}
/// <summary>
/// Non-nullable pattern: there is no Nothing branch, so empty cells also go to ValidateCell and are
/// stored as false.
/// </summary>
internal static void FillBooleans(ParquetColumnWriterBase c,Span<Cell>s,Span<bool>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Boolean v)t[i]=v.Item;else{c.ValidateCell(e,i);t[i]=false;}}}
internal static void FillSBytes(ParquetColumnWriterBase c,Span<Cell>s,Span<sbyte>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-128L,127L))t[i]=Convert.ToSByte(v.Item);else{c.ValidateCell(e,i);t[i]=0;}}}
internal static void FillBytes(ParquetColumnWriterBase c,Span<Cell>s,Span<byte>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,255L))t[i]=decimal.ToByte(v.Item);else{c.ValidateCell(e,i);t[i]=0;}}}
internal static void FillShorts(ParquetColumnWriterBase c,Span<Cell>s,Span<short>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-32768L,32767L))t[i]=decimal.ToInt16(v.Item);else{c.ValidateCell(e,i);t[i]=0;}}}
internal static void FillUShorts(ParquetColumnWriterBase c,Span<Cell>s,Span<ushort>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,65535L))t[i]=decimal.ToUInt16(v.Item);else{c.ValidateCell(e,i);t[i]=0;}}}
/// <summary>
/// Out-of-range or non-numeric cells, including Nothing, are validated and become 0. Within range,
/// 7.9 becomes 7.
/// </summary>
internal static void FillInts(ParquetColumnWriterBase c,Span<Cell>s,Span<int>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,-2147483648L,2147483647L))t[i]=decimal.ToInt32(v.Item);else{c.ValidateCell(e,i);t[i]=0;}}}
internal static void FillUInts(ParquetColumnWriterBase c,Span<Cell>s,Span<uint>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0L,4294967295L))t[i]=decimal.ToUInt32(v.Item);else{c.ValidateCell(e,i);t[i]=0u;}}}
internal static void FillLongs(ParquetColumnWriterBase c,Span<Cell>s,Span<long>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,long.MinValue,long.MaxValue))t[i]=decimal.ToInt64(v.Item);else{c.ValidateCell(e,i);t[i]=0L;}}}
/// <summary>
/// As in FillNullableULongs, negative fractions are rejected rather than truncated to 0.
/// </summary>
internal static void FillULongs(ParquetColumnWriterBase c,Span<Cell>s,Span<ulong>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v&&IsInRange(v.Item,0UL,ulong.MaxValue))t[i]=decimal.ToUInt64(v.Item);else{c.ValidateCell(e,i);t[i]=0UL;}}}
internal static void FillFloats(ParquetColumnWriterBase c,Span<Cell>s,Span<float>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=decimal.ToSingle(v.Item);else{c.ValidateCell(e,i);t[i]=0f;}}}
internal static void FillDoubles(ParquetColumnWriterBase c,Span<Cell>s,Span<double>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=decimal.ToDouble(v.Item);else{c.ValidateCell(e,i);t[i]=0d;}}}
internal static void FillDecimals(ParquetColumnWriterBase c,Span<Cell>s,Span<decimal>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Number v)t[i]=v.Item;else{c.ValidateCell(e,i);t[i]=default;}}}
/// <summary>
/// Rejected cells, Nothing included, store default(Date) after validation.
/// </summary>
internal static void FillParquetDates(ParquetColumnWriterBase c,Span<Cell>s,Span<Date>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=new Date(v);else{c.ValidateCell(e,i);t[i]=default;}}}
internal static void FillDateTimes(ParquetColumnWriterBase c,Span<Cell>s,Span<DateTime>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=v;else{c.ValidateCell(e,i);t[i]=default;}}}
internal static void FillDateTimeNanos(ParquetColumnWriterBase c,Span<Cell>s,Span<DateTimeNanos>t){for(int i=0;i<s.Length;i++){var e=s[i];if(ContractsUtil.CellToDateTime(e)is{}v)t[i]=new DateTimeNanos(v);else{c.ValidateCell(e,i);t[i]=default;}}}
/// <summary>
/// Same as FillNullableTimeSpans, except that a Nothing cell is validated and stored as
/// TimeSpan.Zero rather than null.
/// </summary>
internal static void FillTimeSpans(ParquetColumnWriterBase c,Span<Cell>s,Span<TimeSpan>t){for(int i=0;i<s.Length;i++){var e=s[i];var v=ContractsUtil.CellToDateTime(e);if(e is Cell.Number&&v.HasValue){var ts=v.Value-oaDateEpoch;if(ts.TotalDays>1){c.ValidateCell(e,i);}t[i]=ts;}else{c.ValidateCell(e,i);t[i]=default;}}}
internal static void FillGuids(ParquetColumnWriterBase c,Span<Cell>s,Span<Guid>t){for(int i=0;i<s.Length;i++){var e=s[i];if(e is Cell.Text v&&Guid.TryParse(v.Item,out var g))t[i]=g;else{c.ValidateCell(e,i);t[i]=default;}}}
/// <summary>
/// Rejected cells store default(Int96) after ValidateCell, using the same a, b, c parameter order
/// as its nullable counterpart.
/// </summary>
public static void FillInt96s(ParquetColumnWriterBase a,Span<Cell>b,Span<Int96>c){for(int i=0;i<b.Length;i++){var e=b[i];if(ContractsUtil.CellToDateTime(e)is{}v)c[i]=ParquetUtils.ToInt96Timestamp(v);else{a.ValidateCell(e,i);c[i]=default;}}}
}
