using Morph.CSContracts;
using Morph.CSContracts.Collections;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Security;
using Morph.CSContracts.Util;
using Morph.DataDrivers.CustomControls;
using Morph.DataDrivers.TreeViews;
using Morph.FSContracts;
using Morph.Queries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace App.Views
{
    /// <summary>
    /// Condition editor for the items of a query builder.
    /// </summary>
    internal sealed class ConditionValueEditor : ConditionEditorBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionValueEditor"/> class.
        /// </summary>
        public ConditionValueEditor()
        {
            // The editor base calls this provider whenever it needs the distinct or full value
            // list for a condition token; a null result means no values could be loaded.
            this.SetConditionValuesProvider(new Func<ConditionToken, bool, Task<Dataset>>(this.GetConditionValuesAsync3));
            // Registered so the base can stop a running value load, which surfaces as the
            // OperationCanceledException swallowed in GetConditionValuesAsync3.
            this.SetCancelAction(new Action(this.CancelValueLoad));
        }

        #endregion

        #region Overrides
        
        /// <summary>
        ///     The HasItems.
        /// </summary>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public override bool HasItems => !CollectionUtil.IsListNullOrEmpty(QueryBuilderItems);

        /// <summary>
        ///     The HasAnyItems.
        /// </summary>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public override bool HasAnyItems
        {
            get
            {
                return HasItems;
            }
        }

        /// <summary>
        /// The CanAcceptItem.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanAcceptItem(QueryBuilderItem item)
        {
            return item != null;
        }

        /// <summary>
        /// The OnItemDropped.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public override void OnItemDropped(QueryBuilderItem item)
        {
            // With no condition tree yet, only the dropped item is shown; otherwise every query
            // item is offered as a column and one of them is preselected.
            if (this.TreeConditionColumns.Root == null && item != null)
            {
                this.ConditionValueControl.SetDataSource(item.ToConditionColumn(false));
            }
            else
            {
                var conditionColumns = this.QueryBuilderItems.Select(x => x.ToConditionColumn(false)).ToList();
                if (item != null)
                {
                    // A column is matched on both name and expression flag, so a plain column and
                    // an expression with the same name stay distinct; SingleOrDefault throws if
                    // two columns match on both.
                    var selectedConditionColumn = conditionColumns.SingleOrDefault(e => e.Name == item.Name && e.IsExpression == (item.Type == Morph.CSContracts.SqlSelectItemType.EXPRESSION));
                    if (selectedConditionColumn != null)
                    {
                        selectedConditionColumn.IsSelected = true;
                    }
                }
                else if (CollectionChecks.IsNotEmpty(conditionColumns))
                {
                    // With no dropped item, the first column is preselected so the value control
                    // never opens with nothing selected.
                    conditionColumns[0].IsSelected = true;
                }

                this.ConditionValueControl.SetDataSource(conditionColumns);
            }
        }

        /// <summary>
        /// The GetConditionColumn.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="ConditionColumn"/>.
        /// </returns>
        public override ConditionColumn GetConditionColumn(QueryBuilderItem item)
        {
            return item.ToConditionColumn(false);
        }

        /// <summary>
        /// The ApplyItemValue.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="conditionText">
        /// The conditionText.
        /// </param>
        /// <param name="isExpression">
        /// The isExpression.
        /// </param>
        public override void ApplyItemValue(QueryBuilderItem item, string conditionText, bool isExpression)
        {
            this.ConditionValueControl.SetDataSource(item.ToConditionColumn(false), conditionText, isExpression);
        }

        /// <summary>
        /// The GetConditionValuesAsync3.
        /// </summary>
        /// <param name="conditionToken">
        /// The conditionToken.
        /// </param>
        /// <param name="distinct">
        /// The distinct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public override async Task<Dataset> GetConditionValuesAsync3(ConditionToken conditionToken, bool distinct)
        {
            // A cancelled load is not an error here: it falls through and returns null, like the
            // case where no command or data source is set.
            try
            {
                if (this.Command != null && this.DataSource != null)
                {
                    Dataset data = await this.Command.GetConditionValuesAsync(this.SqlWhereCommand, conditionToken, distinct, false, this.DataSource.Parameters, this.GetAccessToken());
                    return data;
                }
            }
            catch (OperationCanceledException)
            {
            }

            return null;
        }

        /// <summary>
        ///     The CancelValueLoad.
        /// </summary>
        public override void CancelValueLoad()
        {
            // Unlike the value loader, this does not check Command for null.
            this.Command.CancelGetConditionValues();
        }

        /// <summary>
        /// The TryGenerateWhere.
        /// </summary>
        /// <param name="condition">
        /// The condition.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool TryGenerateWhere(out string condition)
        {
            condition = string.Empty;
            if (this.Command == null || this.SqlWhereCommand == null)
            {
                return false;
            }

            var oldConditionType = this.SqlWhereCommand.WhereConditionType;
            try
            {
                // The where command is switched to tree mode only for this generation; the old
                // type is always put back so the caller's mode stays as it was.
                this.SqlWhereCommand.WhereConditionType = QueryConditionType.ByTree;
                this.SqlWhereCommand.WhereConditionTree = this.TreeConditionColumns;
                // Any exception from generation is turned into a false result; the out value then
                // stays the empty string.
                condition = this.Command.GenerateWhere(this.SqlWhereCommand, this.DataSource.Parameters, this.GetAccessToken(), false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                this.SqlWhereCommand.WhereConditionType = oldConditionType;
            }
        }

        /// <summary>
        /// The BuildColumnLookup.
        /// </summary>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        protected override Dictionary<Tuple<string, bool>, ConditionColumn> BuildColumnLookup()
        {
            var items = new Dictionary<Tuple<string, bool>, ConditionColumn>();
            // A null or empty item list yields an empty lookup rather than null.
            if (CollectionUtil.IsListNullOrEmpty(this.QueryBuilderItems) == false)
            {
                foreach (var queryBuilderItem in this.QueryBuilderItems)
                {
                    var conditionColumn = queryBuilderItem.ToConditionColumn(false);
                    // The key is name plus expression flag, the same pairing OnItemDropped matches
                    // on; Dictionary.Add throws if two items share both.
                    items.Add(new Tuple<string, bool>(queryBuilderItem.Name, queryBuilderItem.Type == Morph.CSContracts.SqlSelectItemType.EXPRESSION), conditionColumn);
                }
            }

            return items;
        }

        /// <summary>
        /// The ConvertDragObject.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="ConditionColumn"/>.
        /// </returns>
        public override ConditionColumn ConvertDragObject(IConditionColumnDragObject item)
        {
            // Drag objects are assumed to be query builder items; any other type throws
            // InvalidCastException.
            return ((QueryBuilderItem)item).ToConditionColumn(false);
        }

        #endregion
    }
}
