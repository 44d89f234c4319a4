using System;
using System.Globalization;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    public static partial class ConditionsBuilder
    {
        /// <summary>
        /// Matches a row whose date-time column lies between the two moments, both inclusive (the
        /// values are kept in the round-trip form, which JournallerRepository reads back).
        /// </summary>
        public static ConditionTreeItem createDateTimeRangeCondition(string columnName, DateTime from, DateTime till) =>
            new ConditionToken(new ConditionColumn(columnName, columnName, DbColumnType.DateTime, false, string.Empty), new ConditionBetween
            {
                Min = new ConditionValue(from.ToString("o", CultureInfo.InvariantCulture), ConditionValueType.Constant, ConditionValueDataType.DateTime),
                Max = new ConditionValue(till.ToString("o", CultureInfo.InvariantCulture), ConditionValueType.Constant, ConditionValueDataType.DateTime),
                IsMinInclusive = true,
                IsMaxInclusive = true
            });

        /// <summary>
        /// Matches a row whose number column is greater than the value (or equal, when inclusive).
        /// </summary>
        public static ConditionTreeItem createNumberGreaterCondition(string columnName, string value, bool isInclusive) =>
            new ConditionToken(new ConditionColumn(columnName, columnName, DbColumnType.Number, false, string.Empty), new ConditionGreater
            {
                Value = new ConditionValue(value, ConditionValueType.Constant, ConditionValueDataType.Number),
                IsInclusive = isInclusive
            });
    }
}
