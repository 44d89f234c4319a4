/*
 * Editor control for an action that deletes database rows through a query. It keeps a working copy
 * of the action's query, changes it only through the query dialog, compares it with the action for
 * change reporting and writes a clone back on Apply. Validation rejects custom SQL and queries
 * without conditions by showing a message.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// DeleteDbRowsActionControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class DeleteDbRowsActionControl : ActionEditorBase
    {
        /// <summary>
        /// Working copy of the action's query, replaced by the dialog or restored from a backup on
        /// cancel.
        /// </summary>
        private Query _query;
        /// <summary>
        /// Set after the first confirmed dialog and never reset, which turns on validation when
        /// properties are shown again.
        /// </summary>
        private bool _isEdited;

        public DeleteDbRowsActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 対象の変換を取得する
        /// </summary>
        public Morph.CSContracts.Actions.DeleteDbRowsAction CastedTransformation { get { return (Morph.CSContracts.Actions.DeleteDbRowsAction)this.Action; } }

        /// <summary>
        /// 画面表示項目を設定する
        /// ShowProperties から呼び出される
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            this._query = this.CastedTransformation.Query.Clone();
            // Until the user confirms the dialog once, a reload does not validate, so no message
            // is shown for an untouched action.
            if (this._isEdited) ValidateQuery();
        }

        /// <summary>
        /// プロパティの変更を取得する
        /// GetPropertyChanges から呼び出される
        /// </summary>
        /// <param name="propertyChanges">変更された画面情報設定項目の一覧</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Only the query is tracked, so at most one change is ever reported.
            if (!this._query.Equals(this.CastedTransformation.Query))
                propertyChanges.Add(nameof(Morph.CSContracts.Actions.DeleteDbRowsAction.Query),
                    this.CastedTransformation.Query, this._query);
        }

        /// <summary>
        /// 編集内容を反映する
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.Query = this._query.Clone();
        }

        /// <summary>
        /// These are left empty because the query changes only through the dialog, and EditQuery
        /// raises RaisePropertyChanged itself.
        /// </summary>
        protected override void SubscribePropertyChanged() { }

        protected override void UnsubscribePropertyChanged() { }

        /// <summary>
        /// フォーカスを設定する
        /// </summary>
        public override void SetInitialFocus()
        {
            this.btnQuery.Focus();
        }

        /// <summary>
        /// クエリボタンが押下された
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.EditQuery();
        }

        /// <summary>
        /// クエリを検証する
        /// </summary>
        private void ValidateQuery()
        {
            // Custom SQL is checked first, so a custom query without conditions shows only the
            // custom SQL message.
            if (this._query.QueryType == SqlQueryType.CustomSql)
                this.lblMessage.Text = Res.Get(StringRes.ErrorNormalQuery);
            else if (!this._query.IsConditionDefined)
                this.lblMessage.Text = Res.Get(StringRes.ErrorDeleteDbRowsQueryRequireConditions);
            else
                this.lblMessage.Text = string.Empty;
            
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage.Text), this.lblMessage);
            RaisePropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// クエリの編集を行う
        /// </summary>
        private void EditQuery()
        {
            // A backup is needed because the dialog takes _query by ref. If the dialog returns
            // false, the backup is put back.
            var bqQuery = this._query.Clone();
            if (Morph.Queries.QueryWindow.ShowQueryDialog(ref this._query, null))
            {
                this._isEdited = true;
                ValidateQuery();
                // ValidateQuery has already raised the event once, so a confirmed edit raises it
                // twice.
                this.RaisePropertyChanged(EventArgs.Empty);
            }
            else
            {
                this._query = bqQuery;
            }
        }
    }
}
