/*
 * Builds a calendar table with one row per day in an action's date range and one column per
 * requested calendar column. BuildFields turns the range ends into OLE Automation serial day
 * numbers and creates one ColumnBuilder per column through ColumnBuilderFactory. It then feeds
 * each serial, in ascending order, to RowAppender, which turns it back into a DateTime and calls
 * AppendCell once per column. The builders are shared mutable state filled row by row, so they are
 * read into fields only after the iteration ends.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using ColumnEntry = System.Tuple<Morph.CSContracts.CalendarColumn, Morph.FSContracts.ColumnBuilder>;

namespace Morph.Engine
{
    static class Calendar
    {
        /// <summary>
        /// Computes the value of one column for one day and appends it to that column's builder.
        /// Each listed case adds exactly one cell, so columns filled together stay row-aligned.
        /// </summary>
        static internal void AppendCell(string dateFormat, decimal serialDate, DateTime date, CalendarColumn column, ColumnBuilder builder)
        {
            ColumnBuilder target = builder;
            decimal dayNumber;
            DayOfWeek dayOfWeek;
            Cell cell;
            switch(column)
            {
                case CalendarColumn.DateAsNumber:
                    cell = Cell.NewNumber(serialDate);
                    break;
                case CalendarColumn.FormattedDate:
                    // Formats through the expression library's format function on the serial
                    // number rather than on the DateTime.
                    cell = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funFormat(Cell.NewNumber(serialDate), Cell.NewText(dateFormat));
                    break;
                case CalendarColumn.Year:
                    cell = Cell.NewNumber(Convert.ToDecimal(date.Year));
                    break;
                case CalendarColumn.MonthNumber:
                    cell = Cell.NewNumber(Convert.ToDecimal(date.Month));
                    break;
                case CalendarColumn.MonthName:
                    // Uses the current culture's month name.
                    cell = Cell.NewText(date.ToString("MMMM"));
                    break;
                case CalendarColumn.Day:
                    cell = Cell.NewNumber(Convert.ToDecimal(date.Day));
                    break;
                case CalendarColumn.DayOfWeekNumber:
                    dayOfWeek = date.DayOfWeek;
                    dayNumber = Convert.ToDecimal((int)dayOfWeek);
                    // DayOfWeek runs from Sunday = 0 to Saturday = 6, so this numbers days from 1
                    // starting on Sunday: Wednesday (3) gives 4.
                    cell = Cell.NewNumber(1M + dayNumber);
                    break;
                case CalendarColumn.DayOfWeekName:
                    dayOfWeek = date.DayOfWeek;
                    // The enum member name, so the text does not vary with culture.
                    cell = Cell.NewText(dayOfWeek.ToString());
                    break;
                case CalendarColumn.WeekendFlag:
                    cell = Cell.NewBoolean((date.DayOfWeek == DayOfWeek.Saturday) || (date.DayOfWeek == DayOfWeek.Sunday));
                    break;
                default:
                    cell = Helper.systemfail<Cell>("Invalid column in schema");
                    break;
            }
            target.Add(cell);
        }
        static internal Field[] BuildFields(CalendarAction action)
        {
            Field[] fields;
            ColumnEntry[] builders;
            Field[] builtFields;
            Tuple<DateTime,DateTime> range = action.GetDateRange();
            int first, last;
            CalendarColumnCollection columns;
            string format;
            FSharpFunc<decimal, Microsoft.FSharp.Core.Unit> appendRow;
            DateTime endDate = range.Item2;
            DateTime startDate = range.Item1;
            // ToOADate puts the time of day in the fraction, and the int cast truncates it. For
            // example, noon on 2 Jan 2000 is 36527.5, which becomes 36527.
            first = (int)Convert.ToDecimal(startDate.ToOADate());
            last = (int)Convert.ToDecimal(endDate.ToOADate());
            columns = action.Columns;
            builders = Microsoft.FSharp.Collections.SeqModule.ToArray<ColumnEntry>(Microsoft.FSharp.Collections.SeqModule.Map<CalendarColumn, ColumnEntry>(ColumnBuilderFactory.Instance, columns));
            format = action.StringDateFormat;
            appendRow = new RowAppender(builders, format);
            // RangeInt32 includes both ends: first 36526 and last 36528 give three rows. If last
            // is below first the range is empty and every builder stays empty.
            Microsoft.FSharp.Collections.SeqModule.Iterate<decimal>(appendRow, Microsoft.FSharp.Collections.SeqModule.Map<int, decimal>(SerialToDecimal.Instance, Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(first, 1, last))));
            // Reads the builders only now, because RowAppender filled them in place during the
            // iteration above.
            fields = builders.Select<ColumnEntry,Field>(entry => entry.Item2.ToField()).ToArray();
            builtFields = fields;
            // Rebuilds each field through the action, keeping its name and column and passing null
            // for the other three arguments.
            fields = builtFields.Select<Field,Field>(field => action.NewField(field.Name, field.Column, null, null, null)).ToArray();
            return fields;
        }

        [Serializable]
        internal sealed class SerialToDecimal : FSharpFunc<int, decimal>
        {
            /// <summary>
            /// Stateless, so one shared instance serves every call.
            /// </summary>
            internal static readonly SerialToDecimal Instance = new SerialToDecimal();

            internal SerialToDecimal()
            {
            }

            public override decimal Invoke(int serial)
            {
                return Convert.ToDecimal(serial);
            }
        }

        [Serializable]
        internal sealed class RowAppender : FSharpFunc<decimal, Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// The same array BuildFields later reads. Appends made here are what end up in the
            /// fields.
            /// </summary>
            public ColumnEntry[] columnBuilders;
            public string format;

            internal RowAppender(ColumnEntry[] columnBuilders, string format)
            {
                this.columnBuilders = columnBuilders;
                this.format = format;
            }

            public override Microsoft.FSharp.Core.Unit Invoke(decimal serialDate)
            {
                // A whole-number serial converts back to midnight of that day.
                DateTime date = DateTime.FromOADate(Convert.ToDouble(serialDate));
                foreach (ColumnEntry entry in columnBuilders)
                {
                    AppendCell(format, serialDate, date, entry.Item1, entry.Item2);
                }
                // Null is how compiled F# represents the unit value.
                return null;
            }
        }

        [Serializable]
        internal sealed class ColumnBuilderFactory : FSharpFunc<CalendarColumn, ColumnEntry>
        {
            internal static readonly ColumnBuilderFactory Instance = new ColumnBuilderFactory();

            internal ColumnBuilderFactory()
            {
            }

            public override ColumnEntry Invoke(CalendarColumn column)
            {
                // Pairs the column with a new builder named by EnumUtil.GetEnumDescription. This
                // keeps each column value and its builder together through the row loop.
                return new ColumnEntry(column, new ColumnBuilder(EnumUtil.GetEnumDescription(column)));
            }
        }
    }
}
