/*
 * Implements a modal dialog for creating or editing one named SQL expression inside an expression
 * collection. The static ShowQueryExpressionDialog fills the dialog's properties and shows it. On
 * load, a tree lists the matching parameters and table columns, and an existing expression is
 * copied into the name and text boxes. Dragging or double-clicking a tree item puts its text into
 * the expression editor. OK or Ctrl+Enter validates the input and writes it back to the
 * collection. The window's location and size are read on construction and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Views;

namespace Morph.Queries
{
    internal partial class QueryExpressionDialog : DialogWindowBase
    {
        public QueryExpressionDialog()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the window restores its stored location and size
            // once its content exists.
            ReadSettings();
        }


        #region Properties

        /// <summary>
        /// Null means a new expression is being created. After a successful accept it holds the
        /// created or edited instance, which the static method returns.
        /// </summary>
        public SqlExpression SqlExpression { get; set; }

        /// <summary>
        /// Used without null checks by Validate and Accept, so it must be set before the user can
        /// accept.
        /// </summary>
        public SqlExpressionCollection SqlExpressions { get; set; }

        public ParameterCollection Parameters { get; set; }

        /// <summary>
        /// The column group appears only when Table is non-null and Columns is non-empty. Its
        /// header is Table.FullName.
        /// </summary>
        public DbTable Table { get; set; }

        public List<DbColumn> Columns { get; set; }

        /// <summary>
        /// When null, column items can be neither dragged nor double-click inserted, but parameter
        /// items still work.
        /// </summary>
        public SqlDialectBase SqlDialect { get; set; }

        protected override bool HasMaximizeButton
        {
            get
            {
                return true;
            }
        }
        #endregion


        #region Event Handling Code

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing keeps the window at its restored or user-chosen size instead of
            // refitting to content, and the grip allows resizing.
            SizeToContent = SizeToContent.Manual;
            Icon = Global.ExpressionEditorIcon;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveSettings();

            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The base handler runs first, then Ctrl+Enter is checked with either Ctrl key.
            base.OnPreviewKeyDown(e);

            bool controlKeyDown = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
            if ((e.Key == Key.Enter) && controlKeyDown)
            {
                // Marking the tunnelling preview event handled keeps the Enter key from reaching
                // the expression editor as a new line.
                e.Handled = true;
                AcceptAndClose();
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Applies a button style looked up through ResourceStrings, passing the
                // clear-expression button's name in the name array.
                this.ApplyStyles<Button>(ResourceStrings.ResolveString(548643164), new string[] { btnClearExpression.Name });

                // A null filter lists every parameter and column.
                FilterTree(null);
                ShowProperties();
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the list column narrower than the window. For example, an 800-wide window
            // gives a MaxWidth of 650.
            colList.MaxWidth = ActualWidth - 150;
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                FilterTree(ctlFilter.Text);
            }
            catch(Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree on each call. An item matches when its name contains the filter
        /// case-insensitively, so "id" matches "CustomerId". A group with no matching items is left
        /// out entirely.
        /// </summary>
        private void FilterTree(string filter = null)
        {
            tvwItems.Items.Clear();

            // Parameters:
            if (!CollectionUtil.IsListNullOrEmpty(Parameters))
            {
                List<ParameterBase> matchedParameters = new List<ParameterBase>();
                foreach (ParameterBase param in Parameters)
                {
                    if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(param.Name, filter))
                    {
                        matchedParameters.Add(param);
                    }
                }

                if (matchedParameters.Count > 0)
                {
                    // Group nodes carry a null tag, so dragging or double-clicking them does
                    // nothing in the handlers below.
                    var parametersItem = tvwItems.CreateImageItem("Parameters", null, null, true, null, false);
                    tvwItems.Items.Add(parametersItem);

                    foreach (ParameterBase param in matchedParameters)
                    {
                        parametersItem.Items.Add(tvwItems.CreateImageItem(param.Name, Global.ParameterImageSource, param, false, null, false));
                    }
                }
            }


            // Columns:
            if (Table != null && !CollectionUtil.IsListNullOrEmpty(Columns))
            {
                List<DbColumn> matchedColumns = new List<DbColumn>();
                foreach (DbColumn col in Columns)
                {
                    if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(col.Name, filter))
                    {
                        matchedColumns.Add(col);
                    }
                }

                if (matchedColumns.Count > 0)
                {
                    var columnsItem = tvwItems.CreateImageItem(Table.FullName, null, null, true, null, false);
                    tvwItems.Items.Add(columnsItem);

                    foreach (DbColumn col in matchedColumns)
                    {
                        // Each column's icon is chosen from its data type, and the column itself
                        // is stored as the tag.
                        columnsItem.Items.Add(tvwItems.CreateImageItem(col.Name, Global.GetDbColumnTypeImage(col.DataType), col, false, null, false));
                    }
                }
            }
        }

        private void tvwItems_ItemBigMouseMove(object sender, ObjectEventArgs e)
        {
            try
            {
                // If the event object is not a TreeViewItem, the cast throws and the catch reports
                // the error.
                TreeViewItem item = (TreeViewItem)e.Object;
                if (item.Tag is ParameterBase)
                {
                    // A parameter is dragged as its ToString text. This is the same text that a
                    // double-click inserts.
                    DragDrop.DoDragDrop(
                        tvwItems,
                        item.Tag.ToString(),
                        DragDropEffects.Move);
                }
                else if (item.Tag is DbColumn && SqlDialect != null)
                {
                    // Column names pass through the dialect's WrapName, so the dropped text
                    // matches what a double-click inserts.
                    DragDrop.DoDragDrop(
                        tvwItems,
                        SqlDialect.WrapName(item.Tag.ToString()),
                        DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        private void tvwItems_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            try
            {
                TreeViewItem item = (TreeViewItem)e.Object;
                if (item.Tag is ParameterBase)
                {
                    // Replaces the current selection in the editor, or inserts at the caret.
                    txtExpression.ReplaceCaretSelection(item.Tag.ToString());
                }
                else if (item.Tag is DbColumn && SqlDialect != null)
                {
                    txtExpression.ReplaceCaretSelection(SqlDialect.WrapName(item.Tag.ToString()));
                }
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        private void txtExpression_TextChanged(object sender, EventArgs e)
        {
            // Keeps the clear button enabled only while the editor holds text.
            SetAvailabilityOfControls();
        }

        private void txtExpression_OperationException(object sender, ExceptionEventArgs2 e)
        {
            DialogWindowBase.ReportError(e.GetException(), e.GetDetails());
        }

        private void btnClearExpression_Click(object sender, RoutedEventArgs e)
        {
            txtExpression.Clear();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            AcceptAndClose();
        }

        private void ShowProperties()
        {
            // Only an existing expression pre-fills the fields. A new one starts with both boxes
            // empty.
            if (SqlExpression != null)
            {
                ExpressionName = SqlExpression.Name;
                Expression = SqlExpression.Expression;
            }
        }

        private void AcceptAndClose()
        {
            try
            {
                if (Accept())
                {
                    // In WPF, setting DialogResult on a modally shown window closes it. When
                    // Accept returns false, the dialog stays open.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        /// <summary>
        /// For a new expression, Accept builds it from the trimmed name and text and adds it to the
        /// collection. For an existing one, it updates the text and then renames it in the
        /// collection from its old name to the new one.
        /// </summary>
        private bool Accept()
        {
            if (!Validate()) return false;

            if (SqlExpression == null)
            {
                SqlExpression = new SqlExpression(ExpressionName, Expression);

                SqlExpressions.Add(SqlExpression);
            }
            else
            {
                SqlExpression.Expression = Expression;

                SqlExpressions.Rename(SqlExpression.Name, ExpressionName);
            }

            return true;
        }

        private bool Validate()
        {
            // The checks run in order and stop at the first failure: name input, column-name
            // rules, then a non-empty expression.
            if (!txtName.ValidateInput("Name", false, null, false)) return false;
            if (!ValidationHelper.ValidateColumnName(txtName, "Name")) return false;

            if (!txtExpression.ValidateNotEmpty("Expression", false, null)) return false;

            // Make sure the expression doesn't already exist:
            SqlExpression existingExpression = SqlExpressions.FindByKey(ExpressionName);
            if (existingExpression != null)
            {
                if (SqlExpression == null || SqlExpression != existingExpression)
                {
                    // Focus moves to the name box before the error is shown, so the user can
                    // correct it at once.
                    txtName.Focus();
                    MessageDialogs.ShowError("Expression already exists. Please enter a different expression name.", this);

                    return false;
                }
            }

            return true;
        }
        #endregion


        #region UI Code

        private void SetAvailabilityOfControls()
        {
            btnClearExpression.IsEnabled = !string.IsNullOrEmpty(txtExpression.Text);
        }

        private string ExpressionName
        {
            // Reads are trimmed, so "  Total " yields "Total" for validation, lookup and storage.
            get { return txtName.Text.Trim(); }
            set { txtName.Text = value; }
        }

        private string Expression
        {
            // The expression text is trimmed the same way before it is validated or stored.
            get { return txtExpression.Text.Trim(); }
            set { txtExpression.Text = value; }
        }

        private void ReadSettings()
        {
            // Uses the same configuration entry that SaveSettings writes, so each dialog reopens
            // where the last one closed.
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(
                this,
                Global.Configuration.SqlExpressionDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            // Runs on every close attempt, including one that a later Closing handler cancels.
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(
                this,
                Global.Configuration.SqlExpressionDialogLocationAndSize);
        }
        #endregion


        #region Public static

        /// <summary>
        /// Returns the created or edited expression when the dialog is accepted, and null when it
        /// is cancelled. In both accepted cases the collection has already been changed in place.
        /// When editing, the returned object is the same instance that was passed in.
        /// </summary>
        public static SqlExpression ShowQueryExpressionDialog(
            SqlExpression sqlExpression,
            SqlExpressionCollection sqlExpressions,
            ParameterCollection parameters,
            DbTable table,
            List<DbColumn> columns,
            SqlDialectBase sqlDialect,
            Window owner)
        {
            QueryExpressionDialog dlg = new QueryExpressionDialog();
            dlg.SqlExpression = sqlExpression;
            dlg.SqlExpressions = sqlExpressions;
            dlg.Parameters = parameters;
            dlg.Table = table;
            dlg.Columns = columns;
            dlg.SqlDialect = sqlDialect;
            dlg.Owner = owner;
            // ShowDialog returns a nullable bool, so only an explicit true counts as acceptance.
            if (dlg.ShowDialog() == true)
            {
                return dlg.SqlExpression;
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
