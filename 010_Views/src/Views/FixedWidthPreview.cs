using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
namespace Views
{
    internal sealed class FixedWidthPreview : UserControl, IComponentConnector
    {
        private Morph.FSContracts.Dataset dataset;
        internal IconTextItem addButton;
        internal IconTextItem removeButton;
        internal IconTextItem clearButton;
        internal FixedWidthEditor fixedWidthModel;
        internal GridSplitter splitter;
        internal ColumnGrid columnGrid;
        private bool contentLoaded;
        public FixedWidthPreview()
        {
            InitializeComponent();
            this.columnGrid.SetCellStyleFunction( new Func<int, int, Tuple<string, TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>>(GetCellStyle));
        }
        /// <summary>
        /// Gets the fixed width columns
        /// </summary>
        public FixedWidthColumnCollection GetColumns()
        {
            return this.fixedWidthModel.GetColumns();
        }

        /// <summary>
        /// Set the fixed width columns
        /// </summary>
        public void SetColumns(FixedWidthColumnCollection e)
        {
            this.fixedWidthModel.SetColumns(e);
            ((ObservableCollection<FixedWidthColumn>)this.fixedWidthModel.GetColumns()).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);
            this.fixedWidthModel.GetColumns().PropertyChanged += (object @as, PropertyChangedEventArgs v) => this.UpdateButtonStates();
            this.UpdateButtonStates();
        }

        public int GetSplitPosition()
        {
            return this.fixedWidthModel.GetIndent();
        }

        public void SetSplitPosition(int e)
        {
            this.fixedWidthModel.SetIndent(e);
        }

        /// <summary>
        /// Event handler to update the layout when the observable collection changes
        /// </summary>
        private void OnColumnsCollectionChanged(object e, NotifyCollectionChangedEventArgs v)
        {
            this.UpdateButtonStates();
        }

        private void dje_qAJESK2TN3DH9YW4H2QSSEVWZYD2KHNSBNX9FTG5X86CVUSZV8KLQ_ejd(object e, EventArgs v)
        {
            this.UpdateButtonStates();
        }

        public void AddColumn()
        {
            this.fixedWidthModel.ClearContent();
            this.columnGrid.Refresh( true, true);
            this.UpdateButtonStates();
        }

        public void RemoveColumn()
        {
            this.fixedWidthModel.ResetLayout();
            this.UpdateButtonStates();
        }

        /// <summary>
        /// Only enable buttons when appropriate
        /// </summary>
        private void UpdateButtonStates()
        {
            addButton.IsEnabled = this.fixedWidthModel.CanUndo();
            removeButton.IsEnabled = this.fixedWidthModel.CanRedo();
            clearButton.IsEnabled = this.fixedWidthModel.HasSelection();
        }
        private void dje_qY79583WAAN7RTYUFSEDEMB3JRW_ejd(object e, RoutedEventArgs v)
        {
            this.fixedWidthModel.Undo();
        }
        private void dje_qZKMM7GA972SXG7T8L97XUDH97PYZB6GVC3YQCHVSQ5N93X6EMW7A_ejd(object e, RoutedEventArgs v)
        {
            this.fixedWidthModel.Redo();
        }
        private void dje_qAAHSKTUUD38FT93CJWCE74F45WGT8KY3BJ7T87FQLGXV5CWY553Q_ejd(object e, RoutedEventArgs v)
        {
            this.fixedWidthModel.SelectAll();
        }
        /// <summary>
        /// Style function, telling the DataGrid how the cells
        /// should appear.
        /// </summary>
        private Tuple<string, TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellStyle(int e, int v)
        {
            return ContractsUtil.GetCellTextAlignmentColor(this.dataset, e, v, null, null);
        }

        public void LoadDataset(string e, Morph.FSContracts.Dataset v)
        {
            try
            {
                this.UpdateLayout();
                this.fixedWidthModel.AppendLine(e);
                this.dataset = v;

                // create DataGridColumns in the DataGrid based on our dataset
                this.columnGrid.GetColumns().Clear();
                if (this.dataset != null)
                {
                    foreach (string str in this.dataset.FieldNames)
                    {
                        this.columnGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn() { Name = str });
                    }
                    this.columnGrid.SetRowCount(this.dataset.Length);
                }
                else
                {
                    columnGrid.SetRowCount(0);
                }

                // match the datagrid column widths to the field widths defined in the toolbar
                for (int i = 0; i <= this.columnGrid.GetColumns().Count - 1; i++)
                {
                    if (i > ((Collection<FixedWidthColumn>)this.GetColumns()).Count - 1)
                    {
                        int len = this.fixedWidthModel.GetLineCount() - this.fixedWidthModel.GetCaretPosition();
                        if (len > 0)
                            this.columnGrid.GetColumns()[i].Width = (int)(len * 6.5);
                    }
                    else
                    {
                        this.columnGrid.GetColumns()[i].Width = (int)(((Collection<FixedWidthColumn>)this.GetColumns())[i].Width * 6.5);
                    }
                    // add catch if the width is zero/too small
                    if (this.columnGrid.GetColumns()[i].Width < 25)
                        this.columnGrid.GetColumns()[i].Width = 25;
                }

                // apply the cell styling/color-coding
                this.columnGrid.SetCellStyling(true);
                this.UpdateButtonStates();
            }
            catch (Exception ex)
            {
                this.ShowError(ResourceStrings.Lookup(1419700579) + ex.Message);
            }
        }

        /// <summary>
        /// Displays a message to the user on the datagrid
        /// </summary>
        public void ShowError(string e)
        {
            this.fixedWidthModel.InsertLine(e);
            this.columnGrid.Refresh( true, true);
            UpdateButtonStates();
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419701413), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateComponentDelegate(Type e, string v)
        {
            return Delegate.CreateDelegate(e, this, v);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int e, object v)
        {
            switch (e)
            {
            case 1:
                this.addButton = (IconTextItem)v;
                return;
            case 2:
                this.removeButton = (IconTextItem)v;
                return;
            case 3:
                this.clearButton = (IconTextItem)v;
                return;
            case 4:
                this.fixedWidthModel = (FixedWidthEditor)v;
                return;
            case 5:
                this.splitter = (System.Windows.Controls.GridSplitter)v;
                return;
            case 6:
                this.columnGrid = (ColumnGrid)v;
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
