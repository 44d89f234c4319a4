using System;
using System.Globalization;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Database;

namespace Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller
{
    /// <summary>
    /// A value read from a database column (an F# union): a decimal, or no value (a NULL maximum, as of an empty table).
    /// </summary>
    [Serializable]
    public abstract class ColumnValue : IComparable<ColumnValue>
    {
        private ColumnValue()
        {
        }

        public static ColumnValue NullValue { get; } = new _NullValue();

        public static ColumnValue CreateDecimal(decimal value) => new Decimal(value);

        public bool IsNullValue => this is _NullValue;

        /// <summary>
        /// No value sorts below every decimal.
        /// </summary>
        public int CompareTo(ColumnValue other) =>
            (this, other) switch
            {
                (Decimal a, Decimal b) => a.value.CompareTo(b.value),
                (Decimal, _) => 1,
                (_, Decimal) => -1,
                _ => 0
            };

        internal string AsString() => this is Decimal d ? d.value.ToString(CultureInfo.InvariantCulture) : null;

        internal static ColumnValue FromString(string value) =>
            value == null ? NullValue : CreateDecimal(decimal.Parse(value, CultureInfo.InvariantCulture));

        [Serializable]
        public sealed class _NullValue : ColumnValue
        {
        }

        [Serializable]
        public sealed class Decimal : ColumnValue
        {
            internal Decimal(decimal value)
            {
                this.value = value;
            }

            public decimal value { get; }
        }
    }

    /// <summary>
    /// What a database poller saw at its last run (an F# union): the maximum of the watched column, or the table's row
    /// count. Kept between runs in the trigger's data store in its XML text form.
    /// </summary>
    [Serializable]
    public abstract class DbTriggerState
    {
        private DbTriggerState()
        {
        }

        public static DbTriggerState CreateMaxColumnValue(DbColumn column, ColumnValue value) => new MaxColumnValue(column, value);

        public static DbTriggerState CreateRowsCount(int rowsCount) => new RowsCount(rowsCount);

        /// <summary>
        /// True when <paramref name="newState"/> shows rows added since this state: a greater maximum, or more rows.
        /// </summary>
        public bool IsIncreasedBy(DbTriggerState newState) =>
            (this, newState) switch
            {
                (MaxColumnValue a, MaxColumnValue b) => b.value.CompareTo(a.value) > 0,
                (RowsCount a, RowsCount b) => b.rowsCount > a.rowsCount,
                _ => false
            };

        public string ToRawString()
        {
            var element = this switch
            {
                MaxColumnValue m => new XElement("MaxColumnValue", new XAttribute("Column", m.column.Name),
                    new XAttribute("ColumnType", m.column.DataType), m.value.AsString() == null ? null : new XAttribute("Value", m.value.AsString())),
                RowsCount r => new XElement("RowsCount", new XAttribute("Value", r.rowsCount)),
                _ => throw new NotSupportedException()
            };
            return element.ToString(SaveOptions.DisableFormatting);
        }

        public static DbTriggerState FromRawString(string raw)
        {
            var element = XElement.Parse(raw);
            if (element.Name.LocalName == "RowsCount")
            {
                return CreateRowsCount((int)element.Attribute("Value"));
            }

            var column = new DbColumn((string)element.Attribute("Column"), Enum.Parse<DbColumnType>((string)element.Attribute("ColumnType")));
            return CreateMaxColumnValue(column, ColumnValue.FromString((string)element.Attribute("Value")));
        }

        [Serializable]
        public sealed class MaxColumnValue : DbTriggerState
        {
            internal MaxColumnValue(DbColumn column, ColumnValue value)
            {
                this.column = column;
                this.value = value;
            }

            public DbColumn column { get; }

            public ColumnValue value { get; }
        }

        [Serializable]
        public sealed class RowsCount : DbTriggerState
        {
            internal RowsCount(int rowsCount)
            {
                this.rowsCount = rowsCount;
            }

            public int rowsCount { get; }
        }
    }
}
