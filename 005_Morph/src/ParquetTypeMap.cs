/*
 * Maps .NET element types to column handlers, each of which makes a BatchColumnReader<T> per
 * column with a callback from ColumnValueAdapters. A default table covers the numeric, date, time
 * and Guid types in plain and nullable form plus string, while Int96, Int96? and byte[] are keys
 * with null handlers. Two more tables copy the default and give the Int96 keys either timestamp or
 * raw Int96 callbacks. GetHandlers picks one of the three tables by the ApacheParquetInt96Handling
 * setting, and every handler also reports the ColumnFormat its column requires.
 */
using Morph.CSContracts;
using Morph.FSContracts;
using ParquetSharp;
using System;
using System.Collections.Generic;
using System.Threading;

internal static class ParquetTypeMap
{
    /// <summary>
    /// Must stay declared before the two tables below: static initializers run in textual order,
    /// and WithOverrides copies this dictionary, which would still be null if it came later and
    /// would make the copy constructor throw. The null values mean a lookup finds these keys but
    /// gets no handler back; byte[] stays null in every table.
    /// </summary>
    private static Dictionary<System.Type, ColumnHandlerBase> defaultHandlers = new Dictionary<System.Type, ColumnHandlerBase>
    {
        { typeof(bool), new TypedColumnHandler<bool>(ColumnValueAdapters.AddBooleans) },
        { typeof(bool?), new TypedColumnHandler<bool?>(ColumnValueAdapters.AddNullableBooleans) },
        { typeof(sbyte), new TypedColumnHandler<sbyte>(ColumnValueAdapters.AddSBytes) },
        { typeof(sbyte?), new TypedColumnHandler<sbyte?>(ColumnValueAdapters.AddNullableSBytes) },
        { typeof(byte), new TypedColumnHandler<byte>(ColumnValueAdapters.AddBytes) },
        { typeof(byte?), new TypedColumnHandler<byte?>(ColumnValueAdapters.AddNullableBytes) },
        { typeof(short), new TypedColumnHandler<short>(ColumnValueAdapters.AddShorts) },
        { typeof(short?), new TypedColumnHandler<short?>(ColumnValueAdapters.AddNullableShorts) },
        { typeof(ushort), new TypedColumnHandler<ushort>(ColumnValueAdapters.AddUShorts) },
        { typeof(ushort?), new TypedColumnHandler<ushort?>(ColumnValueAdapters.AddNullableUShorts) },
        { typeof(int), new TypedColumnHandler<int>(ColumnValueAdapters.AddInts) },
        { typeof(int?), new TypedColumnHandler<int?>(ColumnValueAdapters.AddNullableInts) },
        { typeof(uint), new TypedColumnHandler<uint>(ColumnValueAdapters.AddUInts) },
        { typeof(uint?), new TypedColumnHandler<uint?>(ColumnValueAdapters.AddNullableUInts) },
        { typeof(long), new TypedColumnHandler<long>(ColumnValueAdapters.AddLongs) },
        { typeof(long?), new TypedColumnHandler<long?>(ColumnValueAdapters.AddNullableLongs) },
        { typeof(ulong), new TypedColumnHandler<ulong>(ColumnValueAdapters.AddULongs) },
        { typeof(ulong?), new TypedColumnHandler<ulong?>(ColumnValueAdapters.AddNullableULongs) },
        { typeof(float), new TypedColumnHandler<float>(ColumnValueAdapters.AddFloats) },
        { typeof(float?), new TypedColumnHandler<float?>(ColumnValueAdapters.AddNullableFloats) },
        { typeof(double), new TypedColumnHandler<double>(ColumnValueAdapters.AddDoubles) },
        { typeof(double?), new TypedColumnHandler<double?>(ColumnValueAdapters.AddNullableDoubles) },
        { typeof(decimal), new TypedColumnHandler<decimal>(ColumnValueAdapters.AddDecimals) },
        { typeof(decimal?), new TypedColumnHandler<decimal?>(ColumnValueAdapters.AddNullableDecimals) },
        { typeof(Date), new TypedColumnHandler<Date>(ColumnValueAdapters.AddDates) },
        { typeof(Date?), new TypedColumnHandler<Date?>(ColumnValueAdapters.AddNullableDates) },
        { typeof(DateTime), new TypedColumnHandler<DateTime>(ColumnValueAdapters.AddDateTimes) },
        { typeof(DateTime?), new TypedColumnHandler<DateTime?>(ColumnValueAdapters.AddNullableDateTimes) },
        { typeof(DateTimeNanos), new TypedColumnHandler<DateTimeNanos>(ColumnValueAdapters.AddDateTimeNanos) },
        { typeof(DateTimeNanos?), new TypedColumnHandler<DateTimeNanos?>(ColumnValueAdapters.AddNullableDateTimeNanos) },
        { typeof(TimeSpan), new TypedColumnHandler<TimeSpan>(ColumnValueAdapters.AddTimeSpans) },
        { typeof(TimeSpan?), new TypedColumnHandler<TimeSpan?>(ColumnValueAdapters.AddNullableTimeSpans) },
        { typeof(TimeSpanNanos), new TypedColumnHandler<TimeSpanNanos>(ColumnValueAdapters.AddTimeSpanNanos) },
        { typeof(TimeSpanNanos?), new TypedColumnHandler<TimeSpanNanos?>(ColumnValueAdapters.AddNullableTimeSpanNanos) },
        { typeof(Guid), new TypedColumnHandler<Guid>(ColumnValueAdapters.AddGuids) },
        { typeof(Guid?), new TypedColumnHandler<Guid?>(ColumnValueAdapters.AddNullableGuids) },
        { typeof(string), new TypedColumnHandler<string>(ColumnValueAdapters.AddStrings) },
        { typeof(Int96), null },
        { typeof(Int96?), null },
        { typeof(byte[]), null },
    };

    /// <summary>
    /// Shallow copy of the default table: every entry except the two Int96 keys points at the very
    /// same handler objects.
    /// </summary>
    private static Dictionary<System.Type, ColumnHandlerBase> int96TimestampHandlers = WithOverrides(
        new (System.Type, ColumnHandlerBase)[]
        {
            (typeof(Int96), new TypedColumnHandler<Int96>(ColumnValueAdapters.AddInt96Timestamps)),
            (typeof(Int96?), new TypedColumnHandler<Int96?>(ColumnValueAdapters.AddNullableInt96Timestamps)),
        });

    private static Dictionary<System.Type, ColumnHandlerBase> int96RawHandlers = WithOverrides(
        new (System.Type, ColumnHandlerBase)[]
        {
            (typeof(Int96), new TypedColumnHandler<Int96>(ColumnValueAdapters.AddInt96s)),
            (typeof(Int96?), new TypedColumnHandler<Int96?>(ColumnValueAdapters.AddNullableInt96s)),
        });

    /// <summary>
    /// Returns the shared static dictionary itself, not a copy, so any change a caller makes to it
    /// is seen by every later caller with the same setting. Any setting other than Timestamps or
    /// DecimalNumbers gets the default table, where Int96 columns have null handlers.
    /// </summary>
    internal static Dictionary<System.Type, ColumnHandlerBase> GetHandlers(ApacheParquetInt96Handling int96Handling)
    {
        switch (int96Handling)
        {
            case ApacheParquetInt96Handling.Timestamps:
                return int96TimestampHandlers;
            case ApacheParquetInt96Handling.DecimalNumbers:
                return int96RawHandlers;
            default:
                return defaultHandlers;
        }
    }

    /// <summary>
    /// Copies defaultHandlers, then assigns each override by key, which replaces an existing entry
    /// or adds a new one; a type listed twice keeps its last handler.
    /// </summary>
    private static Dictionary<System.Type, ColumnHandlerBase> WithOverrides((System.Type, ColumnHandlerBase)[] overrides)
    {
        var handlers = new Dictionary<System.Type, ColumnHandlerBase>(defaultHandlers);
        foreach (var (type, handler) in overrides)
        {
            handlers[type] = handler;
        }
        return handlers;
    }

    #region Columns to Columns

    /// <summary>
    /// Wraps one callback for element type T and holds no per-column state, so one handler serves
    /// every column of that type.
    /// </summary>
    internal sealed class TypedColumnHandler<T> : ColumnHandlerBase
    {
        private BatchColumnReader<T>.BatchCallback data;

        /// <summary>
        /// Computed per instance from T, so TypedColumnHandler&lt;DateTime?&gt; has this flag set
        /// and TypedColumnHandler&lt;Int96&gt; does not, whichever Int96 callback it wraps.
        /// </summary>
        private readonly bool isDateTime =
            typeof(T) == typeof(DateTimeNanos) ||
            typeof(T) == typeof(DateTimeNanos?) ||
            typeof(T) == typeof(DateTime) ||
            typeof(T) == typeof(DateTime?);

        private readonly bool isDate =
            typeof(T) == typeof(Date) ||
            typeof(T) == typeof(Date?);

        public TypedColumnHandler(BatchColumnReader<T>.BatchCallback data)
        {
            this.data = data;
        }

        /// <summary>
        /// The date and date-time type sets do not overlap, so the order of the two checks does not
        /// matter; for example, Date? yields DateYYYYMMDD_DashSeparated, DateTimeNanos yields
        /// DateDDMMMYYYYHHMMSS, and int or Int96 yields NoFormat.
        /// </summary>
        internal override ColumnFormat GetRequiredFormat()
        {
            if (isDate) return ColumnFormat.DateYYYYMMDD_DashSeparated;
            if (isDateTime) return ColumnFormat.DateDDMMMYYYYHHMMSS;
            return ColumnFormat.NoFormat;
        }

        /// <summary>
        /// Builds a fresh BatchColumnReader&lt;T&gt; on every call from the stored callback plus
        /// the column index, proto column and cancellation token; nothing is cached between
        /// columns.
        /// </summary>
        internal override ColumnReaderBase CreateWriter(
            int colIndex, ProtoColumn protoCol, CancellationToken ct)
        {
            return new BatchColumnReader<T>(data, colIndex, protoCol, ct);
        }
    }

    /// <summary>
    /// Lets the tables hold handlers of different T under one value type, so callers can create
    /// readers and query formats without knowing T.
    /// </summary>
    internal abstract class ColumnHandlerBase
    {
        internal abstract ColumnReaderBase CreateWriter(
            int colIndex,
            ProtoColumn protoCol,
            CancellationToken ct);

        /// <summary>
        /// Specifies the custom format this processor requires, if any.
        /// </summary>
        internal abstract ColumnFormat GetRequiredFormat();
    }
    #endregion
}
