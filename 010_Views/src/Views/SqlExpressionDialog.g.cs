using Morph.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;


namespace Views
{
    internal sealed class SqlExpressionDialog : DialogWindow, IComponentConnector
    {
        private SqlExpression currentExpression;
        private SqlExpressionCollection expressions;

        private DbTable table;

        private List<DbColumn> columns;
        private DataReaderDispatcher dataReader;

        internal ColumnDefinition ContentColumn;
        internal ThemedControl SearchBox;

        internal SelectableTreeView ExpressionTree;

        internal TextBox NameTextBox;

        internal Morph.Controls.ImageButton InsertButton;

        internal TextEditor Editor;

        internal Button OkButton;
        internal Button CancelButton;

        private bool contentLoaded;

        public SqlExpressionDialog()
        {
            InitializeComponent();
            RestorePlacement();
        }

        public SqlExpression GetCurrentExpression()
        {
            return currentExpression;
        }

        public void SetCurrentExpression(SqlExpression e)
        {
            currentExpression = e;
        }

        public SqlExpressionCollection GetExpressions()
        {
            return expressions;
        }

        public void SetExpressions(SqlExpressionCollection e)
        {
            expressions = e;
        }

        public DbTable GetTable()
        {
            return table;
        }

        public void SetTable(DbTable e)
        {
            table = e;
        }

        public List<DbColumn> GetColumns()
        {
            return columns;
        }

        public void SetColumns(List<DbColumn> e)
        {
            columns = e;
        }

        public DataReaderDispatcher GetDataReader()
        {
            return dataReader;
        }

        public void SetDataReader(DataReaderDispatcher e)
        {
            dataReader = e;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            Icon = AppContext.anh();
            this.Loaded += (OnLoaded);
            this.SizeChanged += ((object v, SizeChangedEventArgs s) =>
            {
                ContentColumn.MaxWidth = ((this.ActualWidth - 150.0));
            });
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SavePlacement();
            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            var ctrlPressed = (((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl)) || (e.KeyboardDevice.IsKeyDown(Key.RightCtrl))));
            if ((e.Key == Key.Return) & ctrlPressed)
            {
                e.Handled = true;
                Accept();
            }
        }

        private void OnLoaded(object sender, EventArgs args)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                this.LocalizeControls<Button>(StringTable.fsk(-891080596), new string[]
                {
                    InsertButton.Name
                });
                PopulateTree(null);
                LoadExpression();
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }

        }

        private void dje_qX2GQWHP5ZSVSQ9BG2BWMX5VYTMDHUHMQXFXR4KZF7NTW5HYL74CA_ejd(object v, TextChangedEventArgs ad)
        {
            try
            {
                PopulateTree(this.SearchBox.Text);
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }
        
        void PopulateTree(string filter)
        {
            this.ExpressionTree.Items.Clear();
            {
                // Parameters
                if (AppContext.alz().Parameters.Any<Parameter>())
                {
                    var filteredParameters = new List<Parameter>();
                    foreach (Parameter parameter in AppContext.alz().Parameters)
                    {
                        if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(parameter.Name, filter))
                        {
                            filteredParameters.Add(parameter);
                        }
                    }
                    if (CollectionHelper.czx<Parameter>(filteredParameters))
                    {
                        TreeViewItem parametersItem = this.ExpressionTree.CreateItem(StringTable.fsk(-891147280), null, null, true, null);
                        ExpressionTree.Items.Add((object)parametersItem);
                        foreach (var parameter in filteredParameters)
                        {
                            parametersItem.Items.Add((object)ExpressionTree.CreateItem(parameter.Name, AppContext.ane(), parameter, false, null));
                        }
                    }
                }
                // Associated database table
                if (this.GetTable() != null && !CollectionUtil.IsListNullOrEmpty(this.GetColumns()))
                {
                    var list = new List<DbColumn>();
                    foreach (DbColumn dbColumn in this.GetColumns())
                    {
                        if (string.IsNullOrEmpty(filter) || StringUtil.StringContainsCaseInsensitive(dbColumn.Name, filter))
                        {
                            list.Add(dbColumn);
                        }
                    }
                    if (CollectionHelper.czx<DbColumn>(list))
                    {
                        TreeViewItem treeViewItem2 = this.ExpressionTree.CreateItem(this.GetTable().FullName, null, null, true, null);
                        this.ExpressionTree.Items.Add(treeViewItem2);
                        foreach (DbColumn dbColumn2 in list)
                        {
                            treeViewItem2.Items.Add(this.ExpressionTree.CreateItem(dbColumn2.Name, AppContext.anc(dbColumn2.DataType), dbColumn2, false, null));
                        }
                    }
                }
            }
        }

        private void dje_qLUUX5SLGJVWLDCM865TU377LMA6WVUGEQVNZBNPXL3AJW9KVVSAA_ejd(object v, ConnectorSelectedEventArgs s)
        {
            try
            {
                var item = (TreeViewItem)s.eah();
                if (item.Tag is Parameter)
                {
                    DragDrop.DoDragDrop(this.ExpressionTree, item.Tag.ToString(), DragDropEffects.Move);
                }
                else
                {
                    if (item.Tag is DbColumn)
                    {
                        if (this.GetDataReader() != null)
                        {
                            DragDrop.DoDragDrop(this.ExpressionTree, this.GetDataReader().SqlDialect.WrapName(item.Tag.ToString()), DragDropEffects.Move);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }

        }

        private void dje_qFCJY384GNF5NG72PF58XCDQ7PZ2PQ3J83C7SY65HCZWXMTV7FYYQ_ejd(object v, ConnectorSelectedEventArgs s)
        {
            try
            {
                var treeViewItem = (TreeViewItem)s.eah();
                if (treeViewItem.Tag is Parameter)
                {
                    this.Editor.InsertText(treeViewItem.Tag.ToString());
                }
                else
                {
                    if (treeViewItem.Tag is DbColumn)
                    {
                        if (this.GetDataReader() != null)
                        {
                            this.Editor.InsertText(this.GetDataReader().SqlDialect.WrapName(treeViewItem.Tag.ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }

        }

        private void dje_qQV2EB7RNHCT9WB7RL6L6CQZJXTZQ6ZBYE6VCAREC7UUCKW6HQDEQ_ejd(object v, EventArgs eventArgs)
        {
            InsertButton.IsEnabled = (!string.IsNullOrEmpty(this.Editor.GetText()));
        }

        private void dje_qJRT3PBGF355CVBDBD77SYEMZ797EGZXBVSV2PXATE4HEXJPWA6ED7LZZDSRXSYXATSBSCGE7P3GJR_ejd(object v, ErrorEventArgs s)
        {
            ShowError(s.acu(), s.acw());
        }

        private void dje_qNHA7W46RABGXVQ9XHWUJL9Y77H6LBXK7MJD8XFQHBNQEGGBYE59Q_ejd(object v, RoutedEventArgs eventArgs)
        {
            this.Editor.ClearText();
        }

        private void OkButton_Click(object v, RoutedEventArgs eventArgs)
        {
            Accept();
        }

        private void LoadExpression()
        {
            if (this.GetCurrentExpression() != null)
            {
                SetExpressionName(this.GetCurrentExpression().Name);
                SetExpressionText(this.GetCurrentExpression().Expression);
                return;
            }
        }

        private void Accept()
        {
            try
            {
                if (ApplyChanges())
                {
                    base.DialogResult = new bool?(true);
                }
            }
            catch (Exception e)
            {
                ShowError(e, null);
            }

        }

        private bool ApplyChanges()
        {
            if (!ValidateInput())
            {
                return false;
            }
            if (this.GetCurrentExpression() == null)
            {
                this.SetCurrentExpression(new SqlExpression(GetExpressionName(), GetExpressionText()));
                this.GetExpressions().Add(this.GetCurrentExpression());
            }
            else
            {
                this.GetCurrentExpression().Expression = GetExpressionText();
                this.GetExpressions().Rename(this.GetCurrentExpression().Name, GetExpressionName());
            }
            return true;
        }

        private bool ValidateInput()
        {
            if (!InputValidator.ail(NameTextBox, StringTable.fsk(-891147303), false, null))
            {
                return false;
            }
            if (!InputValidator.ain(NameTextBox, StringTable.fsk(-891147303)))
            {
                return false;
            }
            if (!Editor.ValidateNotEmpty(StringTable.fsk(-891049600), false, null))
            {
                return false;
            }
            SqlExpression sqlExpression = this.GetExpressions().FindByKey(GetExpressionName());
            if (sqlExpression != null && (this.GetCurrentExpression() == null || this.GetCurrentExpression() != sqlExpression))
            {
                NameTextBox.Focus();
                DialogService.ShowError(StringTable.fsk(-891147353), this);
                return false;
            }
            return true;
        }

        private string GetExpressionName()
        {
            return this.NameTextBox.Text.Trim();
        }

        private void SetExpressionName(string e)
        {
            NameTextBox.Text = e;
        }

        private string GetExpressionText()
        {
            return Editor.GetText().Trim();
        }

        private void SetExpressionText(string e)
        {
            Editor.SetText(e);
        }


        private void RestorePlacement()
        {
            ConnectorBindingHelper.fis(this, AppContext.akz().SqlExpressionDialogLocationAndSize, false);
        }

        private void SavePlacement()
        {
            ConnectorBindingHelper.fiu(this, AppContext.akz().SqlExpressionDialogLocationAndSize);
        }

        public static SqlExpression EditExpression(SqlExpression thisExpression, SqlExpressionCollection sqlExpressionCollection, DbTable dbTable, List<DbColumn> dbColumns, DataReaderDispatcher dataReaderDispatcher)
        {
            var sqlExpressionDialog = new SqlExpressionDialog();
            sqlExpressionDialog.SetCurrentExpression(thisExpression);
            sqlExpressionDialog.SetExpressions(sqlExpressionCollection);
            sqlExpressionDialog.SetTable(dbTable);
            sqlExpressionDialog.SetColumns(dbColumns);
            sqlExpressionDialog.SetDataReader(dataReaderDispatcher);

            if (sqlExpressionDialog.ShowDialog() == true)
            {
                return sqlExpressionDialog.GetCurrentExpression();
            }

            return null;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.fsk(-891147374), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateXamlDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.ContentColumn = (ColumnDefinition)target;
                    return;
                case 2:
                    this.SearchBox = (ThemedControl)target;
                    return;
                case 3:
                    this.ExpressionTree =(SelectableTreeView)target;
                    return;
                case 4:
                    this.NameTextBox = (TextBox)target;
                    return;
                case 5:
                    this.InsertButton = (Morph.Controls.ImageButton)target;
                    return;
                case 6:
                    this.Editor = (TextEditor)target;
                    return;
                case 7:
                    this.OkButton = (Button)target;
                    this.OkButton.Click += (new RoutedEventHandler(this.OkButton_Click));
                    return;
                case 8:
                    this.CancelButton = (Button)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
