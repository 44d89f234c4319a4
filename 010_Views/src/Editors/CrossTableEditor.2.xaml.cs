/*
 * Two WPF controls are defined here. CrossTableEditor shows a cross table's rows, selected column
 * and selected metric as pills in three panels, taken from the viewer passed to LoadDocument. Its
 * pill events and context-menu handlers change the cross table's lists or selection indices and
 * then ask that viewer to refresh its result. LogSampleExplorer is a dock panel with a log text
 * box and a browse button, and it re-raises the text box's text changes as its own event.
 */
namespace Editors
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.CrossTables;
    using CrossTable = Morph.CSContracts.CrossTables.CrossTableCore;
    internal sealed partial class CrossTableEditor : UserControl
    {
        /// <summary>
        /// Set only by LoadDocument. The event handlers below call through it, so they need a
        /// document to be loaded first.
        /// </summary>
        private CrossTableQueryViewer _parentViewer;
        public CrossTableEditor()
        {
            InitializeComponent();
        }

        public CrossTableQueryViewer GetDocument()
        {
            return _parentViewer;
        }

        private void SetParentViewer(CrossTableQueryViewer value)
        {
            _parentViewer = value;
        }

        /// <summary>
        /// The contract instance that we are editing and using to refresh the UI.
        /// </summary>
        public CrossTable GetCrossTable()
        {
            // The ?. yields null before a viewer is loaded. The other methods here use the result
            // directly, so they rely on LoadDocument having run.
            return GetDocument()?.GetCrossTable();
        }

        public void LoadDocument(CrossTableQueryViewer panel)
        {
            // The viewer is stored first because RefreshPanels and GetAvailableColumnNames reach
            // the cross table and dataset through GetDocument.
            SetParentViewer(panel);

            rowsPanel.Initialize(panel);
            columnsPanel.Initialize(panel);
            metricsPanel.Initialize(panel);

            RefreshPanels();
        }

        public void RefreshPanels()
        {
            // Each panel is cleared before it is refilled, so repeated refreshes do not pile up
            // pills. Every row field gets its own pill, and its AxisItem tag carries the field
            // name that RemoveRow_Click reads back.
            rowsPanel.ClearPills();
            // update the lists, since the engine properties control may have changed available columns
            foreach (string field in this.GetCrossTable().Rows)
            {
                ((ChartItemList)rowsPanel).AddPill(field, field, null, new AxisItem(field, AxisKind.Rows), false, (ContextMenu)this.FindResource("rowColumnContextMenu"), null, null);
            }

            // Columns are shown as a single pill for the current Column. The full Columns list is
            // passed as its choices, along with the dataset's field names.
            columnsPanel.ClearPills();
            if (!CollectionUtil.IsListNullOrEmpty(this.GetCrossTable().Columns))
            {
                string col = this.GetCrossTable().Column;
                bool missing = IsColumnNameMissingFromOurList(col);
                columnsPanel.AddPill(col, col, default(System.Nullable<System.Windows.Media.Color>), new AxisItem(col, AxisKind.Columns),
                    missing, (ContextMenu)FindResource("columnColumnContextMenu"), this.GetCrossTable().Columns, GetAvailableColumnNames()).SelectedItemChanged += delegate(object sender, System.EventArgs args)
                    {
                        // The new index is written before RefreshResult so the result uses the new
                        // selection. Column is read afterwards so the missing flag matches the
                        // newly chosen column.
                        MenuEntry2 pill = ((MenuEntry2)sender);
                        this.GetCrossTable().SelectedColumnIndex = pill.GetIndexOfSelectedItem();
                        _parentViewer.RefreshResult();
                        string columnName = this.GetCrossTable().Column;
                        pill.IsMissing = IsColumnNameMissingFromOurList(columnName);
                    };
            }

            // The metric pill is labelled with ListDisplayName but checked against ColumnName. Its
            // choices are CrossTableMetric objects, so the per-item check is
            // IsMetricNameMissingFromOurList rather than the field-name list.
            metricsPanel.ClearPills();
            if (!CollectionUtil.IsListNullOrEmpty(this.GetCrossTable().Metrics))
            {
                string label = this.GetCrossTable().Metric.ListDisplayName;
                string metricColumnName = this.GetCrossTable().Metric.ColumnName;
                bool missing = IsColumnNameMissingFromOurList(metricColumnName);
                metricsPanel.AddPill(label, label, default(System.Nullable<System.Windows.Media.Color>), new AxisItem(metricColumnName, AxisKind.Metrics),
                    missing, (ContextMenu)FindResource("metricsColumnContextMenu"), this.GetCrossTable().Metrics, IsMetricNameMissingFromOurList).SelectedItemChanged +=
                    delegate(object sender, System.EventArgs args)
                    {
                        MenuEntry2 pill = ((MenuEntry2)sender);
                        this.GetCrossTable().SelectedMetricIndex = pill.GetIndexOfSelectedItem();
                        _parentViewer.RefreshResult();
                        string columnName = this.GetCrossTable().Metric.ColumnName;
                        pill.IsMissing = IsColumnNameMissingFromOurList(columnName);
                    };
            }// end if Metrics is not empty
        }

        private System.Collections.Generic.IEnumerable<string> GetAvailableColumnNames()
        {
            // Null stands for "no active dataset". The missing checks then return false, so no
            // pill is flagged while there is nothing to compare against.
            System.Collections.Generic.IEnumerable<string> fieldNames = null;
            if (this.GetDocument().GetActiveDataset() != null)
            {
                fieldNames = this.GetDocument().GetActiveDataset().FieldNames;
            }
            return fieldNames;
        }

        private bool IsColumnNameMissingFromOurList(string columnName)
        {
            // With fields {"Date","Host"}, "User" gives true and "Host" gives false. With no
            // active dataset, the result is false for any name.
            return GetAvailableColumnNames() != null && !GetAvailableColumnNames().Contains(columnName);
        }

        private bool IsMetricNameMissingFromOurList(object o)
        {
            // Items that are not CrossTableMetric are never reported as missing.
            CrossTableMetric ctMetric = o as CrossTableMetric;
            return ctMetric != null && GetAvailableColumnNames() != null && !GetAvailableColumnNames().Contains(ctMetric.ColumnName);
        }

        private void RowsPanel_ItemRemoving(object sender, CancelObjectEventArgs e)
        {
        }

        /// <summary>
        /// Selection is exclusive across the three panels: selecting in one clears the other two.
        /// The Columns and Metrics handlers below follow the same rule.
        /// </summary>
        private void RowsPanel_ItemSelected(object sender, EventArgs e)
        {
            columnsPanel.ClearSelection();
            metricsPanel.ClearSelection();
        }

        private void ColumnsPanel_ItemRemoving(object sender, CancelObjectEventArgs e)
        {
        }

        private void ColumnsPanel_ItemSelected(object sender, EventArgs e)
        {
            rowsPanel.ClearSelection();
            metricsPanel.ClearSelection();
        }

        private void MetricsPanel_ItemRemoving(object sender, CancelObjectEventArgs e)
        {
        }

        private void MetricsPanel_ItemSelected(object sender, EventArgs e)
        {
            rowsPanel.ClearSelection();
            columnsPanel.ClearSelection();
        }

        private void ColumnsColumnSelector_ChoiceChanged(object sender, RoutedEventArgs e)
        {
            // Clearing Columns empties the column axis. The next refresh then adds no column pill,
            // because RefreshPanels skips an empty list.
            this.GetCrossTable().Columns.Clear();
            _parentViewer.RefreshResult();
        }

        private void RemoveColumn_Click(object sender, RoutedEventArgs e)
        {
            // There is only one column pill, so the entry removed is the one equal to the
            // currently selected Column.
            this.GetCrossTable().Columns.Remove(this.GetCrossTable().Column);
            _parentViewer.RefreshResult();
        }

        private void RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            // Rows can hold many pills, so the row to remove comes from the tag of the pill whose
            // context menu was used, not from a selection index.
            var tt = (AxisItem)rowsPanel.GetContextOfControl().Tag;
            this.GetCrossTable().Rows.Remove(tt.ColumnName);
            _parentViewer.RefreshResult();
        }

        private void RemoveMetric_Click(object sender, RoutedEventArgs e)
        {
            // Removes the currently selected metric object, which is the one the metric pill
            // shows.
            this.GetCrossTable().Metrics.Remove(this.GetCrossTable().Metric);
            _parentViewer.RefreshResult();
        }

        private void ClearMetrics_Click(object sender, RoutedEventArgs e)
        {
            this.GetCrossTable().Metrics.Clear();
            _parentViewer.RefreshResult();
        }

        private void rowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The header is rebuilt each time the menu opens so it names the current value. The
            // item is looked up by its name in the menu's logical tree.
            var columnName = this.GetCrossTable().Column;
            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)sender, "removeRowMenuItem");
            menuItem.Header = "Remove " + ContractsUtil.ColumnName(columnName);
        }

        private void columnContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var columnName = this.GetCrossTable().Metric.ColumnName;
            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)sender, "removeColumnMenuItem");
            menuItem.Header = "Remove " + ContractsUtil.ColumnName(columnName);
        }
    }
    /// <summary>
    /// A browse button is docked at the bottom and a monospaced text box fills the rest. The text
    /// box's text, wrapping and change event are exposed through this class.
    /// </summary>
    internal class LogSampleExplorer : DockPanel
    {
        System.Windows.Controls.TextBox _logTextBox;
        CommitButton _choiceControl;
        System.Func<string, string> _toFileName;
        private System.Windows.Controls.TextChangedEventHandler _textChanged;

        public LogSampleExplorer()
        {
            // The text box is added last, so LastChildFill makes it take all the space the
            // bottom-docked button leaves.
            LastChildFill = true;
            // The button has no fixed width, a height of 25, a 16×16 icon and a 5-unit top margin,
            // and is right-aligned.
            _choiceControl = ControlFactory.CreateButton("Explore...", ImageSourceLoader.SvgUri("Folder.svg"), default(System.Nullable<double>),
                new System.Nullable<double>(25), 16.0, 16.0, new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(0, 5, 0, 0)),
                System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Center, "Browse to select a log sample file", ExploreButton_Click);
            _choiceControl.Padding = new Thickness(6, 3, 3, 3);
            _choiceControl.CornerSize = 3;
            Children.Add(_choiceControl);
            DockPanel.SetDock(_choiceControl, Dock.Bottom);

            // TextChanged is routed to LogTextBox_TextChanged, which re-raises it through
            // OnTextChanged with this control as sender.
            _logTextBox = ControlFactory.CreateTextBox(null, default(System.Nullable<double>), default(System.Nullable<double>), default(System.Nullable<System.Windows.Thickness>),
                System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, LogTextBox_TextChanged);
            // A fixed-width font keeps log columns aligned. AcceptsTab lets tab characters be
            // typed instead of moving focus.
            _logTextBox.FontFamily = new System.Windows.Media.FontFamily("Courier New");
            _logTextBox.FontSize = 12;
            _logTextBox.AcceptsTab = true;
            this.Children.Add(_logTextBox);
            DockPanel.SetDock(_logTextBox, Dock.Top);
        }

        private void LogTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OnTextChanged(e); //Raise the event
        }

        private void ExploreButton_Click(object sender, RoutedEventArgs e)
        {
            // The browse helper gets the current text and the validator function. Text is assigned
            // only for a non-null, different name, so cancelling or re-picking the same file
            // raises no text change.
            var fileName = LogFileExaminationHelper.ExploreForLogFile(Text, GetValidator(), Window.GetWindow(this));
            if (fileName != null && Text != fileName)
                Text = fileName;
        }
        public string Text
        {
            get { return _logTextBox.Text; }

            set { _logTextBox.Text = value; }
        }

        public System.Windows.TextWrapping Wrapping
        {
            get { return _logTextBox.TextWrapping; }

            set { _logTextBox.TextWrapping = value; }
        }

        public void FocusEditor()
        {
            _logTextBox.Focus();
        }

        public bool BindShortcut(string continueMessage, Action postSetAction)
        {
            // Forwards to ValidationHelper with the inner text box; its boolean result is returned
            // unchanged.
            return ValidationHelper.HandleImplicitText(_logTextBox, continueMessage, false, postSetAction);
        }

        public Func<string, string> GetValidator()
        {
            // Returns the string-to-string function handed to the browse helper; it is null until
            // SetValidator is called.
            return _toFileName;
        }

        public void SetValidator(Func<string, string> value)
        {
            _toFileName = value;
        }

        public void AddTextChanged(System.Windows.Controls.TextChangedEventHandler value)
        {
            // Lock-free add: read the current delegate, combine it with the new handler, and swap
            // only if the field is unchanged. If another thread replaced it in between,
            // CompareExchange returns the newer value and the loop retries with it.
            System.Windows.Controls.TextChangedEventHandler d1 = this._textChanged;
            System.Windows.Controls.TextChangedEventHandler d2;
            do
            {
                d2 = d1;
                System.Windows.Controls.TextChangedEventHandler d3 = (System.Windows.Controls.TextChangedEventHandler)System.Delegate.Combine(d2, value);
                d1 = System.Threading.Interlocked.CompareExchange(ref this._textChanged, d3,
                    d2);
            } while (d1 != d2);
        }

        public void RemoveTextChanged(System.Windows.Controls.TextChangedEventHandler value)
        {
            // Same retry loop as AddTextChanged, using Delegate.Remove. Removing a handler that
            // was never added leaves the list unchanged.
            System.Windows.Controls.TextChangedEventHandler d1 = this._textChanged;
            System.Windows.Controls.TextChangedEventHandler d2;
            do
            {
                d2 = d1;
                System.Windows.Controls.TextChangedEventHandler d3 =
                    (System.Windows.Controls.TextChangedEventHandler)System.Delegate.Remove(d2, value);
                d1 = System.Threading.Interlocked.CompareExchange(ref this._textChanged, d3, d2);
            } while (d1 != d2);
        }

        protected virtual void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            // With no subscribers, nothing is raised. Otherwise the handlers receive this control
            // as sender, not the inner text box.
            if (_textChanged != null)
                _textChanged(this, e);
        }
    }
}
