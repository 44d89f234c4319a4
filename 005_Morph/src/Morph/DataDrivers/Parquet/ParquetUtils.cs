/*
 * Converts between Int96 timestamps and .NET dates, maps element types to display names and
 * database column kinds, and guesses a Parquet export type from a sample of cells. The two
 * timestamp methods use one layout: A and B hold nanoseconds since midnight, and C holds a Julian
 * day number. The two lookup methods rule out arrays before consulting their tables. Export
 * detection starts from a priority-ordered candidate list, drops each candidate that a non-empty
 * cell fails, and returns the first one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Morph.CSContracts;
using Morph.FSContracts;
using ParquetSharp;

namespace Morph.DataDrivers.Parquet
{
    public static class ParquetUtils
    {
        
        /// <summary>
        /// Cumulative days before each month; days[n] - days[n-1] is the length of month n, e.g.
        /// leap February 60 - 31 = 29, common February 59 - 31 = 28.
        /// </summary>
        private static readonly int[] DaysToMonthLeapYear = { 0, 31, 60, 91, 121, 152, 182, 213, 244, 274, 305, 335, 366 };
        private static readonly int[] DaysToMonthCommonYear = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365 };
        /// <summary>
        /// The flag is false only for byte[], and DateTimeNanos and TimeSpanNanos reuse the names
        /// of DateTime and TimeSpan.
        /// </summary>
        public static Dictionary<Type, (bool IsValueType, string TypeName)> ElementTypeToString =
            new Dictionary<Type, (bool IsValueType, string TypeName)>
            {
                { typeof(bool), (true, "bool") },
                { typeof(bool?), (true, "bool?") },
                { typeof(sbyte), (true, "sbyte") },
                { typeof(sbyte?), (true, "sbyte?") },
                { typeof(byte), (true, "byte") },
                { typeof(byte?), (true, "byte?") },
                { typeof(short), (true, "short") },
                { typeof(short?), (true, "short?") },
                { typeof(ushort), (true, "ushort") },
                { typeof(ushort?), (true, "ushort?") },
                { typeof(int), (true, "int") },
                { typeof(int?), (true, "int?") },
                { typeof(uint), (true, "uint") },
                { typeof(uint?), (true, "uint?") },
                { typeof(long), (true, "long") },
                { typeof(long?), (true, "long?") },
                { typeof(ulong), (true, "ulong") },
                { typeof(ulong?), (true, "ulong?") },
                { typeof(float), (true, "float") },
                { typeof(float?), (true, "float?") },
                { typeof(double), (true, "double") },
                { typeof(double?), (true, "double?") },
                { typeof(decimal), (true, "decimal") },
                { typeof(decimal?), (true, "decimal?") },
                { typeof(Date), (true, "Date") },
                { typeof(Date?), (true, "Date?") },
                { typeof(DateTime), (true, "DateTime") },
                { typeof(DateTime?), (true, "DateTime?") },
                { typeof(DateTimeNanos), (true, "DateTime") },
                { typeof(DateTimeNanos?), (true, "DateTime?") },
                { typeof(TimeSpan), (true, "TimeSpan") },
                { typeof(TimeSpan?), (true, "TimeSpan?") },
                { typeof(TimeSpanNanos), (true, "TimeSpan") },
                { typeof(TimeSpanNanos?), (true, "TimeSpan?") },
                { typeof(Guid), (true, "Guid") },
                { typeof(Guid?), (true, "Guid?") },
                { typeof(string), (true, "string") },
                { typeof(Int96), (true, "Int96") },
                { typeof(Int96?), (true, "Int96?") },
                { typeof(byte[]), (false, "byte[]") }
            };


        /// <summary>
        /// All numeric kinds, including float, double and decimal, map to Number; TimeSpan,
        /// Int96 and byte[] have no column type and map to Other.
        /// </summary>
        public static Dictionary<Type, DbColumnType> ElementTypeToDbColumnType = new Dictionary<Type, DbColumnType>()
        {
            {typeof(bool), DbColumnType.Boolean},
            {typeof(bool?), DbColumnType.Boolean},
            {typeof(sbyte), DbColumnType.Number},
            {typeof(sbyte?), DbColumnType.Number},
            {typeof(byte), DbColumnType.Number},
            {typeof(byte?), DbColumnType.Number},
            {typeof(short), DbColumnType.Number},
            {typeof(short?), DbColumnType.Number},
            {typeof(ushort), DbColumnType.Number},
            {typeof(ushort?), DbColumnType.Number},
            {typeof(int), DbColumnType.Number},
            {typeof(int?), DbColumnType.Number},
            {typeof(uint), DbColumnType.Number},
            {typeof(uint?), DbColumnType.Number},
            {typeof(long), DbColumnType.Number},
            {typeof(long?), DbColumnType.Number},
            {typeof(ulong), DbColumnType.Number},
            {typeof(ulong?), DbColumnType.Number},
            {typeof(float), DbColumnType.Number},
            {typeof(float?), DbColumnType.Number},
            {typeof(double), DbColumnType.Number},
            {typeof(double?), DbColumnType.Number},
            {typeof(decimal), DbColumnType.Number},
            {typeof(decimal?), DbColumnType.Number},
            {typeof(Date), DbColumnType.Date},
            {typeof(Date?), DbColumnType.Date},
            {typeof(DateTime), DbColumnType.DateTime},
            {typeof(DateTime?), DbColumnType.DateTime},
            {typeof(DateTimeNanos), DbColumnType.DateTime},
            {typeof(DateTimeNanos?), DbColumnType.DateTime},
            {typeof(TimeSpan), DbColumnType.Other},
            {typeof(TimeSpan?), DbColumnType.Other},
            {typeof(TimeSpanNanos), DbColumnType.Other},
            {typeof(TimeSpanNanos?), DbColumnType.Other},
            {typeof(Guid), DbColumnType.UUID},
            {typeof(Guid?), DbColumnType.UUID},
            {typeof(string), DbColumnType.Text},
            {typeof(Int96), DbColumnType.Other},
            {typeof(Int96?), DbColumnType.Other},
            {typeof(byte[]), DbColumnType.Other},
        };
        
        /// <summary>
        /// Gregorian rule: 1900 is common, 2000 is leap.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool IsLeapYear(int year)
        {
            return (year % 4 == 0) && ((year % 100 != 0) || (year % 400 == 0));
        }
        
        /// <summary>
        /// Returns false with dateTime left at 0 whenever the day, month, year or tick count is out
        /// of range, so callers must check the result before using the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ToDateTimeDecimal(Int96 dateTimeInt96, out decimal dateTime)
        {
            dateTime = default;
            long l;
            int n;
            int i;
            // convert to ticks
            long ticks = ((uint)dateTimeInt96.A | ((long) dateTimeInt96.B << 32)) / 100L;

            // convert to day/month/year
            l = dateTimeInt96.C + 68569;
            // Integer-only Julian-day-to-Gregorian conversion in which every division truncates;
            // for C = 2440588: l = 2509157, n1 = 68, l = 25508, i1 = 69, l = 337, j = 11, i = 1, n
            // = 1, year = 1900 + 69 + 1 = 1970.
            long n1 = ( 4 * l ) / 146097;
            l = l - ( 146097 * n1 + 3 ) / 4;
            long i1 = ( 4000 * ( l + 1 ) ) / 1461001;
            l = l - ( 1461 * i1 ) / 4 + 31;
            long j = (80 * l) / 2447;
            i = (int)(l - (2447 * j) / 80);
            l = j / 11;
            n = (int)(j + 2 - 12 * l);
            int year = (int)(100 * (n1 - 49) + i1 + l);

            // validate
            if (year < 1 || year > 9999 || n < 1 || n > 12)
            {
                // The month check also keeps the days[n] lookup below inside the table.
                return false;
            }
            
            var days = IsLeapYear(year) ? DaysToMonthLeapYear : DaysToMonthCommonYear;
            // Rejects a day beyond the month's length, such as 30 in February, instead of letting
            // the DateTime constructor throw.
            if (i < 1 || i > days[n] - days[n - 1])
            {
                return false;
            }

            long num;
            System.DateTime dt = new System.DateTime(year, n, i, 0, 0, 0, DateTimeKind.Unspecified);
            num = dt.Ticks;
            // The bound is tested as ticks against constant minus num, not as num + ticks, so the
            // test cannot overflow long; with the next check it keeps AddTicks from throwing.
            if (ticks > 3155378975999999999L - num)
            {
                return false;
            }
            if (ticks < -num)
            {
                return false;
            }
            
            dt = dt.AddTicks(ticks);
            dateTime = (decimal)dt.ToOADate();
            return true;
        }
        

        /// <summary>
        /// Inverse of ToDateTimeDecimal; dt.Kind is ignored, so the date and time fields are used
        /// as they stand.
        /// </summary>
        public static Int96 ToInt96Timestamp(DateTime dt)
        {
            int m = dt.Month;
            int d = dt.Day;
            int y = dt.Year;

            // January and February count as months 13 and 14 of the previous year, so the leap day
            // falls at the end of the shifted year and the month term needs no leap correction.
            if (m < 3)
            {
                m += 12;
                y--;
            }

            // For year 1970, month 1, day 1: m = 13, y = 1969 gives 1 + 306 + 718685 + 492 - 19 +
            // 4 + 1721119 = 2440588, the day number the decoder's trace starts from.
            var h = (d + (153 * m - 457) / 5 + 365 * y + y / 4 - y / 100 + y / 400 + 1721119); 
            // Despite the name, these are nanoseconds (100 per tick); a full day, 8.64e13, is
            // below 2^47 and fits in A and B.
            long ticks = dt.TimeOfDay.Ticks * 100;
            int nanoticks = (int)(ticks >> 32);

            // Low 32 bits go to A and the rest to B, matching the (uint)A | B << 32 read in
            // ToDateTimeDecimal.
            return new Int96((int)(ticks & 0xFFFFFFFF), nanoticks, (int)(( ulong )h));
        }

        public static (bool IsValueType, string TypeName) GetElementTypeName(Type type)
        {
            // Because arrays are handled first, byte[] yields (false, "array") and never reaches
            // its table entry through this method.
            if (type.IsArray)
            {
                return (false, "array");
            }

            if (ElementTypeToString.TryGetValue(type, out var ret))
            {
                return ret;
            }

            return (false, "unknown");
        }


        public static DbColumnType GetDbColumnType(Type type)
        {
            // Any array, byte[] included, yields Other before the lookup is tried.
            if (type.IsArray)
            {
                return DbColumnType.Other;
            }

            if ( ElementTypeToDbColumnType.TryGetValue(type, out var ret))
            {
                return ret;
            }

            return DbColumnType.Other;
        }




        
        /// <summary>
        /// The first surviving entry wins, so TimestampMillis outranks Int64 for numbers that
        /// canBeDate accepts; Int64 beats Double only if each number is integral and within long's
        /// range, and Guid beats String only if each text parses.
        /// </summary>
        static List<(ParquetExportType Type, Func<Cell, bool> Pred)> detectList = new ()
        {
            (ParquetExportType.TimestampMillis, a => a is Cell.Number n && Helper.canBeDate(n.Item)),
            (ParquetExportType.Int64, a => (a is Cell.Number n) && ( n.Item <= long.MaxValue && n.Item >= long.MinValue ) && ( n.Item == decimal.Truncate( n.Item ) ) ),
            (ParquetExportType.Double, a => a is Cell.Number ),
            (ParquetExportType.Bool, a => a.IsBoolean),
            (ParquetExportType.Guid, a => a is Cell.Text t && Guid.TryParse( t.Content, out var g )),
            (ParquetExportType.String, a => a.IsText)
        };
        public static (bool HasNothing, bool IsUnknown, ParquetExportType Type) DetectBasicExportType(bool hasNothing, Cell[] sample)
        {
            // An empty sample gives no evidence, so the type is unknown while the caller's
            // hasNothing is kept.
            if ( sample.Length == 0 )
            {
                return (hasNothing, true, ParquetExportType.Unknown);
            }

            // Works on a copy so removals never shrink the shared static list.
            var validForTypes = detectList.ToList();
            foreach (var cell in sample)
            {
                if ( !( cell.IsNothing ) )
                {
                    // For texts "abc" and "x", Guid fails on the first cell and only String
                    // remains; a number followed by a text leaves nothing, so the result is
                    // Unknown.
                    validForTypes.RemoveAll( a => !a.Pred( cell ) );
                    if ( validForTypes.Count == 0)
                    {
                        // With no candidates left, later cells cannot change the outcome.
                        break;
                    }
                }
            }

            if ( ( validForTypes.Count == 0))
            {
                return (hasNothing, true, ParquetExportType.Unknown);
            }

            var exportType = validForTypes.First().Type;
            return (hasNothing, false, exportType);
        }
        public static(bool HasNothing, bool IsUnknown, ParquetExportType Type) DetectBasicExportType(Field field, int sampleSize = 80) 
        {
            // A null or empty field yields the default tuple, with both flags false.
            if (field is null || field.Length == 0 )
            {
                return default;
            }

            // The hasNothing flag comes from the column, not from the sampled cells.
            var opts = field.Column.HasNothing;
            var sample = field.Sample(sampleSize, true);
            return DetectBasicExportType(opts, sample);
        }


        
    }
    
}
