/*
 * Editor control for an action that deletes database rows matched on key columns.
 * ShowPropertiesOverride copies the action's connector definition, table name, delete mode,
 * disable flag and column mappings into child controls, and Apply writes the edited values back.
 * Choosing a connector builds a DataReaderDispatcher that the table name control uses; choosing or
 * loading a table runs ShowColumns, which reads that table's columns into the mapping control.
 * GetPropertyChangesOverride reports each value that differs from the action.
 * SetAvailabilityOfControls runs after most steps to show or hide controls and messages and resize
 * the container.
 */
using Morph.CSContracts.DataConnectors;
using System.Windows;
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.DataConnectors;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// DeleteDbRowsByKeysActionControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class DeleteDbRowsByKeysActionControl : ActionEditorBase
    {
        /// <summary>
        /// Dispatcher for the currently selected connector, shared by the table name control and
        /// ShowColumns. SetDataConnector replaces it, and it is null when no connector can be
        /// resolved.
        /// </summary>
        private DataReaderDispatcher _dataReaderDispatcher;

        public DeleteDbRowsByKeysActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 対象の変換を取得する
        /// </summary>
        public DeleteDbRowsByKeysAction CastedTransformation { get { return (DeleteDbRowsByKeysAction)this.Action; } }

        /// <summary>
        /// 画面表示項目を設定する
        /// ShowProperties から呼び出される
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // 変換前データソースの計算後のマッピングが解決できない場合にメッセージを表示する
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.lblPrevalidation);

            ConnectorSelection.AutoSelectConnector<DbDataConnectorBase>(CastedTransformation.DataConnectorDefinition, true);

            // The handler is detached while Initialize runs, so initializing does not trigger
            // SetDataConnector through the event. SetDataConnector is instead called once at the
            // end of this method.
            this.ctlDataConnector.SelectionChanged -= this.ctlDataConnector_SelectionChanged;
            this.ctlDataConnector.Initialize(Res.Get(StringRes.SelectDbOrSharedDataConnectorDescription),
                this.GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            this.ctlDataConnector.SelectionChanged += this.ctlDataConnector_SelectionChanged;
            this.TableName = CastedTransformation.TableName.Clone();
            this.DeleteNotMatching = CastedTransformation.DeleteNotMatching;
            this.DisableWhenNothingMatched = CastedTransformation.DisableWhenNothingMatched;
            this.ctlMatchingColumns.SetHostPanel(this.Container);
            this.ctlMatchingColumns.SetSourceMetaDataset(CastedTransformation.FirstInput);
            this.ctlMatchingColumns.SetSourceName(Res.Get(StringRes.DeleteDbRowsByKeysTransformationDescription4));
            // Target columns are seeded from the saved mapping's Names2 so that the saved pairs
            // can be shown before ShowColumns replaces the targets with the table's real columns.
            this.ctlMatchingColumns.SetTargetColumns(CastedTransformation.MatchingColumns.Names2.ToList());
            // Pairs are set only after the source dataset and target columns are in place.
            this.MatchingColumns = CastedTransformation.MatchingColumns.Clone();

            // Builds the dispatcher and starts loading tables. The table control's success or
            // error handlers below then call ShowColumns or show the error.
            SetDataConnector();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// フォーカスを設定する
        /// </summary>
        public override void SetInitialFocus()
        {
            this.ctlDataConnector.Focus();
        }

        /// <summary>
        /// プロパティの変更を取得する
        /// GetPropertyChanges から呼び出される
        /// </summary>
        /// <param name="propertyChanges">変更された画面情報設定項目の一覧</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each value is compared with the action, and only differing ones are added, old value
            // first and then new. The TableName entry also passes the action itself as an extra
            // first argument.
            if (!this.DataConnectorDefinition.Equals(this.CastedTransformation.DataConnectorDefinition))
                propertyChanges.Add(nameof(DeleteDbRowsByKeysAction.DataConnectorDefinition),
                    this.CastedTransformation.DataConnectorDefinition, this.DataConnectorDefinition);
            if (!this.TableName.Equals(this.CastedTransformation.TableName))
                propertyChanges.Add(this.CastedTransformation, nameof(DeleteDbRowsByKeysAction.TableName),
                    this.CastedTransformation.TableName, this.TableName);
            if (this.DeleteNotMatching != this.CastedTransformation.DeleteNotMatching)
                propertyChanges.Add(nameof(DeleteDbRowsByKeysAction.DeleteNotMatching),
                    this.CastedTransformation.DeleteNotMatching, this.DeleteNotMatching);
            // Pairs are compared in order with NamePairComparer, so the same pairs in a different
            // order count as a change.
            if (!this.MatchingColumns.SequenceEqual(this.CastedTransformation.MatchingColumns, new NamePairComparer()))
                propertyChanges.Add(nameof(DeleteDbRowsByKeysAction.MatchingColumns),
                    this.CastedTransformation.MatchingColumns, this.MatchingColumns);
            if (this.DisableWhenNothingMatched != this.CastedTransformation.DisableWhenNothingMatched)
                propertyChanges.Add(nameof(DeleteDbRowsByKeysAction.DisableWhenNothingMatched),
                    this.CastedTransformation.DisableWhenNothingMatched, this.DisableWhenNothingMatched);
        }

        /// <summary>
        /// 編集内容を反映する
        /// </summary>
        public override void Apply()
        {
            // Only the connector definition is cloned here. MatchingColumns is already a fresh
            // collection because its getter builds a new one on each read.
            this.CastedTransformation.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            this.CastedTransformation.TableName = this.TableName;
            this.CastedTransformation.DeleteNotMatching = this.DeleteNotMatching;
            this.CastedTransformation.DisableWhenNothingMatched = this.DisableWhenNothingMatched;
            this.CastedTransformation.MatchingColumns = this.MatchingColumns;
            this.ctlDataConnector.SetLastAndRecent(true, true);
        }

        /// <summary>
        /// 入力内容を検証する
        /// </summary>
        public override bool Validate()
        {
            // Checks run in the order connector, table name, mappings, and stop at the first
            // failure.
            if (!this.ctlDataConnector.ValidateRequired(null))
                return false;
            if (!this.ctlTableName.Validate(null, null))
                return false;
            if (!this.ctlMatchingColumns.ValidateMappings())
                return false;

            return true;
        }

        /// <summary>
        /// 接続情報を設定する
        /// </summary>
        private void SetDataConnector()
        {
            // Returns null when the selection cannot be resolved, and the reason is then shown in
            // lblMessage2.
            var dataConnector = this.GetDataConnector();

            try
            {
                // The old dispatcher's pending reads are cancelled and it is disposed before
                // replacement, so no read from the previous connector keeps running.
                if (this._dataReaderDispatcher != null) this._dataReaderDispatcher.CancelAll();
                this._dataReaderDispatcher?.Dispose();
                if (dataConnector == null)
                {
                    this._dataReaderDispatcher = null;
                }
                else
                {
                    this.lblMessage.Text = string.Empty;
                    _dataReaderDispatcher = new DataReaderDispatcher(dataConnector);
                    // The task is not awaited, so the catch blocks below only see exceptions
                    // thrown before it first yields.
                    _ = this.ctlTableName.InitializeAsync(dataConnector, _dataReaderDispatcher);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                this.lblMessage.ShowError(ex, null, null);
            }
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// テーブルの列を取得して表示する
        /// </summary>
        private async void ShowColumns()
        {
            // Because this is async void, every failure must be caught here. A cancellation caused
            // by a later CancelAll is ignored silently.
            try
            {
                if (this._dataReaderDispatcher != null)
                {
                    // Cancels earlier reads on the dispatcher, so only the columns for the latest
                    // table selection arrive.
                    this._dataReaderDispatcher.CancelAll();

                    // The name is resolved against project parameters before lookup. An empty
                    // result skips the lookup and leaves the current targets unchanged.
                    string tableName = this.TableName.GetTextValue(
                        this.GetProject().Parameters);
                    if (!string.IsNullOrEmpty(tableName))
                    {
                        var columns = await this._dataReaderDispatcher.GetColumnsAsync(new DbTable(tableName));

                        this.ctlMatchingColumns.SetTargetColumns(
                            columns.Select(e => e.Name).ToList());

                        // Columns are auto-matched only when the action had no saved table and one
                        // is now chosen. In every other case, including a change from a saved
                        // table to another one, the saved mapping is restored over the new
                        // targets.
                        if (!this.CastedTransformation.TableName.HasValue &&
                            this.TableName.HasValue)
                            this.ctlMatchingColumns.AutoMatchColumns();
                        else
                            this.MatchingColumns = this.CastedTransformation.MatchingColumns.Clone();

                        this.lblMessage.Text = string.Empty;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                this.lblMessage.ShowError(ex, null, null);
            }
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// このTransformationが共有データコネクタを使用するかどうかを取得する
        /// </summary>
        public override bool UsesDataConnectors { get { return true; } }

        /// <summary>
        /// テーブル名を取得または設定する
        /// </summary>
        private TypifiedText TableName
        {
            get { return this.ctlTableName.GetTypifiedText(); }
            set { _ = this.ctlTableName.SetTypifiedTextAsync(value); }
        }

        /// <summary>
        /// データコネクタ定義を取得する
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition { get { return this.ctlDataConnector.DataConnectorDefinition; } }

        /// <summary>
        /// データコネクタを取得する
        /// </summary>
        private DbDataConnectorBase GetDataConnector()
        {
            try
            {
                // On any exception the message goes to lblMessage2 and null is returned. The
                // finally block refreshes visibility on both paths.
                DbDataConnectorBase dataConnector = this.ctlDataConnector.GetDataConnector<DbDataConnectorBase>();
                this.lblMessage2.Text = string.Empty;
                return dataConnector;
            }
            catch (Exception ex)
            {
                this.lblMessage2.Text = ex.Message;
                return null;
            }
            finally
            {
                this.SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// キーが不一致の場合に削除する
        /// </summary>
        public bool DeleteNotMatching
        {
            // Index 1 of rsMode means rows whose keys do not match are deleted. Any other index
            // reads as false, and setting false selects index 0.
            get { return this.rsMode.SelectedIndex == 1; }
            set { this.rsMode.SelectedIndex = value ? 1 : 0; }
        }

        /// <summary>
        /// キーを同一と判断するキーのマッピングを取得または設定する
        /// </summary>
        public MatchingColumnCollection MatchingColumns
        {
            // Each read builds a new collection from the mapping control's current pairs.
            get { return new MatchingColumnCollection(this.ctlMatchingColumns.GetPairs()); }
            set { this.ctlMatchingColumns.SetPairs(value); }
        }

        /// <summary>
        /// 一致するレコードが見つからない場合、この変換を無効化するかどうかを取得または設定する
        /// </summary>
        public bool DisableWhenNothingMatched
        {
            get { return this.chkDisableWhenNothingMatched.IsChecked.Value; }
            set { this.chkDisableWhenNothingMatched.IsChecked = value; }
        }

        /// <summary>
        /// テーブル名が変更された
        /// </summary>
        private void ctlTableName_SelectionChanged(object sender, EventArgs e)
        {
            // Reloads the columns for the newly chosen table, which may restore or auto-match the
            // mapping.
            this.ShowColumns();
        }

        /// <summary>
        /// テーブル名入力コントロールの準備完了
        /// </summary>
        private void ctlTableName_ShowTablesSuccess(object sender, EventArgs e)
        {
            this.lblMessage.Text = string.Empty;
            this.ShowColumns();
        }

        /// <summary>
        /// テーブル名入力コントロールの準備でエラー
        /// </summary>
        private void ctlTableName_ShowTablesException(object sender, global::ExceptionEventArgs e)
        {
            this.lblMessage.ShowError(e.GetException(), null, null);
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// ウインドウを解放する
        /// </summary>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._dataReaderDispatcher != null)
            {
                this._dataReaderDispatcher.CancelAll();
                this._dataReaderDispatcher.Dispose();
            }
        }

        /// <summary>
        /// データコネクタの選択が変更された
        /// </summary>
        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            this.SetDataConnector();
        }

        /// <summary>
        /// 共有データコネクタの取得に失敗した場合
        /// </summary>
        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // If the event carries no exception, the null-conditional makes the concatenation
            // yield only the resource text.
            this.lblMessage.Text = Res.Get(StringRes.GetSharedDataConnectorsError) + e.GetException()?.Message;
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// データコネクタのレイアウトが変更された
        /// </summary>
        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            // Resizes the host so that it follows the connector selector's new layout.
            this.Container?.Resize();
        }

        /// <summary>
        /// 削除モードが変更された
        /// </summary>
        private void rsMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// コントロールの状態を設定する
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The mapping and mode controls appear only once a table name has a value. The
            // checkbox below also requires delete-not-matching mode, and each message label is
            // shown only when it has text.
            WpfUtil.SetVisibility(this.TableName.HasValue,
                ctlMatchingColumns, tbMode, rsMode);

            WpfUtil.SetVisibility(this.TableName.HasValue && this.DeleteNotMatching,
                chkDisableWhenNothingMatched);

            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage.Text), this.lblMessage);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage2.Text), this.lblMessage2);

            this.Container?.Resize();
        }
    }
}
