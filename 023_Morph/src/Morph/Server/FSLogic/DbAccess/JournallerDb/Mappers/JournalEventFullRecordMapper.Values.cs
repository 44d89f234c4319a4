using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    public partial class JournalEventFullRecordMapper
    {
        /// <summary>
        /// The values of the records as rows (one value per journal column, in column order, NULL
        /// as DBNull) and the column types, for the commands that send all rows as one document.
        /// The values are the ones MapToParameters binds, so both ways of writing store the same.
        /// </summary>
        public static Tuple<object[][], DbType[]> MapToParameterValues(JournalEventFullRecord[] records)
        {
            var types = new DbType[GetEventsTableColumnNames().Length];
            var rows = records.Select(record =>
            {
                using var command = new SQLiteCommand();
                MapToParameters(new ParametersBuilder(command, "@"), record);
                var parameters = command.Parameters.Cast<IDataParameter>().ToArray();
                // Every parameter carries its column's type, a NULL one too.
                for (var i = 0; i < parameters.Length; i++)
                {
                    types[i] = parameters[i].DbType;
                }
                return parameters.Select(p => p.Value).ToArray();
            }).ToArray();
            return Tuple.Create(rows, types);
        }
    }
}
