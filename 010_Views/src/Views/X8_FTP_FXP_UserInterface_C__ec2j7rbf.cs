using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    internal sealed class NoteTextBlock : UserControl
    {
        private TextBlock noteText;

        private ToolTip noteToolTip;

        private TextBlock toolTipText;

        private int wrapMode;

        private string note = string.Empty;

        public NoteTextBlock()
        {
            Grid grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength[] { 
                new GridLength(6, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star)
             });
            WpfUtil.AddToGrid(new Rectangle { Fill = (Brush)Application.Current.FindResource(ResourceStrings.Lookup(1419651523)) }, grid, 0, 0, 1, 1);
            this.noteText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Padding = new Thickness(10, 5, 5, 5), MaxHeight = 60 };
            WpfUtil.AddToGrid(new Border { Background = (Brush)Application.Current.FindResource(ResourceStrings.Lookup(1419651494)), Child = this.noteText }, grid, 1, 0, 1, 1);
            base.Content = grid;
            this.toolTipText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            this.noteToolTip = new ToolTip { MaxWidth = 600, Content = this.toolTipText };
        }

        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register(ResourceStrings.Lookup(1419651516), typeof(string), typeof(NoteTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnNoteChanged)));

        public int WrapMode
        {
            get
            {
                return this.wrapMode;
            }

            set
            {
                this.wrapMode = value;
            }
        }

        private static void OnNoteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((NoteTextBlock)sender).ApplyNote((string)e.NewValue);
        }

        public string Note
        {
            get
            {
                return (string)this.GetValue(NoteTextBlock.NoteProperty);
            }

            set
            {
                this.SetValue(NoteTextBlock.NoteProperty, value);
            }
        }

        public void ApplyNote(string value)
        {
            this.note = value ?? string.Empty;
            if (this.WrapMode == 0)
            {
                this.noteText.TextWrapping = TextWrapping.Wrap;
                this.noteText.Text = this.note;
                return;
            }

            this.noteText.TextWrapping = TextWrapping.NoWrap;
            string[] lines = this.note.Split(new string[] { ResourceStrings.Lookup(1419672697) }, StringSplitOptions.None);
            if (lines.Length == 1)
            {
                this.noteText.Text = this.note;
            }
            else
            {
                this.noteText.Text = StringUtil.AppendIfNotEndsWith(lines[0], ResourceStrings.Lookup(1419665426), false);
            }

            this.toolTipText.Text = this.note;
            base.ToolTip = this.noteToolTip;
        }

        public string GetNote()
        {
            return this.note;
        }
    }

    internal sealed class SharePointDownloadFilesEditor : CommandEditorBase3, IComponentConnector
    {
        internal ParameterHeader PreviewPanel;

        internal MissableComboBox ColumnComboBox;

        internal TypifiedFolderPathControl FolderPathPicker;

        private bool contentLoaded;

        public SharePointDownloadFilesEditor(SharePointCommandDownloadFiles command)
            : base(command)
        {
            this.InitializeComponent();
        }

        public SharePointCommandDownloadFiles GetCommand()
        {
            return (SharePointCommandDownloadFiles)this.GetEditedCommand();
        }

        public override void LoadFromCommand()
        {
            WpfUtil.SetVisibility(!this.GetAction().IsFirstInputCalculated, new UIElement[] { this.PreviewPanel });
            this.ColumnComboBox.Initialize(ClipboardHelper.Format(this.GetAction().FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName);
            this.SetFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.CompleteLoad();
        }

        public override void RecordChanges(PropertyChangeList changes)
        {
            if (this.GetSelectedColumn() != this.GetCommand().FileListColumnName)
            {
                changes.AddObjectChange(this.GetCommand(), ResourceStrings.Lookup(1419661029), this.GetCommand().FileListColumnName, this.GetSelectedColumn());
            }

            if (!this.GetFolderPath().Equals(this.GetCommand().LocalFolderPath))
            {
                changes.AddObjectChange(this.GetCommand(), ResourceStrings.Lookup(1419665171), this.GetCommand().LocalFolderPath, this.GetFolderPath());
            }
        }

        public override void ApplyToCommand()
        {
            this.GetCommand().FileListColumnName = this.GetSelectedColumn();
            this.GetCommand().LocalFolderPath = this.GetFolderPath();
        }

        public override bool ValidateInputs()
        {
            if (!this.ColumnComboBox.ValidateSelection(ResourceStrings.Lookup(1419655547), null))
            {
                return false;
            }

            if (!this.FolderPathPicker.Validate(ResourceStrings.Lookup(1419665214), null))
            {
                return false;
            }

            return true;
        }

        public string GetSelectedColumn()
        {
            return this.ColumnComboBox.SelectedValue;
        }

        private TypifiedPath GetFolderPath()
        {
            return this.FolderPathPicker.TypifiedPath;
        }

        private void SetFolderPath(TypifiedPath path)
        {
            this.FolderPathPicker.TypifiedPath = path;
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
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419650250), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                {
                    this.PreviewPanel = (ParameterHeader)target;
                    return;
                }

                case 2:
                {
                    this.ColumnComboBox = (MissableComboBox)target;
                    return;
                }

                case 3:
                {
                    this.FolderPathPicker = (TypifiedFolderPathControl)target;
                    return;
                }

                default:
                {
                    this.contentLoaded = true;
                    return;
                }
            }
        }
    }

    internal sealed class ChartWindow : WorkspaceObjectControl, IComponentConnector
    {
        private bool isSelected;

        private Chart chart;

        internal Border SelectionBorder;

        internal ChartTitleView ChartView;

        internal MenuItem GoToActionMenuItem;

        internal MenuItem CopyDataMenuItem;

        internal MenuItem ActionMenuItem;

        internal MenuItem ChartOptionsMenuItem;

        internal MenuItem DuplicateTabMenuItem;

        internal MenuItem DetachMenuItem;

        internal DockPanel TitleDockPanel;

        internal ChartLegendControl HeaderControl;

        internal ScrollingSelector ContentView;

        private bool contentLoaded;

        public ChartWindow(WorkspaceView workspace)
            : base(workspace)
        {
            this.InitializeComponent();
        }

        public ChartWindow(Chart chart, WorkspaceView workspace)
            : this(workspace)
        {
            this.InitializeTitleBar(this.ChartView);
            this.SetChart(chart);
            base.Workspace = workspace;
            this.ContentView.SetViewState(new ChartWorkspaceLink(this.WorkArea.GetDocument(), chart));
            this.HeaderControl.Bind(this);
            base.Title = chart.Name;
            this.SetInitialSize(chart);
        }

        public Chart GetChart()
        {
            return this.chart;
        }

        private void SetChart(Chart value)
        {
            this.chart = value;
        }

        protected override void OnTitleMouseDown(MouseButtonEventArgs e)
        {
            this.ContentView.SetSelectedItem(null);
            base.OnTitleMouseDown(e);
        }

        private void OnChartContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.DuplicateTabMenuItem.IsEnabled = this.WorkArea.GetDocument().HasMultipleTabs;
            this.ActionMenuItem.IsEnabled = this.GetActionState().HasContent();
            this.CopyDataMenuItem.IsEnabled = this.GetChart().Action.IsOutputValid;
        }

        private void OnGoToActionClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.GoToSelectedAction();
        }

        private void OnCopyDataClick(object sender, RoutedEventArgs e)
        {
            this.CopyDataToClipboard();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.CopyImage(this.ContentView.RenderBitmap(), null);
        }

        private void OnChartOptionsClick(object sender, RoutedEventArgs e)
        {
            this.ChartView.BeginEdit();
        }

        private void OnDuplicateTabClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.DuplicateTab();
        }

        private void OnTitleSelectionChanging(object sender, CancelObjectEventArgs e)
        {
            e.Object = this.GetChart();
            this.OnSelectionChanging(e);
        }

        private void OnContentSelectionChanged(object sender, EventArgs e)
        {
            this.OnSelectionChanged();
        }

        private void OnContentSelectionChanging(object sender, CancelObjectEventArgs e)
        {
            this.OnSelectionChanging(e);
        }

        public object GetSelectedObject()
        {
            return this.ContentView.GetSelectedItem();
        }

        public void SetSelectedObject(object value)
        {
            this.ContentView.SetSelectedItem(value);
        }

        public override bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
                this.ChartView.IsSelected = this.isSelected;
                if (this.isSelected)
                {
                    this.SelectionBorder.Effect = SelectedBorderEffect;
                    this.ContentView.FocusHost();
                }
                else
                {
                    this.SelectionBorder.Effect = null;
                }
            }
        }

        public override ModelObject ModelObject
        {
            get
            {
                return this.GetChart();
            }
        }

        public ChartActionState GetActionState()
        {
            return this.ContentView.GetLayoutModel();
        }

        public override int MinWidth
        {
            get
            {
                return 50;
            }
        }

        public override int MinHeight
        {
            get
            {
                this.UpdateLayout();
                return this.TitleHeight + this.MinContentHeight;
            }
        }

        public override void Refresh()
        {
            this.ContentView.SetDisplayMode(true);
            this.HeaderControl.RefreshItems();
            if (this.State == ModelObjectState.Missing)
            {
                base.Height = this.MinHeight;
            }
        }

        public void RefreshContent()
        {
            this.ContentView.SetDisplayMode(false);
            this.HeaderControl.RefreshItems();
        }

        public override int MinContentHeight
        {
            get
            {
                return (int)(WpfUtil.GetElementDesiredHeight(this.HeaderControl, base.Width - 20) + this.TitleDockPanel.Margin.Top + this.TitleDockPanel.Margin.Bottom);
            }
        }

        public override UIElement ContentControl
        {
            get
            {
                return this.ContentView;
            }
        }

        public override void HideBorder()
        {
            this.SelectionBorder.BorderThickness = new Thickness(0);
            this.SelectionBorder.Effect = null;
        }

        public override void ShowBorder()
        {
            this.SelectionBorder.BorderThickness = new Thickness(1);
            this.SelectionBorder.Effect = this.isSelected ? SelectedBorderEffect : null;
        }

        public override void FocusOverride()
        {
            this.ContentView.FocusHost();
        }

        public void ApplyDefaultSettings()
        {
            List<Tuple<string, object>> settings = new List<Tuple<string, object>>();
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672912), string.Empty));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672935), CategorySortType.ByCategory));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672886), SortOrder.None));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672944), null));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672839), string.Empty));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672858), Aggregation.First));
            this.ApplyPropertyChanges(this.GetChart().Categories[0], settings, false);
        }

        public void SetCategorySortOrder(SortOrder sortOrder)
        {
            List<Tuple<string, object>> settings = new List<Tuple<string, object>>();
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672935), CategorySortType.ByCategory));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672886), sortOrder));
            this.ApplyPropertyChanges(this.GetChart().Categories[0], settings, false);
        }

        public void SetSeriesSortOrder(Series series, SortOrder sortOrder)
        {
            List<Tuple<string, object>> settings = new List<Tuple<string, object>>();
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672935), CategorySortType.BySeries));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672944), series));
            settings.Add(new Tuple<string, object>(ResourceStrings.Lookup(1419672886), sortOrder));
            this.ApplyPropertyChanges(this.GetChart().Categories[0], settings, false);
        }

        public void SetSeriesStyle(Series series, SeriesStyle style)
        {
            this.SetPropertyAndApply(series, ResourceStrings.Lookup(1419673518), style, false);
        }

        public void SetPropertyAndApply(object target, string propertyName, object value, bool markEdited)
        {
            this.ApplyPropertyChanges(target, new List<Tuple<string, object>>
            {
                new Tuple<string, object>(propertyName, value)
            }, markEdited);
        }

        public void ApplyPropertyChanges(object target, List<Tuple<string, object>> changes, bool markEdited)
        {
            PropertyChangeList changeList = new PropertyChangeList(target, this.GetChart());
            foreach (Tuple<string, object> change in changes)
            {
                changeList.AddChange(change.Item1, ReflectionUtil.GetPropertyValue(target, change.Item1), change.Item2);
                ReflectionUtil.SetPropertyValue(target, change.Item1, change.Item2);
            }

            this.WorkArea.AddUndoCommand(new ChartUndoCommand(this.WorkArea, changeList, this.GetChart()));
            ErrorReporter.TraceChanges(changeList);
            this.WorkArea.MarkModified();
            if (markEdited)
            {
                this.GetChart().Action.IsEdited = true;
            }

            bool cosmeticOnly = changeList.IsCosmeticOnly();
            if (!cosmeticOnly)
            {
                this.GetChart().Invalidate();
            }

            this.WorkArea.GetPropertiesView().Refresh();
            if (!cosmeticOnly)
            {
                this.WorkArea.InvalidateResults();
                this.WorkArea.UpdateState();
                if (this.WorkArea.GetDocument().AutoRun)
                {
                    AutoRunService.Run();
                }
            }
            else
            {
                this.RefreshContent();
            }
        }

        private void CopyDataToClipboard()
        {
            try
            {
                Dataset dataset = this.GetChart().Action.FirstOutput.Dataset;
                if (dataset == null || !dataset.FieldNames.Any())
                {
                    return;
                }

                if (dataset.Length * dataset.FieldNames.Length >= 100000)
                {
                    if (!MessageService.Confirm(ResourceStrings.Lookup(1419670565), null))
                    {
                        return;
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                Dictionary<string, Tuple<int, Column>> columns = new Dictionary<string, Tuple<int, Column>>();
                List<string> fieldNames = dataset.FieldNames.ToList();
                if (!this.GetChart().Categories[0].IsMissing)
                {
                    string mappedName = this.GetChart().Action.ColumnNameMapping[new Tuple<object, string>(this.GetChart().Categories[0], ResourceStrings.Lookup(1419672912))];
                    columns.Add(this.GetChart().Categories[0].ColumnName, new Tuple<int, Column>(fieldNames.IndexOf(mappedName), this.GetChart().SourceTable.Columns.FindByKey(this.GetChart().Categories[0].ColumnName)));
                }

                foreach (Series series in this.GetChart().Series)
                {
                    if (!series.IsMissing && !columns.ContainsKey(series.ColumnName))
                    {
                        string seriesMappedName = this.GetChart().Action.ColumnNameMapping[new Tuple<object, string>(series, ResourceStrings.Lookup(1419672912))];
                        columns.Add(series.ColumnName, new Tuple<int, Column>(fieldNames.IndexOf(seriesMappedName), this.GetChart().SourceTable.Columns.FindByKey(series.ColumnName)));
                    }
                }

                StringBuilder builder = new StringBuilder();
                int index = 0;
                foreach (KeyValuePair<string, Tuple<int, Column>> column in columns)
                {
                    builder.Append(column.Key);
                    if (++index < columns.Count)
                    {
                        builder.Append('\t');
                    }
                }

                for (int rowIndex = 0; rowIndex <= dataset.Length - 1; rowIndex = rowIndex + 1)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(ResourceStrings.Lookup(1419672697));
                    }

                    index = 0;
                    foreach (KeyValuePair<string, Tuple<int, Column>> column in columns)
                    {
                        string cellText = ContractsUtil.GetCellText(dataset.RefCell(column.Value.Item1, rowIndex), column.Value.Item2.Format, null);
                        cellText = cellText.Replace(ResourceStrings.Lookup(1419645050), ResourceStrings.Lookup(1419644930));
                        builder.Append(cellText);
                        if (++index < columns.Count)
                        {
                            builder.Append('\t');
                        }
                    }
                }

                string text = builder.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    ClipboardHelper.CopyText(text);
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null);
                MessageService.ShowError(ResourceStrings.Lookup(1419684306) + ex.Message, null);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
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
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419684226), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                {
                    this.SelectionBorder = (Border)target;
                    return;
                }

                case 2:
                {
                    this.ChartView = (ChartTitleView)target;
                    return;
                }

                case 3:
                {
                    this.GoToActionMenuItem = (MenuItem)target;
                    this.GoToActionMenuItem.Click += this.OnGoToActionClick;
                    return;
                }

                case 4:
                {
                    this.CopyDataMenuItem = (MenuItem)target;
                    this.CopyDataMenuItem.Click += this.OnCopyDataClick;
                    return;
                }

                case 5:
                {
                    this.ActionMenuItem = (MenuItem)target;
                    this.ActionMenuItem.Click += this.OnActionClick;
                    return;
                }

                case 6:
                {
                    this.ChartOptionsMenuItem = (MenuItem)target;
                    this.ChartOptionsMenuItem.Click += this.OnChartOptionsClick;
                    return;
                }

                case 7:
                {
                    this.DuplicateTabMenuItem = (MenuItem)target;
                    this.DuplicateTabMenuItem.Click += this.OnDuplicateTabClick;
                    return;
                }

                case 8:
                {
                    this.DetachMenuItem = (MenuItem)target;
                    this.DetachMenuItem.Click += delegate(object _, RoutedEventArgs _)
                    {
                        this.WorkArea.DetachSelected();
                    };
                    return;
                }

                case 9:
                {
                    this.TitleDockPanel = (DockPanel)target;
                    return;
                }

                case 10:
                {
                    this.HeaderControl = (ChartLegendControl)target;
                    return;
                }

                case 11:
                {
                    this.ContentView = (ScrollingSelector)target;
                    return;
                }

                default:
                {
                    this.contentLoaded = true;
                    return;
                }
            }
        }
    }
}
