using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Database;

namespace Morph.DataDrivers.Database.DataReaders
{
    public abstract partial class DataReaderBase
    {
        /// <summary>
        /// Runs the SQL as a non-query on the command given (its connection and transaction as the caller set them),
        /// with the timeout given; cancellation cancels the command. With ignoreCommandExceptions a failure of the
        /// command is swallowed; cancellation still throws.
        /// </summary>
        void ExecuteNonQuery(DbCommand command, string sql, int timeout, bool ignoreCommandExceptions, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            command.CommandTimeout = timeout;
            using (cancellationToken.Register(command.Cancel))
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception) when (ignoreCommandExceptions && !cancellationToken.IsCancellationRequested)
                {
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Runs a command that must succeed, without cancellation.
        /// </summary>
        public void RunCommand(string sql, int timeout)
        {
            RunCommand(sql, timeout, false, CancellationToken.None);
        }

        /// <summary>
        /// Deletes all rows of the table, without cancellation.
        /// </summary>
        public void DeleteAllFromTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            DeleteAllFromTable(table, noTableAction, timeout, CancellationToken.None);
        }
    }
}
