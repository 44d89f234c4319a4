using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.Queries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Views
{
    /// <summary>
    /// Where conditions builder for query builder items.
    /// </summary>
    internal sealed class QueryBuilderWhere : ConditionBuilderBase
    {
        #region Constructors

        /// <summary>
        /// Constructs QueryBuilderWhere.
        /// </summary>
        public QueryBuilderWhere()
        {
            // The base builder gets values and cancels through these callbacks, which route to the
            // query builder below.
            this.GetValuesCallback = this.LoadDatasetAsync;
            this.CancelGetValuesCallback = this.RefreshValues;
        }

        #endregion

        #region Properties

        public override bool CanAddCondition
        {
            // A condition can only be added when there is at least one column to choose from.
            get { return !CollectionUtil.IsListNullOrEmpty(this.GetFilterArea()); }
        }

        public override bool CanAddCustomCondition
        {
            get { return this.CanAddCondition; }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Determines whether the item can be added as a condition.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>True if there is an item; otherwise false.</returns>
        public override bool IsItemSupported(QueryBuilderItem? source)
        {
            return source != null;
        }

        /// <summary>
        /// Adds the item to the condition tree or selects it among the available columns.
        /// </summary>
        /// <param name="source">The source to insert in to the tree.</param>
        public override void AddConditionFor(QueryBuilderItem? source)
        {
            // The first column placed in an empty tree becomes its root, and no column list is
            // shown.
            if (this.ConditionTree.Root == null && source != null)
            {
                this.workArea.AddConditionToEmpty(source.ToConditionColumn(false));
                return;
            }

            List<ConditionColumn> cols = this.GetFilterArea().Select(t => t.ToConditionColumn(false)).ToList();

            if (source != null)
            {
                // Both name and expression flag must match, because a column and an expression can
                // share a name; SingleOrDefault throws if more than one matches.
                ConditionColumn? node = cols.SingleOrDefault(t => t.Name == source.Name && t.IsExpression == (source.Type == SqlSelectItemType.Expression));
                if (node != null) { node.IsSelected = true; }
            }
            else if (cols.Any())
            {
                // With no source, the first column is preselected so that a choice is always
                // shown.
                cols[0].IsSelected = true;
            }

            this.workArea.AddCondition(cols);
        }

        /// <summary>
        /// Creates the condition column for an item.
        /// </summary>
        /// <param name="item">The item to create the column from.</param>
        /// <returns>The condition column.</returns>
        public override ConditionColumn CreateConditionColumn(QueryBuilderItem item)
        {
            return item.ToConditionColumn(false);
        }

        /// <summary>
        /// Nothing calls ApplyItemFilter in this version; the condition tree editor has no step that
        /// updates a condition with a value, so the query builder applies no item filter here.
        /// </summary>
        /// <param name="item">The QueryBuilderItem.</param>
        /// <param name="value">The value.</param>
        /// <param name="isValueExpression">Whether the value is an expression.</param>
        public override void ApplyItemFilter(QueryBuilderItem item, string value, bool isValueExpression)
        {
        }

        public override async Task<Morph.FSContracts.Dataset?> LoadDatasetAsync(ConditionToken token, bool isDetailed)
        {
            if (this.GetDataReaderDispatcher() != null && this.ConditionTree != null)
            {
                try
                {
                    // A cancelled fetch returns null the same way as a builder or tree that is not
                    // set.
                    return await this.GetDataReaderDispatcher().GetConditionValuesAsync(
                                  this.GetQueryModel(),
                                  token,
                                  isDetailed,
                                  false,
                                  this.ParametersProvider.GetParameters(),
                                  this.MetaDataset);
                }
                catch (OperationCanceledException)
                {
                }
            }

            return null;
        }

        public override void RefreshValues()
        {
            // This dereferences the builder without a null check, unlike LoadDatasetAsync.
            this.GetDataReaderDispatcher().CancelGetConditionValues();
        }

        #endregion Private Methods

        #region Public Methods

        public bool TryGenerateWhere(out string clauseForAnalysis)
        {
            clauseForAnalysis = string.Empty;
            if (this.GetDataReaderDispatcher() == null || this.GetQueryModel() == null)
            {
                return false; // valid state for not-yet-fully-initialized UI forms
            }

            // The condition type is switched to the condition builder only for generation, then restored in
            // finally, even when generation throws, so the query's stored type stays the same.
            QueryConditionType oldConditionType = this.GetQueryModel().WhereConditionType;
            try
            {
                this.GetQueryModel().WhereConditionType = Morph.CSContracts.QueryConditionType.ConditionBuilder;
                this.GetQueryModel().WhereConditionTree = this.ConditionTree;
                clauseForAnalysis = this.GetDataReaderDispatcher().GenerateWhere(
                                         this.GetQueryModel(),
                                         this.ParametersProvider.GetParameters(),
                                         this.MetaDataset,
                                         false);
                return true;
            }
            catch (Exception)
            {
                // bad structure, or, valid empty structure
            }
            finally
            {
                this.GetQueryModel().WhereConditionType = oldConditionType;
            }

            return false;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Gets the conditions dictionary from the source items.
        /// </summary>
        /// <returns>A dictionary with the key being the column name and expression flag and the value being the column as it is used in the generation of the query.</returns>
        protected override Dictionary<Tuple<string, bool>, ConditionColumn> BuildColumnMap()
        {
            Dictionary<Tuple<string, bool>, ConditionColumn> dic =
                new Dictionary<Tuple<string, bool>, ConditionColumn>();

            if (!CollectionUtil.IsListNullOrEmpty(this.GetFilterArea()))
            {
                foreach (QueryBuilderItem item in this.GetFilterArea())
                {
                    ConditionColumn col = item.ToConditionColumn(false);

                    // The key pairs the name with the expression flag, so a column and an
                    // expression of the same name are separate entries; Add throws on an exact
                    // duplicate.
                    dic.Add(new Tuple<string, bool>(item.Name, item.Type == SqlSelectItemType.Expression), col);
                }
            }

            return dic;
        }

        #endregion

        #region Drag Members

        /// <summary>
        /// Converts a dragged column into a condition column.
        /// </summary>
        /// <param name="dragColumn">The dragged column to convert.</param>
        /// <returns>A ConditionColumn.</returns>
        public override ConditionColumn ColumnFromDragObject(DragColumn dragColumn) => ((QueryBuilderItem)(object)dragColumn).ToConditionColumn(false);

        #endregion
    }
}
