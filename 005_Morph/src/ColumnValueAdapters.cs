using System;
using Morph.DataDrivers.Parquet;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using ParquetSharp;

/// <summary>
/// A simple utility to help stream data from a <see cref="ParquetSharp.ColumnReader{TValue}"/> into an <see cref="IProtoColumn"/>.
/// </summary>
internal static partial class ColumnValueAdapters
{
    /// <summary>
    /// DateTime.FromOADate(0) is 30 December 1899, the base of OLE Automation dates.
    /// </summary>
    static DateTime unixEpochBase = DateTime.FromOADate(0);

    /// <summary>
    /// Copies boolean values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddBooleans(ReadOnlySpan<bool> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // Booleans are stored as they are; every integer type below is widened to long.
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddSBytes(ReadOnlySpan<sbyte> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddBytes(ReadOnlySpan<byte> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddShorts(ReadOnlySpan<short> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddUShorts(ReadOnlySpan<ushort> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddInts(ReadOnlySpan<int> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddUInts(ReadOnlySpan<uint> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // Widening to long keeps every uint value; ulong goes to decimal because its values
            // above long.MaxValue would not fit.
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddLongs(ReadOnlySpan<long> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddULongs(ReadOnlySpan<ulong> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddFloats(ReadOnlySpan<float> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // NaN or infinity, or a value outside the decimal range, cannot be converted to decimal
            // and is stored as an error in its cell, so the rest of the column still loads.
            if (ConverterHelper.floatCanBeConvertedToDecimal(span[i]))
                column.Add((decimal)span[i]);
            else
                column.AddError("can't convert to decimal");
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddDoubles(ReadOnlySpan<double> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            if (ConverterHelper.doubleCanBeConvertedToDecimal(span[i]))
                column.Add((decimal)span[i]);
            else
                column.AddError("can't convert to decimal");
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddDecimals(ReadOnlySpan<decimal> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            column.Add(span[i]);
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddTimeSpans(ReadOnlySpan<TimeSpan> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // Adding the duration to the OLE base and converting back gives days as a fraction,
            // e.g. 12 hours becomes 0.5.
            var time = unixEpochBase + span[i];
            column.Add((decimal)time.ToOADate());
        }
    }

    /// <summary>
    /// Copies values from the <paramref name="span"/> into the destination <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddStrings(ReadOnlySpan<string> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // A null string is stored as an empty value, not as text.
            if (span[i] is { } item)
                column.Add(item);
            else
                column.AddNothing();
        }
    }

    /// <summary>
    /// Stream values into the <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddInt96s(ReadOnlySpan<Int96> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            var data = span[i];
            // A, B and C become the low, middle and high 32 bits of a non-negative decimal with no
            // scale.
            column.Add(new decimal(data.A, data.B, data.C, false, 0));
        }
    }

    /// <summary>
    /// Stream values into the <paramref name="column"/>.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <param name="column">The column.</param>
    public static void AddInt96Timestamps(ReadOnlySpan<Int96> span, ProtoColumn column)
    {
        for (var i = 0; i < span.Length; ++i)
        {
            // A timestamp that cannot be decoded is stored as an error in its cell, so the rest of
            // the column still loads.
            if (ParquetUtils.ToDateTimeDecimal(span[i], out var dt))
                column.Add(dt);
            else
                column.AddError("can't decode date time");
        }
    }
}
