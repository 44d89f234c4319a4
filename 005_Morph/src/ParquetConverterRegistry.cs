/*
 * Chooses the converter that turns the cells of one Parquet export column into a typed
 * ColumnBatchWriter. TryGetConverter looks first at the column's export type, which for
 * timestamps, times and error-tolerant strings decides the .NET type and filler, and otherwise
 * falls back to looking up the column's element type in a static table. The returned ConverterBase
 * hides the generic type, so a caller can hold converters for different types side by side and
 * later call CreateColumn to build the writer for a column with its cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using Morph.CSContracts;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using ParquetSharp;
using ParquetSharp.Schema;
using Morph.DataDrivers.Common;

internal static class ParquetConverterRegistry
{
    /// <summary>
    /// Maps an element type to a shared converter; each non-nullable type has a nullable twin with
    /// its own filler. The table is only read in this class, and its instances serve every column
    /// of that type, since a converter holds nothing but its filler.
    /// </summary>
    static Dictionary<Type, ConverterBase> converterByType = new()
    {
        [typeof(string)]           = new TypedConverter<string>(CellSpanConverters.FillStrings),
        [typeof(bool)]             = new TypedConverter<bool>(CellSpanConverters.FillBooleans),
        [typeof(bool?)]            = new TypedConverter<bool?>(CellSpanConverters.FillNullableBooleans),
        [typeof(sbyte)]            = new TypedConverter<sbyte>(CellSpanConverters.FillSBytes),
        [typeof(sbyte?)]           = new TypedConverter<sbyte?>(CellSpanConverters.FillNullableSBytes),
        [typeof(byte)]             = new TypedConverter<byte>(CellSpanConverters.FillBytes),
        [typeof(byte?)]            = new TypedConverter<byte?>(CellSpanConverters.FillNullableBytes),
        [typeof(short)]            = new TypedConverter<short>(CellSpanConverters.FillShorts),
        [typeof(short?)]           = new TypedConverter<short?>(CellSpanConverters.FillNullableShorts),
        [typeof(ushort)]           = new TypedConverter<ushort>(CellSpanConverters.FillUShorts),
        [typeof(ushort?)]          = new TypedConverter<ushort?>(CellSpanConverters.FillNullableUShorts),
        [typeof(int)]              = new TypedConverter<int>(CellSpanConverters.FillInts),
        [typeof(int?)]             = new TypedConverter<int?>(CellSpanConverters.FillNullableInts),
        [typeof(uint)]             = new TypedConverter<uint>(CellSpanConverters.FillUInts),
        [typeof(uint?)]            = new TypedConverter<uint?>(CellSpanConverters.FillNullableUInts),
        [typeof(long)]             = new TypedConverter<long>(CellSpanConverters.FillLongs),
        [typeof(long?)]            = new TypedConverter<long?>(CellSpanConverters.FillNullableLongs),
        [typeof(ulong)]            = new TypedConverter<ulong>(CellSpanConverters.FillULongs),
        [typeof(ulong?)]           = new TypedConverter<ulong?>(CellSpanConverters.FillNullableULongs),
        [typeof(float)]            = new TypedConverter<float>(CellSpanConverters.FillFloats),
        [typeof(float?)]           = new TypedConverter<float?>(CellSpanConverters.FillNullableFloats),
        [typeof(double)]           = new TypedConverter<double>(CellSpanConverters.FillDoubles),
        [typeof(double?)]          = new TypedConverter<double?>(CellSpanConverters.FillNullableDoubles),
        [typeof(decimal)]          = new TypedConverter<decimal>(CellSpanConverters.FillDecimals),
        [typeof(decimal?)]         = new TypedConverter<decimal?>(CellSpanConverters.FillNullableDecimals),
        [typeof(Date)]             = new TypedConverter<Date>(CellSpanConverters.FillParquetDates),
        [typeof(Date?)]            = new TypedConverter<Date?>(CellSpanConverters.FillNullableParquetDates),
        [typeof(Guid)]             = new TypedConverter<Guid>(CellSpanConverters.FillGuids),
        [typeof(Guid?)]            = new TypedConverter<Guid?>(CellSpanConverters.FillNullableGuids),
        [typeof(Int96)]            = new TypedConverter<Int96>(CellSpanConverters.FillInt96s),
        [typeof(Int96?)]           = new TypedConverter<Int96?>(CellSpanConverters.FillNullableInt96s),
        [typeof(byte[])]           = null,
    };

    /// <summary>
    /// Returns true with a converter when one is known for the column; the export type wins over
    /// the element type, so a TimestampMillis column gets a DateTime converter whatever its element
    /// type is.
    /// </summary>
    internal static bool TryGetConverter(ParquetExportColumn exportColumn, out ConverterBase converter)
    {
        converter = null;

        switch (exportColumn.ExportType)
        {
            case ParquetExportType.StringIgnoreErrors:
                converter = new TypedConverter<string>(CellSpanConverters.FillStringsNullingErrors); // ignore errors on export
                break;

            case ParquetExportType.TimestampMillis:
            case ParquetExportType.TimestampMicros:
                // Millisecond and microsecond timestamps share the DateTime fillers; IsOptional
                // selects the nullable element type and filler.
                converter = exportColumn.IsOptional
                    ? new TypedConverter<DateTime?>(CellSpanConverters.FillNullableDateTimes)
                    : new TypedConverter<DateTime>(CellSpanConverters.FillDateTimes);
                break;

            case ParquetExportType.TimestampNanos:
                // Nanosecond timestamps use the DateTimeNanos type, again nullable when the column
                // is optional.
                converter = exportColumn.IsOptional
                    ? new TypedConverter<DateTimeNanos?>(CellSpanConverters.FillNullableDateTimeNanos)
                    : new TypedConverter<DateTimeNanos>(CellSpanConverters.FillDateTimeNanos);
                break;
        
            case ParquetExportType.TimeMillis:
                converter = exportColumn.IsOptional
                    ? new TypedConverter<TimeSpan?>(CellSpanConverters.FillNullableTimeSpans)
                    : new TypedConverter<TimeSpan>(CellSpanConverters.FillTimeSpans);
                break;

            case ParquetExportType.TimeMicros:
                // Microsecond and nanosecond times end in an exception rather than a false return,
                // so the caller's path for unknown types is not reached.
                throw new Exception("Parquet timestamps in microsends cannot be represented with standard DateTime object and is not yet supported.");

            case ParquetExportType.TimeNanos:
                throw new Exception("Parquet timestamps in nanosends cannot be represented with standard DateTime object and is not yet supported.");
        }

        if (converter != null)
            // new type was determined
            return true;

        // Export types not handled above fall back to the table; byte[] is present with a null
        // value, so for it this returns true while converter stays null.
        if (converterByType.TryGetValue(exportColumn.ElementType, out converter))
            return true;

        // An element type missing from the table gives false with converter null.
        return false;
    }

    /// <summary>
    /// Binds one cell filler for element type T; CreateColumn hands it, with the column, its export
    /// settings and the token, to a new ColumnBatchWriter&lt;T&gt;, so each call yields a fresh
    /// writer while the filler is shared.
    /// </summary>
    internal sealed class TypedConverter<T> : ConverterBase
    {
        private ColumnBatchWriter<T>.CellFiller filler;

        public TypedConverter(ColumnBatchWriter<T>.CellFiller filler)
        {
            this.filler = filler;
        }

        internal override Type GetElementType()
        {
            return typeof(T);
        }

        internal override ParquetColumnWriterBase CreateColumn(ColumnBase column, ParquetExportColumn exportColumn, CancellationToken cancellationToken)
        {
            return new ColumnBatchWriter<T>(this.filler, column, exportColumn, cancellationToken);
        }
    }

    /// <summary>
    /// Non-generic base so converters for different T can share one dictionary and one out
    /// parameter; GetElementType reports the T that CreateColumn's writer uses.
    /// </summary>
    internal abstract class ConverterBase
    {
        internal abstract Type GetElementType();

        internal abstract ParquetColumnWriterBase CreateColumn(ColumnBase column, ParquetExportColumn exportColumn, CancellationToken cancellationToken);
    }
}
