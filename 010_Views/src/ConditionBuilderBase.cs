/*
 * Abstract base for condition builders that keeps the query model, database table, data reader
 * dispatcher and filter area, and turns user actions into conditions on the work area. Custom and
 * simple keep/remove conditions go straight to the work area. A column condition is built in a
 * dialog, which loads values through the subclass's LoadDatasetAsync. Setting the filter area
 * rebuilds the column map and the commands. PreFilterValues and the dialog read the query model,
 * so it must be set before they are used.
 */
using Morph.Conditions;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Queries;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.FSContracts;
using Morph.Queries;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

internal abstract class ConditionBuilderBase : ConditionBuilder
{
    #region Sql

    /// <summary>
    /// Passed to the condition dialog as a delegate, so the dialog can load a column's values,
    /// distinct or not, for a token.
    /// </summary>
    public abstract Task<Dataset> LoadDatasetAsync(ConditionToken conditionToken, bool selectDistinctValues);

    private SqlQueryModel query;

    public SqlQueryModel GetQueryModel()
    {
        return query;
    }
    public void SetQueryModel(SqlQueryModel value)
    {
        query = value;
    }

    #endregion

    #region Database

    private DbTable dbTable;

    public DbTable GetDbTable()
    {
        return dbTable;
    }
    public void SetDbTable(DbTable value)
    {
        dbTable = value;
    }

    #endregion

    #region Data reader

    private DataReaderDispatcher dataReader;

    public DataReaderDispatcher GetDataReaderDispatcher()
    {
        return dataReader;
    }
    public void SetDataReaderDispatcher(DataReaderDispatcher value)
    {
        dataReader = value;
    }

    #endregion

    protected QueryBuilderItemCollection FilterArea;

    protected ConditionBuilderBase() { }

    public override void AddCondition()
    {
        // A null item leaves the choice of column to the subclass's AddConditionFor.
        AddConditionFor(null);
    }
    public override void AddCustomCondition()
    {
        var conditionToken = new ConditionToken(new ConditionCustom());
        // An empty tree has no root to append to, so the first condition has to go through
        // AddConditionToEmpty.
        if (ConditionTree.Root == null)
            workArea.AddConditionToEmpty(conditionToken);
        else
            workArea.AppendCondition(conditionToken);
    }

    public bool IsSupportedColumnType(DbColumnType columnType)
    {
        // Only Unknown is rejected; every other column type counts as supported.
        return columnType != DbColumnType.Unknown;
    }

    public void RefreshColumnMap()
    {
        workArea.RefreshColumns(BuildColumnMap());
    }

    public QueryBuilderItemCollection GetFilterArea()
    {
        return FilterArea;
    }
    public void SetFilterArea(QueryBuilderItemCollection value)
    {
        // The field is assigned before the refresh and command update, so both run after the new
        // area is stored.
        FilterArea = value;
        RefreshColumnMap();
        UpdateCommands();
    }

    public override bool PreFilterValues
    {
        get
        {
            // The flag is stored in the query model, so this throws if no model has been set.
            return GetQueryModel().PreFilterColumnValues;
        }
        set
        {
            GetQueryModel().PreFilterColumnValues = value;
        }
    }

    public void ShowInConditionDialog(QueryBuilderItem item)
    {
        if (item == null)
        {
            return;
        }
        if (!IsSupportedColumnType(item.ColumnType))
        {
            return;
        }
        editedQueryItem = item;
        ConditionToken conditionToken;
        var owner = Window.GetWindow(this);
        // Passed by reference, so the dialog can change it. It is written back to the model only
        // when the dialog returns true.
        var preFilterValues = GetQueryModel().PreFilterColumnValues;
        {
            var canFilterValues = false;
            var conditionInContent = new ConditionIn();
            conditionToken = new ConditionToken(CreateConditionColumn(item), conditionInContent);
            if (ConditionInDialog.ShowConditionInDialog(
                conditionToken, editedQueryItem.GetColumnFormat(), ParametersProvider,
                LoadDatasetAsync, RefreshValues,
                GetValuesErrorDescription, owner,
                ref canFilterValues, ref preFilterValues))
            {
                GetQueryModel().PreFilterColumnValues = preFilterValues;

                // The In condition is added only when the dialog is confirmed; a cancelled dialog
                // leaves the tree unchanged.
                workArea.AddCondition(conditionToken);
            }
        }
    }

    /// <summary>
    /// The query grid's keep and remove cell commands: a condition on the item's column that keeps
    /// (keep true) or removes (keep false, the negated token) the rows holding the value.
    /// </summary>
    public void KeepRemoveValue(QueryBuilderItem item, string value, bool keep)
    {
        workArea.AddSimpleCondition(CreateConditionColumn(item), value, keep);
    }

    public abstract void RefreshValues();

    public abstract void AddConditionFor(QueryBuilderItem item);

    public abstract ConditionColumn CreateConditionColumn(QueryBuilderItem item);

    public abstract void ApplyItemFilter(QueryBuilderItem item,
        string conditionInViewModel, bool isCaseSensitive);

    public abstract bool IsItemSupported(QueryBuilderItem item);

    protected abstract Dictionary<Tuple<string, bool>, ConditionColumn> BuildColumnMap();

    #region Private fields

    /// <summary>
    /// Set by ShowInConditionDialog, which reads this item's column format for the dialog.
    /// </summary>
    private QueryBuilderItem editedQueryItem;

    #endregion
}
