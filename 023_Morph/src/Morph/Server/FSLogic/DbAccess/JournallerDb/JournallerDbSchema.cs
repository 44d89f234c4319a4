using System.Linq;
using System.Threading;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{
    /// <summary>
    /// The tables of the journal's database, by schema version.
    /// </summary>
    public static class JournallerDbSchema
    {
        /// <summary>
        /// The first schema: the events table with the columns the journal's record mapper writes and reads.
        /// </summary>
        public static class V1
        {
            /// <summary>
            /// Creates the events table on the reader's database unless it is there already.
            /// </summary>
            public static void CreateTablesIfNotExist(CancellationToken cancellationToken, JournalDbSettings settings, DataReaderBase dataReader)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var columns = JournalEventFullRecordMapper.GetEventsTableColumns(dataReader.SqlDialect)
                    .Select(c => (c.Item1, c.Item2))
                    .ToArray();
                var table = new Morph.CSContracts.Database.DbTableDefinition(
                    new Morph.CSContracts.Database.DbTable(string.Empty, JournallerRepository.EventsTableName), columns);
                dataReader.CreateTable(table, Morph.CSContracts.SqlCreateTableExistsAction.NoAction, dataReader.Connector.CommandTimeout);
            }
        }
    }
}
