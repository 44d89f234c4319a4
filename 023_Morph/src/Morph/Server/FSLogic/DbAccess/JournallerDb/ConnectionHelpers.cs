/*
 * Builds the dialect and data connector for the journal database from its configuration, then
 * opens connections and runs commands or reader queries through them. createConnectorAndDialect
 * uses SQLite for any configuration that is not External and ODBC otherwise, and hands the ODBC
 * connector the runtime type of the dialect from createSqlDialect. executeNonQuery opens a
 * connection with openConnectionAsync and passes the result to RunOnConnectionResult, which
 * creates a command, lets the caller's setter fill it and runs it, returning errors as a failed
 * result. executeDbReader lets exceptions escape instead; it creates, opens and queries, hands the
 * reader to the caller's mapper, and disposes reader, command and connection in reverse order
 * through nested finally blocks.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.CSContracts.Exceptions;
using Morph.Server.FSLogic.Models;

using TaskResult = Morph.Server.FSLogic.Helpers.UnitResult<
    Morph.Server.FSLogic.Models.JournalDbCommandError
>;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb;

public static class ConnectionHelpers
{
    /// <summary>
    /// Maps the configuration to a dialect: External with PostgreSQL gives PostgreSqlDialect,
    /// External with SQLite gives SQLiteDialect, any other External engine throws
    /// UnsupportedEnumValueException, and a non-External configuration gets SQLite.
    /// </summary>
    public static SqlDialectBase createSqlDialect(JournalDbConfiguration configuration)
    {
        switch (configuration)
        {
            case JournalDbConfiguration.External e1:
                var dbSettings = e1.item;

                var engine = dbSettings.dbType;

                switch (engine)
                {
                    case JournalExternalDbType.PostgreSQL:
                        return new PostgreSqlDialect();

                    case JournalExternalDbType.SqlServer:
                        // The SQL Server dialect (SqlDialect, 004) is not built here.
                        throw new UnsupportedEnumValueException(engine);

                    case JournalExternalDbType.SQLite:
                        return new SQLiteDialect();

                    default:
                        throw new UnsupportedEnumValueException(engine);
                }

            // Any configuration other than External uses the internal SQLite file, matching the
            // default connector branch in createConnectorAndDialect.
            default:
                return new SQLiteDialect();
        }
    }

    public static Tuple<DbDataConnectorBase, SqlDialectBase>
        createConnectorAndDialect(
            JournalDbSettings settings, JournalDbConfiguration configuration
        )
    {
        // The dialect is built first so the ODBC branch can record its runtime type; an External
        // configuration with an unsupported engine throws here, before any connector exists.
        var dialect = createSqlDialect(configuration);

        DbDataConnectorBase connector;

        switch (configuration)
        {
            // Although default is written first, C# still tests the External pattern before it, so
            // only non-External configurations reach this branch.
            default:
                var c1 = new SQLiteDataConnector
                {
                    FileName = settings.internalDbFilePath,
                    FailIfMissing = false
                };

                // Passes DateTimeKind=Utc to the SQLite connector as a custom property.
                c1.CustomProperties.Add(new Morph.CSContracts.KeyValuePair("DateTimeKind", "Utc"));

                connector = c1;
                break;

            case JournalDbConfiguration.External e1:
                var odbcSettings = e1.item;

                // UserName and Password stay null when the optional settings are absent, through
                // the ?. operators.
                var dataConnector2 = new OdbcDataConnector
                {
                    DataSourceName = odbcSettings.dataSourceName,
                    UserName = odbcSettings.userName?.Value,
                    Password = odbcSettings.password?.Value,
                    SqlDialectType = new SqlDialectType(dialect.GetType())
                };

                connector = dataConnector2;

                break;
        }

        // These values are copied later onto each command: CommandTimeout (30) in
        // SetupCommandAndRun for non-queries, SelectTimeout (180) in ReadQueryWithCommand for
        // reader queries; DbCommand.CommandTimeout counts seconds.
        connector.CommandTimeout = 30;
        connector.SelectTimeout = 180;

        return new Tuple<DbDataConnectorBase, SqlDialectBase>(connector, dialect);
    }

    /// <summary>
    /// Returns Ok with an open connection that the caller must dispose, or Error; two catch layers
    /// make a failing OpenAsync an execution error, while cancellation before start or a throwing
    /// CreateConnection becomes an other error.
    /// </summary>
    public static async Task<FSharpResult<DbConnection, JournalDbCommandError>>
        openConnectionAsync(
            CancellationToken cancellationToken, DbDataConnectorBase connector
        )
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var connection = connector.CreateConnection();

            try
            {
                await connection.OpenAsync(cancellationToken);

                return
                    FSharpResult<DbConnection, JournalDbCommandError>.
                    NewOk(connection);
            }
            catch (Exception ex)
            {
                // No caller receives the connection when opening fails, so it is disposed here.
                connection.Dispose();

                return
                    FSharpResult<DbConnection, JournalDbCommandError>.
                    NewError(
                        JournalDbCommandError.
                        CreateCommandExecutionOrCancellationError(
                            ex));
            }
        }
        catch (Exception ex)
        {
            return
                FSharpResult<DbConnection, JournalDbCommandError>.
                NewError(
                    JournalDbCommandError.
                    CreateOtherOrCancellationError(ex));
        }
    }

    /// <summary>
    /// The connector's timeout is set before the setter runs, so the setter can still override it;
    /// exceptions from the setter become a creation error, exceptions from ExecuteNonQueryAsync an
    /// execution error.
    /// </summary>
    internal static async Task<TaskResult> SetupCommandAndRun(
        DbDataConnectorBase connector,
        FSharpFunc<DbCommand, Unit> commandPropertiesSetter,
        DbCommand command)
    {
        command.CommandTimeout = connector.CommandTimeout;

        try
        {
            commandPropertiesSetter.Invoke(command);

            try
            {
                await command.ExecuteNonQueryAsync();

                return TaskResult.Success;
            }
            catch (Exception ex)
            {
                return TaskResult.NewFailure(
                    JournalDbCommandError
                        .CreateCommandExecutionOrCancellationError(
                            ex));
            }
        }
        catch (Exception ex)
        {
            return TaskResult.NewFailure(
                JournalDbCommandError
                    .CreateCommandCreationOrCancellationError(
                        ex));
        }
    }

    internal static async Task<TaskResult> RunCommandOnConnection(
        DbDataConnectorBase connector,
        FSharpFunc<DbCommand, Unit> commandPropertiesSetter,
        DbConnection connection)
    {
        // The command is disposed after the run whether it returns success or failure.
        DbCommand disposable2 = connection.CreateCommand();

        try
        {
            return await SetupCommandAndRun(connector, commandPropertiesSetter, disposable2);
        }
        finally
        {
            disposable2.Dispose();
        }
    }

    /// <summary>
    /// Takes ownership of the connection in an Ok result and disposes it once the command finishes;
    /// an Error result is passed through unchanged as a failure.
    /// </summary>
    internal static async Task<TaskResult> RunOnConnectionResult(
        DbDataConnectorBase connector,
        FSharpFunc<DbCommand, Unit> commandPropertiesSetter,
        FSharpResult<DbConnection, JournalDbCommandError> fSharpResult)
    {
        if (fSharpResult.IsOk)
        {
            DbConnection disposable = fSharpResult.ResultValue;

            try
            {
                return await RunCommandOnConnection(connector, commandPropertiesSetter, disposable);
            }
            finally
            {
                disposable.Dispose();
            }
        }

        JournalDbCommandError failure = fSharpResult.ErrorValue;
        return TaskResult.NewFailure(failure);
    }

    /// <summary>
    /// The outer catch turns cancellation before the connection opens, and anything the inner steps
    /// throw instead of returning, into a failed result.
    /// </summary>
    public static async Task<TaskResult> executeNonQuery(
        CancellationToken cancellationToken,
        DbDataConnectorBase connector,
        FSharpFunc<DbCommand, Unit> commandPropertiesSetter)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            FSharpResult<DbConnection, JournalDbCommandError>
                fSharpResult = (await openConnectionAsync(cancellationToken, connector));

            return await RunOnConnectionResult(connector, commandPropertiesSetter, fSharpResult);
        }
        catch (Exception ex)
        {
            return TaskResult.NewFailure(
                JournalDbCommandError
                    .CreateOtherOrCancellationError(
                        ex));
        }
    }

    /// <summary>
    /// The mapper is curried: given the token it returns a function of the reader; the reader is
    /// disposed once the mapper's task completes or faults.
    /// </summary>
    internal static async Task<T> ReadAndCloseReader<T>(
        CancellationToken cancellationToken,
        FSharpFunc<CancellationToken, FSharpFunc<DbDataReader, Task<T>>> mapper,
        DbDataReader reader)
    {
        try
        {
            return await mapper.Invoke(cancellationToken).Invoke(reader);
        }
        finally
        {
            reader.Dispose();
        }
    }

    internal static async Task<T> ReadQueryWithCommand<T>(
        CancellationToken cancellationToken, DbDataConnectorBase connector, string sqlQuery,
        FSharpFunc<CancellationToken, FSharpFunc<DbDataReader, Task<T>>> mapper,
        DbConnection connection)
    {
        var command = connection.CreateCommand();

        try
        {
            command.CommandText = sqlQuery;
            // Reader queries use SelectTimeout, not CommandTimeout.
            command.CommandTimeout = connector.SelectTimeout;

            var reader =
                await command.ExecuteReaderAsync(
                    cancellationToken);

            return await ReadAndCloseReader(cancellationToken, mapper, reader);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// If cancellation was requested, ThrowIfCancellationRequested replaces any caught exception
    /// with OperationCanceledException; otherwise the original exception is rethrown and throw
    /// keeps its stack trace.
    /// </summary>
    internal static async Task<T> ReadQueryWithConnection<T>(
        CancellationToken cancellationToken, DbDataConnectorBase connector, string sqlQuery,
        FSharpFunc<CancellationToken, FSharpFunc<DbDataReader, Task<T>>> mapper,
        DbConnection connection)
    {
        try
        {
            await connection.OpenAsync(cancellationToken);

            return await ReadQueryWithCommand(cancellationToken, connector, sqlQuery, mapper, connection);
        }
        catch (Exception)
        {
            cancellationToken.ThrowIfCancellationRequested();

            throw;
        }
    }

    /// <summary>
    /// Unlike executeNonQuery, this returns the mapper's value directly and lets exceptions
    /// propagate; the connection is opened in ReadQueryWithConnection and disposed here.
    /// </summary>
    public static async Task<T> executeDbReader<T>(
        CancellationToken cancellationToken, DbDataConnectorBase connector, string sqlQuery,
        FSharpFunc<CancellationToken, FSharpFunc<DbDataReader, Task<T>>> mapper
    )
    {
        var disposable = connector.CreateConnection();

        try
        {
            return await ReadQueryWithConnection(cancellationToken, connector, sqlQuery, mapper, disposable);
        }
        finally
        {
            disposable.Dispose();
        }
    }
}
