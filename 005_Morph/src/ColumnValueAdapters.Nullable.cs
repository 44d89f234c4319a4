using System;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using ParquetSharp;

internal static partial class ColumnValueAdapters
{
    static void AddValues<T>(ReadOnlySpan<T> span, ProtoColumn column, Func<T, Cell> toCell)
    {
        for (var i = 0; i < span.Length; ++i)
            column.Add(toCell(span[i]));
    }

    static void AddNullables<T>(ReadOnlySpan<T?> span, ProtoColumn column, Func<T, Cell> toCell) where T : struct
    {
        for (var i = 0; i < span.Length; ++i)
        {
            if (span[i] is { } v)
                column.Add(toCell(v));
            else
                column.AddNothing();
        }
    }

    static Cell DateCell(DateTime value) => Cell.NewNumber((decimal)value.ToOADate());

    static Cell TimeCell(TimeSpan value) => DateCell(unixEpochBase + value);

    static Cell Int96TimestampCell(Int96 value) =>
        ParquetUtils.ToDateTimeDecimal(value, out var dt) ? Cell.NewNumber(dt) : Cell.NewError("can't decode date time");

    public static void AddNullableBooleans(ReadOnlySpan<bool?> span, ProtoColumn column) => AddNullables(span, column, Cell.NewBoolean);
    public static void AddNullableSBytes(ReadOnlySpan<sbyte?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableBytes(ReadOnlySpan<byte?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableShorts(ReadOnlySpan<short?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableUShorts(ReadOnlySpan<ushort?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableInts(ReadOnlySpan<int?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableUInts(ReadOnlySpan<uint?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableLongs(ReadOnlySpan<long?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableULongs(ReadOnlySpan<ulong?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(v));
    public static void AddNullableFloats(ReadOnlySpan<float?> span, ProtoColumn column) => AddNullables(span, column, v => ConverterHelper.floatCanBeConvertedToDecimal(v) ? Cell.NewNumber((decimal)v) : Cell.NewError("can't convert to decimal"));
    public static void AddNullableDoubles(ReadOnlySpan<double?> span, ProtoColumn column) => AddNullables(span, column, v => ConverterHelper.doubleCanBeConvertedToDecimal(v) ? Cell.NewNumber((decimal)v) : Cell.NewError("can't convert to decimal"));
    public static void AddNullableDecimals(ReadOnlySpan<decimal?> span, ProtoColumn column) => AddNullables(span, column, Cell.NewNumber);
    public static void AddDates(ReadOnlySpan<Date> span, ProtoColumn column) => AddValues(span, column, v => DateCell(v.DateTime));
    public static void AddNullableDates(ReadOnlySpan<Date?> span, ProtoColumn column) => AddNullables(span, column, v => DateCell(v.DateTime));
    public static void AddDateTimes(ReadOnlySpan<DateTime> span, ProtoColumn column) => AddValues(span, column, DateCell);
    public static void AddNullableDateTimes(ReadOnlySpan<DateTime?> span, ProtoColumn column) => AddNullables(span, column, DateCell);
    public static void AddDateTimeNanos(ReadOnlySpan<DateTimeNanos> span, ProtoColumn column) => AddValues(span, column, v => DateCell(v.DateTime));
    public static void AddNullableDateTimeNanos(ReadOnlySpan<DateTimeNanos?> span, ProtoColumn column) => AddNullables(span, column, v => DateCell(v.DateTime));
    public static void AddNullableTimeSpans(ReadOnlySpan<TimeSpan?> span, ProtoColumn column) => AddNullables(span, column, TimeCell);
    public static void AddTimeSpanNanos(ReadOnlySpan<TimeSpanNanos> span, ProtoColumn column) => AddValues(span, column, v => TimeCell(v.TimeSpan));
    public static void AddNullableTimeSpanNanos(ReadOnlySpan<TimeSpanNanos?> span, ProtoColumn column) => AddNullables(span, column, v => TimeCell(v.TimeSpan));
    public static void AddGuids(ReadOnlySpan<Guid> span, ProtoColumn column) => AddValues(span, column, v => Cell.ToText(v.ToString()));
    public static void AddNullableGuids(ReadOnlySpan<Guid?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.ToText(v.ToString()));
    public static void AddNullableInt96s(ReadOnlySpan<Int96?> span, ProtoColumn column) => AddNullables(span, column, v => Cell.NewNumber(new decimal(v.A, v.B, v.C, false, 0)));
    public static void AddNullableInt96Timestamps(ReadOnlySpan<Int96?> span, ProtoColumn column) => AddNullables(span, column, Int96TimestampCell);
}
