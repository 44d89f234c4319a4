using Morph.CSContracts;
using Morph.CSContracts.Conditions;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    public static partial class ConditionsBuilder
    {
        /// <summary>
        /// Matches a row whose text column equals the value (the journal filters name the column by its SQL name).
        /// </summary>
        public static ConditionTreeItem createTextEqualsCondition(string columnName, string value) =>
            new ConditionToken(new ConditionColumn(columnName, columnName, DbColumnType.Text, false, string.Empty), new ConditionEquals(value));
    }
}
