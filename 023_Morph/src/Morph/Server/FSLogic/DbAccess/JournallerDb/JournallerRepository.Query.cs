using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Conditions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{
    public partial class JournallerRepository
    {
        /// <summary>
        /// Reads one page of the events that match the filter, in the order of their ids that the
        /// paging names, past its continuation token. The page size is kept by reading no more rows
        /// than it holds, so the SQL needs no row-limit clause of its dialect.
        /// </summary>
        public async Task<T[]> GetEventsAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, IJournallerEventsFilter filter, JournalPaging paging)
        {
            using var connection = connector.CreateConnection();
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandTimeout = connector.SelectTimeout;
            var parameters = new ParametersBuilder(command, parameterPlaceholder);
            var conditions = new List<string>();
            var root = filter?.ToConditionsTree()?.Root;
            if (root != null)
            {
                conditions.Add(conditionSql(root, parameters, command));
            }
            var id = dialect.WrapName("id");
            if (paging.ContinuationToken != null)
            {
                var token = paging.ContinuationToken.Value;
                conditions.Add($"{id} {(token.IsLT ? "<" : ">")} {nextPlaceholder(command)}");
                parameters.AddLong((long)token.Item);
            }
            var where = conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
            var order = paging.SortOrder == JournalSortOrder.Descending ? "DESC" : "ASC";
            command.CommandText = $"SELECT {mapper.ColumnList} FROM {dbTableName}{where} ORDER BY {id} {order}";
            var records = new List<T>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (records.Count < paging.ItemsCount && await reader.ReadAsync(cancellationToken))
            {
                records.Add(mapper.Map.Invoke(reader));
            }
            return records.ToArray();
        }

        // The placeholder of the parameter that is added next (the builder numbers them from 1).
        private string nextPlaceholder(IDbCommand command) =>
            isOdbcConnector ? "?" : dialect.ParameterPlaceholderPrefix + (command.Parameters.Count + 1);

        /// <summary>
        /// The SQL of a condition tree item, every value a parameter: And/Or groups, and the column
        /// conditions the journal filters build (equals, greater, between).
        /// </summary>
        private string conditionSql(ConditionTreeItem item, ParametersBuilder parameters, IDbCommand command)
        {
            string sql;
            if (item is ConditionGroup group)
            {
                var parts = group.Items.Select(i => conditionSql(i, parameters, command)).ToArray();
                var isOr = group.Type == ConditionGroupType.Or;
                sql = parts.Length == 0 ? (isOr ? "1 = 0" : "1 = 1") : "(" + string.Join(isOr ? " OR " : " AND ", parts) + ")";
            }
            else if (item is ConditionToken token)
            {
                var column = dialect.WrapName(token.Column.Name);
                switch (token.Condition)
                {
                    case ConditionEquals equals:
                        sql = $"{column} = {nextPlaceholder(command)}";
                        addValue(parameters, equals.Value);
                        break;
                    case ConditionGreater greater:
                        sql = $"{column} {(greater.IsInclusive ? ">=" : ">")} {nextPlaceholder(command)}";
                        addValue(parameters, greater.Value);
                        break;
                    case ConditionBetween between:
                        sql = $"{column} {(between.IsMinInclusive ? ">=" : ">")} {nextPlaceholder(command)}";
                        addValue(parameters, between.Min);
                        sql += $" AND {column} {(between.IsMaxInclusive ? "<=" : "<")} {nextPlaceholder(command)}";
                        addValue(parameters, between.Max);
                        sql = "(" + sql + ")";
                        break;
                    default:
                        throw new NotSupportedException($"The journal query has no SQL for the condition {token.Condition?.GetType().Name}.");
                }
            }
            else
            {
                throw new NotSupportedException($"The journal query has no SQL for the condition item {item.GetType().Name}.");
            }
            return item.IsNegated ? "NOT " + sql : sql;
        }

        private static void addValue(ParametersBuilder parameters, ConditionValue value)
        {
            switch (value.DataType)
            {
                case ConditionValueDataType.Number:
                    parameters.addParameter(DbType.Decimal, decimal.Parse(value.Value, CultureInfo.InvariantCulture));
                    break;
                case ConditionValueDataType.DateTime:
                case ConditionValueDataType.Date:
                    parameters.AddDateTime(DateTime.Parse(value.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                    break;
                default:
                    parameters.AddText(value.Value);
                    break;
            }
        }
    }
}
