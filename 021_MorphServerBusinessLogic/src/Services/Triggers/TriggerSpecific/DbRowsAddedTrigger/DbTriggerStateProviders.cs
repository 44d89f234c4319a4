/*
 * Reads the current state of a database table for a rows-added trigger, either as the maximum
 * value of one column or as the table's row count. DbTriggerStateProvider binds a data reader and
 * a parsed table name to one connector at construction. GetInitialState picks the kind of state
 * from the trigger condition. GetNewState repeats that kind of read for an existing state.
 * TryResolveColumn exposes the column checks as an F# Result instead of an exception. The factory
 * builds providers only for database connectors.
 */
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller;
using Morph.DataDrivers.Database.DataReaders;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
public class DbTriggerStateProvider : IDbTriggerStateProvider
{
    public DbTriggerStateProvider(DbDataConnectorBase connector, string tableName)
    {
        _dataReader = DataReadersFactory.CreateReader(connector);
        _table = _dataReader.SqlDialect.ParseTableName(tableName);
    }

    /// <summary>
    /// The column types a max-value state may be built from.
    /// </summary>
    private static readonly HashSet<DbColumnType> _allowedColumnTypes =
        new() { DbColumnType.Number, DbColumnType.Date, DbColumnType.DateTime };

    private readonly DataReaderBase _dataReader;
    private readonly DbTable _table;

    /// <summary>
    /// Looks up the column and applies two checks in order. The type must be an allowed type. It
    /// must also still equal the type recorded when the trigger was configured, so a column that
    /// has since become a date or text column fails with the restart message.
    /// </summary>
    private async Task<DbColumn> GetColumnByName(string columnName,
        DbColumnType expectedColumnType, CancellationToken cancellationToken)
    {
        var resultColumn = await _dataReader.GetColumnByNameAsync(_table, columnName,
            cancellationToken);
        if (!_allowedColumnTypes.Contains(resultColumn.DataType))
            throw new Exception($"Only numeric, date and datetime database columns" +
                                $" are allowed");

        if (expectedColumnType != resultColumn.DataType) //type of the column has changed
            throw new Exception($"Column type has changed. Please restart the" +
                                                       $" trigger");
        return resultColumn;

    }

    /// <summary>
    /// Converts the raw maximum from the reader into a Cell through TypeConverter, which fills the
    /// ref variable.
    /// </summary>
    private Cell GetMaxColumnValue(DbColumn column
        , CancellationToken cancellationToken)
    {
        var v = _dataReader.GetColumnMaxValue(_table, column, cancellationToken);
        Cell? resultValue = null;
        TypeConverter.ObjectToCell(v, ref resultValue, false);
        return resultValue!;
    }
    
    private DbTriggerState GetMaxColumnValueState(DbColumn column
        , CancellationToken cancellationToken)
    {
        var columnValue = GetMaxColumnValue(column, cancellationToken);
        ColumnValue state;
        // A numeric cell becomes a decimal state and an empty cell becomes the null state. Any
        // other cell kind, including a date cell, throws with the cell's type name.
        if (columnValue is Cell.Number n)
            state = ColumnValue.CreateDecimal(n.Item);
        else if (columnValue.IsEmpty)
            state = ColumnValue.NullValue;
        else
            throw new Exception($"The next maximum value of the '{column.Name}'" +
                                $" column was read as {columnValue.GetType().Name}" +
                                $" which is not supported by the trigger");
        return DbTriggerState.CreateMaxColumnValue(column, state);
    }



    private DbTriggerState GetRowsCountState(CancellationToken cancellationToken)
    {
        var rowsCount = _dataReader.GetRowsCount(_table, cancellationToken);
        return DbTriggerState.CreateRowsCount(rowsCount);
    }

    public async Task<DbTriggerState> GetInitialState(DbRowsAddedTriggerCondition
        triggerCondition, CancellationToken cancellationToken)
    {
        // For a column condition, the field's stored column type is the expected type, so a change
        // in the database schema surfaces here.
        if (triggerCondition is DbRowsAddedTriggerCondition.FieldValueIncreases fv)
        {
            var column =
                await GetColumnByName(fv.field.Name, fv.field.DbColumnType, cancellationToken);
            return GetMaxColumnValueState(column, cancellationToken);
        }
        else
        if (triggerCondition.IsTableRowCountIncreases)
        {
            return GetRowsCountState(cancellationToken);
        }
        else
            throw new SystemFailureException("The passes DbRowsAddedTriggerCondition" +
                                             " case is not supported");
    }

    /// <summary>
    /// A max-value state reuses the column stored in it, without a new lookup or type check. Every
    /// other state is treated as a row-count state. The reads run synchronously and are wrapped
    /// with Task.FromResult.
    /// </summary>
    public Task<DbTriggerState> GetNewState(DbTriggerState currentState
        , CancellationToken cancellationToken)
    {
        if (currentState is DbTriggerState.MaxColumnValue v)
            return Task.FromResult(GetMaxColumnValueState(v.column, cancellationToken));

        return Task.FromResult(GetRowsCountState(cancellationToken));
    }

    /// <summary>
    /// Every exception from the lookup, including cancellation, is returned as an Error value
    /// rather than thrown.
    /// </summary>
    public async Task<FSharpResult<DbColumn, Exception>> TryResolveColumn(string columnName, DbColumnType expectedColumnType, CancellationToken cancellationToken)
    {
        try
        {
            var column = await GetColumnByName(columnName, expectedColumnType, cancellationToken)
                .ConfigureAwait(false);
            return FSharpResult<DbColumn, Exception>.NewOk(column);
        }
        catch(Exception ex)
        {
            return FSharpResult<DbColumn, Exception>.NewError(ex);
        }
    }
}

public class DbTriggerStateProviderFactory : IDbTriggerStateProviderFactory
{
    public IDbTriggerStateProvider Create(DataConnectorBase connector, string tableName)
    {
        // Any connector that is not a DbDataConnectorBase is rejected with its type name in the
        // message.
        if(connector is DbDataConnectorBase db)
            return new DbTriggerStateProvider(db, tableName);
        else
            throw new NotSupportedException("Not supported data connector type: " +
                                            connector.GetType().Name);
    }
}
