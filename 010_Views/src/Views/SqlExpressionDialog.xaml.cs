/*
 * A modal dialog for creating or editing one named SQL expression inside a collection.
 * EditExpression passes the expression, its collection, a table, its columns and a reader
 * dispatcher through setters, then shows the dialog. On load, a tree lists application parameters
 * and the table's columns, filtered by the search box, and double-clicking or dragging an item
 * puts its text into the editor. Accepting, by button or Ctrl+Enter, validates the name and text,
 * then adds the expression or renames it, and closes with a true result. Window placement is
 * restored in the constructor and saved on closing.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.CSContracts.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views {
    internal sealed partial class SqlExpressionDialog : DialogWindow {
        /// <summary>
        /// A null value means the dialog creates a new expression when it is saved.
        /// </summary>
        private SqlExpression sqlExpression;
        private SqlExpressionCollection sqlExpressionCollection;
        private DbTable dbTable;
        private List<DbColumn> dbColumnList;
        /// <summary>
        /// Used only for its SQL dialect when column names are wrapped; while it is null, columns
        /// are listed but cannot be inserted.
        /// </summary>
        private DataReaderDispatcher dataReaderDispatcher;

        public SqlExpressionDialog() {
            this.InitializeComponent();
            this.RestorePlacement();
        }

        public SqlExpression SqlExpression {
            get {
                return this.sqlExpression;
            }
            set {
                this.sqlExpression = value;
            }
        }

        public SqlExpressionCollection GetExpressions() {
            return this.sqlExpressionCollection;
        }
        public void SetExpressions(SqlExpressionCollection e) {
            this.sqlExpressionCollection = e;
        }

        public DbTable GetTable() {
            return this.dbTable;
        }
        public void SetTable(DbTable e) {
            this.dbTable = e;
        }

        public List<DbColumn> GetColumns() {
            return this.dbColumnList;
        }
        public void SetColumns(List<DbColumn> e) {
            this.dbColumnList = e;
        }

        public DataReaderDispatcher GetReaderDispatcher() {
            return this.dataReaderDispatcher;
        }
        public void SetReaderDispatcher(DataReaderDispatcher e) {
            this.dataReaderDispatcher = e;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            // Manual sizing makes the window keep the restored width and height instead of
            // resizing to fit its content.
            base.SizeToContent = SizeToContent.Manual;
            this.Icon = AppServices.GetAppIcon();
            // The tree is filled in Loaded rather than the constructor because EditExpression sets
            // the table, columns and collection after construction but before ShowDialog.
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            this.SavePlacement();
            base.OnClosing(e);
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            // The preview event tunnels, so Ctrl+Enter is caught and marked handled before the
            // editor can receive the Enter key.
            bool areControlKeysDown = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);

            if (e.Key == Key.Enter && areControlKeysDown) {
                e.Handled = true;
                this.Accept();
            }
        }

        private void OnLoaded(object sender, EventArgs e) {
            try {
                WpfUtil.RemoveWindowMinimizeButton(this);
                this.LoadStyles<Button>("ButtonApplyExpressionToWhereClause", new string[] { this.insertButton.Name });
                this.FillTree(null);
                this.ShowExpression();
            }
            catch (Exception ex) {
                this.ReportError(ex, null);
            }
        }
        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            // Keeps the left column at least 150 pixels narrower than the window, e.g. an
            // 800-pixel-wide window allows at most 650.
            leftColumn.MaxWidth = this.ActualWidth - 150;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                this.FillTree(this.searchBox.Text);
            }
            catch (Exception ex) {
                this.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch with up to two root groups, parameters and then the
        /// table's columns. An empty or null filter keeps every item; otherwise names are matched
        /// as case-insensitive substrings, so "id" keeps "OrderId". A group whose items are all
        /// filtered out is not added at all.
        /// </summary>
        private void FillTree(string filter) {
            this.parameterTree.Items.Clear();

            if (AppServices.GetDefault().Parameters.Any()) {
                List<Parameter> parameters = new List<Parameter>();
                foreach (Parameter parameter in AppServices.GetDefault().Parameters) {
                    if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(parameter.Name, filter))
                        parameters.Add(parameter);
                }

                if (CollectionChecks.HasItems(parameters)) {
                    TreeViewItem parametersNode = this.parameterTree.CreateTreeItem(StringTable.Lookup(1419719456), null, null, true, null);
                    this.parameterTree.Items.Add(parametersNode);
                    foreach (Parameter parameter in parameters)
                        parametersNode.Items.Add(this.parameterTree.CreateTreeItem(parameter.Name, AppServices.GetParameterIcon(), parameter, false, null));
                }
            }

            // The column group needs both a table, for the node's title, and a non-empty column
            // list.
            if (this.GetTable() != null && !CollectionUtil.IsListNullOrEmpty(this.GetColumns())) {
                List<DbColumn> columns = new List<DbColumn>();
                foreach (DbColumn column in this.GetColumns()) {
                    if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(column.Name, filter))
                        columns.Add(column);
                }

                if (CollectionChecks.HasItems(columns)) {
                    TreeViewItem tableNode = this.parameterTree.CreateTreeItem(this.GetTable().FullName, null, null, true, null);
                    this.parameterTree.Items.Add(tableNode);
                    foreach (DbColumn column in columns)
                        tableNode.Items.Add(this.parameterTree.CreateTreeItem(column.Name, AppServices.GetDataTypeIcon(column.DataType), column, false, null));
                }
            }
        }

        private void ParameterTree_ItemDragStarted(object sender, ObjectEventArgs e) {
            try {
                TreeViewItem sourceItem = (TreeViewItem)e.Object;

                // A parameter is dragged as its ToString text and a column as its dialect-wrapped
                // name; group nodes are created with a null tag, so dragging them does nothing.
                if (sourceItem.Tag is Parameter)
                    System.Windows.DragDrop.DoDragDrop(this.parameterTree, sourceItem.Tag.ToString(), System.Windows.DragDropEffects.Move);

                else if (sourceItem.Tag is DbColumn && this.GetReaderDispatcher() != null)
                    System.Windows.DragDrop.DoDragDrop(this.parameterTree, this.GetReaderDispatcher().SqlDialect.WrapName(sourceItem.Tag.ToString()), System.Windows.DragDropEffects.Move);
            }
            catch (Exception ex) {
                this.ReportError(ex, null);
            }
        }

        private void ParameterTree_ItemDoubleClicked(object sender, ObjectEventArgs e) {
            try {
                TreeViewItem sourceItem = (TreeViewItem)e.Object;

                // Inserts the same text a drag would carry, so both gestures give the editor
                // identical results.
                if (sourceItem.Tag is Parameter)
                    this.expressionEditor.InsertText(sourceItem.Tag.ToString());

                else if (sourceItem.Tag is DbColumn && this.GetReaderDispatcher() != null)
                    this.expressionEditor.InsertText(this.GetReaderDispatcher().SqlDialect.WrapName(sourceItem.Tag.ToString()));
            }
            catch (Exception ex) {
                this.ReportError(ex, null);
            }
        }
        private void AddExpressionButton_EnabledStateChanged(object sender, EventArgs e) {
            // The insert button is enabled only while the editor holds some text.
            this.insertButton.IsEnabled = !string.IsNullOrEmpty(this.expressionEditor.GetText());
        }
        private void ExpressionEditor_Error(object sender, ErrorEventArgs2 e) {
            this.ReportError(e.GetException(), e.GetFileName());
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e) {
            this.expressionEditor.InsertFunction();
        }

        private void MyButtonApplyExpressionToWhereClause_Click(object sender, RoutedEventArgs e) {
            this.Accept();
        }

        private void ShowExpression() {
            if (this.SqlExpression != null) {
                // Only an existing expression prefills the fields; a new one starts empty.
                this.SetExpressionName(this.SqlExpression.Name);
                this.SetExpressionText(this.SqlExpression.Expression);
            }
        }

        private void Accept() {
            try {
                if (this.SaveExpression()) {
                    // Setting DialogResult closes the modal dialog, so it stays open when
                    // validation fails or an exception is reported.
                    base.DialogResult = true;
                }
            }
            catch (Exception e) {
                this.ReportError(e, null);
            }
        }

        /// <summary>
        /// A new expression is built from the trimmed name and text and added to the collection. An
        /// existing one gets its new text first, and is then renamed in the collection from its
        /// current name to the entered one.
        /// </summary>
        private bool SaveExpression() {
            if (!this.ValidateInput()) {
                return false;
            }

            if (this.SqlExpression == null) {
                this.SqlExpression = new SqlExpression(this.GetExpressionName(), this.GetExpressionText());
                this.GetExpressions().Add(this.SqlExpression);
            }
            else {
                this.SqlExpression.Expression = this.GetExpressionText();
                this.GetExpressions().Rename(this.SqlExpression.Name, this.GetExpressionName());
            }
            return true;
        }

        /// <summary>
        /// Checks run in order: the name is required, then the name format, then the expression
        /// text, then uniqueness. The first failure stops the rest.
        /// </summary>
        private bool ValidateInput() {
            if (!ColumnNameValidator.ValidateRequired(this.nameBox, StringTable.Lookup(1419719487), false, null)) {
                return false;
            }

            if (!ColumnNameValidator.ValidateName(this.nameBox, StringTable.Lookup(1419719487))) {
                return false;
            }
            if (!this.expressionEditor.ValidateText(StringTable.Lookup(1419691840), false, null)) {
                return false;
            }

            SqlExpression sqlExpresssionWithThisName = this.GetExpressions().FindByKey(this.GetExpressionName());
            if (sqlExpresssionWithThisName != null) {
                // A matching name fails when creating, and also when editing if it belongs to
                // another expression. Keeping the edited expression's own name passes because the
                // lookup returns that same object.
                if (this.SqlExpression == null || this.SqlExpression != sqlExpresssionWithThisName) {
                    this.nameBox.Focus();
                    MessageService.ShowError(StringTable.Lookup(1419719633), this);
                    return false;
                }
            }

            return true;
        }

        private string GetExpressionName() {
            // Names are trimmed, so surrounding spaces never count toward the name or the
            // uniqueness check.
            return this.nameBox.Text.Trim();
        }
        private void SetExpressionName(string s) {
            this.nameBox.Text = s;
        }

        private string GetExpressionText() {
            return expressionEditor.GetText().Trim();
        }
        private void SetExpressionText(String s) {
            expressionEditor.SetText(s);
        }

        private void RestorePlacement() {
            WindowPlacement.Restore(this, AppServices.GetSettings().SqlExpressionDialogLocationAndSize, false);
        }
        private void SavePlacement() {
            WindowPlacement.Save(
              this,
              AppServices.GetSettings().SqlExpressionDialogLocationAndSize);
        }

        public static SqlExpression EditExpression(SqlExpression se, SqlExpressionCollection sqlExpressionCollection, DbTable dbTable, List<DbColumn> dbColumnList, DataReaderDispatcher drd) {
            // ShowDialog returns a nullable bool; false and null both lead to a null result.
            const bool OK = true;

            SqlExpressionDialog fe = new SqlExpressionDialog() {
                SqlExpression = se
            };

            fe.SetExpressions(sqlExpressionCollection);
            fe.SetTable(dbTable);
            fe.SetColumns(dbColumnList);
            fe.SetReaderDispatcher(drd);
            SqlExpressionDialog dialog = fe;

            bool? r = dialog.ShowDialog();

            // For a new expression this is the object SaveExpression created and already added to
            // the collection.
            if (r == OK) return dialog.SqlExpression;

            return null;
        }
    }
}
