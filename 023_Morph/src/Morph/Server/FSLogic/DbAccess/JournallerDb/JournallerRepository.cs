/*
 * Fills a DbCommand with the SQL text and parameters that insert batches of journal event records.
 * It uses the dialect, table, column lists and ODBC flag held by the rest of this partial class.
 * Two paths bind one parameter per column per record through ParametersBuilder, so the record
 * mapper's order must match the generated SQL. The JSON path instead binds all rows as a single
 * string parameter.
 */
using Microsoft.FSharp.Control;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Models;
using System;
using System.Data;
using System.Data.Common;
using System.Reflection.Emit;
using Dapper;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database.SqlDialects;
using System.ComponentModel.Design;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{
    public partial class JournallerRepository
    {
        void setChunkInsertCommand(DbCommand command, string sql, JournalEventFullRecord[] chunk)
        {
            command.CommandText = sql;
            var parametersBuilder = new ParametersBuilder(command, parameterPlaceholder);
            // The check runs after CommandText is set, so a null chunk throws with the command
            // already holding the SQL.
            if (chunk == null)
            {
                throw new ArgumentNullException(nameof(chunk));
            }
            foreach (var record in chunk)
            {
                JournalEventFullRecordMapper.MapToParameters(parametersBuilder, record);
            }
        }

        void setInsertIfAbsentFromJsonCommand(DbCommand command, IInsertIfAbsentFromJsonDialect jsonDialect, JournalEventFullRecord[] events)
        {
            var parameterValues = JournalEventFullRecordMapper.MapToParameterValues(events);
            var rows = parameterValues.Item1;
            var types = parameterValues.Item2;
            command.CommandText = jsonDialect.GenerateInsertIfAbsentFromJsonCommand(dbTableName, columnNames, types, "id", isOdbcConnector);

            var parameter = command.CreateParameter();
            // ODBC binds by position with a bare "?"; other connectors get the dialect prefix plus
            // "1", since this is the command's only parameter.
            parameter.ParameterName = isOdbcConnector ? "?" : dialect.ParameterPlaceholderPrefix + "1";
            parameter.DbType = DbType.String;
            parameter.Value = jsonDialect.WriteInsertIfAbsentFromJsonRows(rows, types);
            parameter.Size = 1073741823;
            command.Parameters.Add(parameter);
        }

        void setParametrizedInsertCommand(DbCommand command, JournalEventFullRecord[] events)
        {
            // The SQL is generated for events.Length rows of fullColumnsNumber columns. For 3
            // events and 10 columns, the loop below must add exactly 30 parameters, named 1 to 30.
            command.CommandText = dialect.GenerateParametrizedInsertCommand(dbTableName, fullColumnsList, events.Length, fullColumnsNumber, isOdbcConnector);
            var parametersBuilder = new ParametersBuilder(command, parameterPlaceholder);
            foreach (var record in events)
            {
                JournalEventFullRecordMapper.MapToParameters(parametersBuilder, record);
            }
        }
    }
}
