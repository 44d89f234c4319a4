/*
 * Creates or edits one named SQL expression inside a SqlExpressionCollection. EditExpression sets
 * the expression (null for a new one), the collection, the table, its columns and a data reader
 * before showing the dialog modally; on load a tree is built of program parameters and table
 * columns, and the name and text fields are filled from an existing expression. Dragging or
 * double-clicking a tree item inserts either the parameter's text or the column name wrapped by
 * the reader's SQL dialect. OK or Ctrl+Enter validates, then adds a new expression or updates and
 * renames the existing one, and the caller gets the expression back or null on cancel. The
 * window's position and size are read from a cache on construction and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.DataReaders;

namespace Editors
{
    /// <summary>
    /// Interaction logic for SqlExpressionDialog.xaml
    /// </summary>
    internal sealed partial class SqlExpressionDialog : DialogWindow
    {
        #region Fields

        /// <summary>
        /// Null means the dialog is creating a new expression; otherwise this is the instance being
        /// edited, which TrySaveValues changes in place.
        /// </summary>
        private SqlExpression sqlExpression;
        private SqlExpressionCollection sqlExpressions;
        private DbTable table;
        private List<DbColumn> columns;
        private DataReaderDispatcher readerDispatcher;

        #endregion

        #region Public accessors

        public SqlExpression GetExpression()
        {
            return sqlExpression;
        }

        public void SetExpression(SqlExpression expression)
        {
            sqlExpression = expression;
        }

        public SqlExpressionCollection GetExpressions()
        {
            return sqlExpressions;
        }

        public void SetExpressions(SqlExpressionCollection expressions)
        {
            sqlExpressions = expressions;
        }

        public DbTable GetTable()
        {
            return table;
        }

        public void SetTable(DbTable dbTable)
        {
            table = dbTable;
        }

        public List<DbColumn> Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public DataReaderDispatcher GetDataReader()
        {
            return readerDispatcher;
        }

        public void SetDataReader(DataReaderDispatcher reader)
        {
            readerDispatcher = reader;
        }
        
        #endregion

        #region Construction

        public SqlExpressionDialog()
        {
            this.InitializeComponent();

            // Placement is restored in the constructor, before the window is first shown.
            this.LoadDialogLocationAndSize();
        }

        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
            this.Icon = AppActions.GetExpressionIcon();

            this.Loaded += new RoutedEventHandler(this.HandleLoadedEvent);
            this.SizeChanged += new SizeChangedEventHandler(this.HandleSizeChanged);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including cancel, so the size is remembered either way.
            this.SaveDialogLocationAndSize();

            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            bool isCtrlKeyPressed = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
            if (e.Key == Key.Return && isCtrlKeyPressed)
            {
                // Marking the key handled keeps Ctrl+Return from reaching the focused control
                // after it is used to confirm the dialog.
                e.Handled = true;
                this.TryOKAndCloseDialog();
            }
        }

        private void HandleLoadedEvent(object sender, EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                this.BindControl<Button>("DialogButtonStyle", new string[] { this.clearExpressionButton.Name });
                // A null filter lists every parameter and column; initial values are set only
                // after the tree is built.
                this.FilterColumnList(null);

                this.TrySetInitialValues();
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the column at least 150 pixels narrower than the window, e.g. a 600-pixel
            // window allows at most 450.
            this.columnDefinition.MaxWidth = this.ActualWidth - 150d;
        }

        private void HandleFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.FilterColumnList(this.searchBox.Text);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void FilterColumnList(string filter)
        {
            // The tree is rebuilt from scratch on every filter change, so expanded and selected
            // state is not kept.
            this.treeView.Items.Clear();

            if (AppActions.GetProgramContext().Parameters.Any())
            {
                var filteredParameters = new List<Parameter>();
                foreach (Parameter parameter in AppActions.GetProgramContext().Parameters)
                {
                    // An empty filter matches every name; otherwise the match is a
                    // case-insensitive substring test.
                    if (string.IsNullOrEmpty(filter) || parameter.Name.StringContainsCaseInsensitive(filter))
                        filteredParameters.Add(parameter);
                }

                // A category node is only added when at least one item matches, so an empty filter
                // result leaves no empty heading.
                if (filteredParameters.ListContainsElements())
                {
                    var parametersCategory = this.treeView.CreateItem("Parameter references", null, null, true);
                    this.treeView.Items.Add(parametersCategory);

                    foreach (Parameter parameter in filteredParameters)
                        parametersCategory.Items.Add(this.treeView.CreateItem(parameter.Name, AppActions.GetParameterIcon(), parameter));
                }
            }

            // Columns are shown only when both a table and a non-empty column list were supplied,
            // under a node named with the table's full name.
            if ((GetTable() != null) && !Columns.IsListNullOrEmpty())
            {
                var filteredColumns = new List<DbColumn>();
                foreach (DbColumn dbColumn in Columns)
                {
                    if (string.IsNullOrEmpty(filter) || dbColumn.Name.StringContainsCaseInsensitive(filter))
                        filteredColumns.Add(dbColumn);
                }

                if (filteredColumns.ListContainsElements())
                {
                    var columnsCategory = this.treeView.CreateItem(GetTable().FullName, null, null, true);
                    this.treeView.Items.Add(columnsCategory);

                    foreach (DbColumn dbColumn in filteredColumns)
                        columnsCategory.Items.Add(this.treeView.CreateItem(dbColumn.Name, AppActions.GetDataTypeIcon(dbColumn.DataType), dbColumn));
                }
            }
        }

        private void HandleColumnItemMouseDown(object sender, ItemEventArgs e)
        {
            try
            {
                var treeViewItem = (TreeViewItem)e.GetItem();

                if (treeViewItem.Tag is Parameter)
                    DragDrop.DoDragDrop(this.treeView, treeViewItem.Tag.ToString(), DragDropEffects.Move);

                // Column names are wrapped by the reader's SQL dialect, so without a reader
                // columns cannot be dragged or inserted at all.
                if (treeViewItem.Tag is DbColumn && (GetDataReader() != null))
                    DragDrop.DoDragDrop(this.treeView, GetDataReader().SqlDialect.WrapName(treeViewItem.Tag.ToString()), DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void HandleColumnItemDoubleClick(object sender, ItemEventArgs e)
        {
            try
            {
                var treeViewItem = (TreeViewItem)e.GetItem();

                if (treeViewItem.Tag is Parameter)
                    this.expressionEditor.AppendText(treeViewItem.Tag.ToString());

                if (treeViewItem.Tag is DbColumn && (GetDataReader() != null))
                    this.expressionEditor.AppendText(GetDataReader().SqlDialect.WrapName(treeViewItem.Tag.ToString()));
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void HandleExpressionTextAvailabilityChanged(object sender, EventArgs e)
        {
            // The reset button is enabled only while the editor holds some text.
            this.clearExpressionButton.IsEnabled = !string.IsNullOrEmpty(this.expressionEditor.GetText());
        }

        private void HandleResetButtonClick(object sender, RoutedEventArgs e)
        {
            this.expressionEditor.Reset();
        }

        private void HandleOKClick(object sender, RoutedEventArgs e)
        {
            this.TryOKAndCloseDialog();
        }

        private void TrySetInitialValues()
        {
            if (this.GetExpression() != null)
            {
                this.SetName(this.GetExpression().Name);
                this.SetExpressionText(this.GetExpression().Expression);
            }
        }

        private void TryOKAndCloseDialog()
        {
            try
            {
                // Setting DialogResult to true closes the modal window; a failed validation leaves
                // it open.
                if (TrySaveValues())
                    this.DialogResult = true;
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private bool TrySaveValues()
        {
            if (!ValidateControls())
                return false;

            // A new expression is built from the trimmed name and text and added to the
            // collection; an existing one gets new text in place and is renamed in the collection
            // from its old name to the new one.
            if (this.GetExpression() == null)
            {
                this.SetExpression(new SqlExpression(GetName(), GetExpressionText()));
                this.GetExpressions().Add(this.GetExpression());
            }
            else
            {
                this.GetExpression().Expression = GetExpressionText();
                this.GetExpressions().Rename(this.GetExpression().Name, GetName());
            }

            return true;
        }

        private bool ValidateControls()
        {
            if (!this.nameTextBox.ValidateEmpty("Name", false))
                return false;

            if (!this.nameTextBox.ValidateNoManipulations("Name"))
                return false;

            if (!this.expressionEditor.ValidateEmptyExpression("Expression"))
                return false;

            // The name must be unique: a match fails for a new expression, and for an edited one
            // unless the match is that same instance, so keeping the old name passes.
            SqlExpression sqlExpressionAlreadyExisting = this.GetExpressions().FindByKey(this.GetName());
            if (sqlExpressionAlreadyExisting != null)
            {
                if ((this.GetExpression() == null) || (this.GetExpression() != sqlExpressionAlreadyExisting))
                {
                    this.nameTextBox.Focus();
                    MessageBoxUtil.ErrorMessageBox(@"Name must be unique in a collection.");
                    return false;
                }
            }

            return true;
        }

        private string GetName()
        {
            // Names are trimmed, so " a " and "a" count as the same key.
            return this.nameTextBox.Text.Trim();
        }

        private void SetName(string name)
        {
            this.nameTextBox.Text = name;
        }

        private string GetExpressionText()
        {
            return this.expressionEditor.GetText().Trim();
        }

        private void SetExpressionText(string expression)
        {
            this.expressionEditor.SetText(expression);
        }

        private void LoadDialogLocationAndSize()
        {
            WindowPlacement.LoadLocationAndSize(this, AppActions.GetWindowsCache().SqlExpressionDialogLocationAndSize, false);
        }

        private void SaveDialogLocationAndSize()
        {
            WindowPlacement.SaveLocationAndSize(this, AppActions.GetWindowsCache().SqlExpressionDialogLocationAndSize);
        }

        public static SqlExpression EditExpression(SqlExpression initialExpression, SqlExpressionCollection sqlExpressions, DbTable table, List<DbColumn> columns, DataReaderDispatcher reader)
        {
            SqlExpressionDialog dialog = new SqlExpressionDialog();
            dialog.SetExpression(initialExpression);
            dialog.SetExpressions(sqlExpressions);
            dialog.SetTable(table);
            dialog.Columns = columns;
            dialog.SetDataReader(reader);

            const bool dialogOK = true;
            // ShowDialog returns a nullable bool, so both false and null return null to the
            // caller.
            if (dialog.ShowDialog() == dialogOK)
                return dialog.GetExpression();
            else
                return null;
        }
    }
}
