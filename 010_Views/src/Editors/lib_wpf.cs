namespace Editors
{
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Reflection;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;

    internal sealed class FixedWidthDatasetView : UserControl, IComponentConnector
    {
        private Morph.FSContracts.Dataset dataset;
        internal SpaceSelectButton InsertButton;
        internal SpaceSelectButton DeleteButton;
        internal SpaceSelectButton ClearButton;
        internal FixedWidthModel viewModel;
        internal GridSplitter splitter;
        internal ColumnDataGrid grid;
        private bool contentLoaded;

        public FixedWidthDatasetView()
        {
            this.InitializeComponent();
            this.grid.gud(new Func<int, int, Tuple<string, TextAlignment, Brush, Brush>>(this.GetCellInfo));
        }

        public FixedWidthColumnCollection Columns
        {
            get
            {
                return this.viewModel.Columns;
            }
            set
            {
                if (this.viewModel.Columns != null)
                {
                    ((ObservableCollection<FixedWidthColumn>) this.viewModel.Columns).CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnColumnsChanged);
                    this.viewModel.Columns.PropertyChanged -= new PropertyChangedEventHandler(this.OnColumnPropertyChanged);
                }
                this.viewModel.Columns = value;
                ((ObservableCollection<FixedWidthColumn>) this.viewModel.Columns).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnColumnsChanged);
                this.viewModel.Columns.PropertyChanged += new PropertyChangedEventHandler(this.OnColumnPropertyChanged);
                this.UpdateButtons();
            }
        }

        public int GetSelectedIndex()
        {
            return this.viewModel.diu();
        }

        public void SelectIndex(int index)
        {
            this.viewModel.dis(index);
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            this.UpdateButtons();
        }

        private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.UpdateButtons();
        }

        private void OnViewModelChanged(object sender, EventArgs args)
        {
            this.UpdateButtons();
        }

        public void ResetColumns()
        {
            this.viewModel.dis();
            this.grid.gud(true, true);
            this.UpdateButtons();
        }

        public void ClearColumns()
        {
            this.viewModel.dit();
            this.UpdateButtons();
        }

        private void UpdateButtons()
        {
            this.InsertButton.IsEnabled = this.viewModel.jem();
            this.DeleteButton.IsEnabled = this.viewModel.jeo();
            this.ClearButton.IsEnabled = this.viewModel.jeq();
        }

        private void InsertButton_Click(object sender, RoutedEventArgs args)
        {
            this.viewModel.jep();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs args)
        {
            this.viewModel.div();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs args)
        {
            this.viewModel.diw();
        }

        private Tuple<string, TextAlignment, Brush, Brush> GetCellInfo(int row, int column)
        {
            return ConversionHelper.cil(this.dataset, row, column, null, null);
        }

        public void LoadDataset(string text, Morph.FSContracts.Dataset data)
        {
            try
            {
                this.UpdateLayout();
                this.viewModel.dit(text);
                this.dataset = data;
                this.grid.Columns.Clear();
                if (this.dataset != null)
                {
                    foreach (string str in this.dataset.FieldNames)
                    {
                        this.grid.Columns.Add(new Morph.Controls.DataGridColumn { Name = str });
                    }
                    this.grid.gug(this.dataset.Length);
                }
                else
                {
                    this.grid.gug(0);
                }
                for (int i = 0; i <= (this.grid.Columns.Count - 1); i++)
                {
                    if (i > (this.Columns.Count - 1))
                    {
                        int num2 = this.viewModel.jel() - this.viewModel.jen();
                        if (num2 > 0)
                        {
                            this.grid.Columns[i].Width = (int) (num2 * 6.5);
                        }
                    }
                    else
                    {
                        this.grid.Columns[i].Width = (int) (this.Columns[i].Width * 6.5);
                    }
                    if (this.grid.Columns[i].Width < 0x19)
                    {
                        this.grid.Columns[i].Width = 0x19;
                    }
                }
                this.grid.gud(true);
                this.UpdateButtons();
            }
            catch (Exception exception)
            {
                this.SetHeader(ResourceStrings.ade(-272408927) + exception.Message);
            }
        }

        public void SetHeader(string text)
        {
            this.viewModel.dis(text);
            this.grid.gud(true, true);
            this.UpdateButtons();
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceStrings.ade(-272416037), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.InsertButton = (SpaceSelectButton) target;
                    return;

                case 2:
                    this.DeleteButton = (SpaceSelectButton) target;
                    return;

                case 3:
                    this.ClearButton = (SpaceSelectButton) target;
                    return;

                case 4:
                    this.viewModel = (FixedWidthModel) target;
                    return;

                case 5:
                    this.splitter = (GridSplitter) target;
                    return;

                case 6:
                    this.grid = (ColumnDataGrid) target;
                    return;
            }
            this.contentLoaded = true;
        }
    }

    internal sealed class ParameterEditor : UserControl
    {
        private DropDownSelector typeSelector;
        private TextBox textBox;
        private ExpressionEditor expressionEditor;
        private PathTextBox pathTextBox;
        private NumericBox numericBox;
        private DateSelector dateSelector;
        private IParameter parameter;

        public ParameterEditor()
        {
            Grid grid = new Grid();
            base.Content = grid;
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.typeSelector = new DropDownSelector { Width = 24.0, Height = 24.0, Margin = new Thickness(0.0), ToolTip = ResourceStrings.ade(-272381410) };
            this.typeSelector.AddItem(ResourceStrings.ade(-272381390));
            this.typeSelector.AddItem(ResourceStrings.ade(-272431679));
            this.typeSelector.AddItem(ResourceStrings.ade(-272425538));
            this.typeSelector.AddItem(ResourceStrings.ade(-272427018));
            this.typeSelector.RefreshItems();
            this.typeSelector.AddItem(ResourceStrings.ade(-272381393));
            this.typeSelector.DropDownClosed += new EventHandler(this.OnTypeSelectorClosed);
            WpfUtil.AddToGrid(this.typeSelector, grid, 1, 0, 1, 1);
            this.textBox = new TextBox { Height = 23.0, Margin = new Thickness(0.0), Style = (Style) base.FindResource(ResourceStrings.ade(-272422835)) };
            this.textBox.TextChanged += new TextChangedEventHandler(this.OnTextChanged);
            WpfUtil.AddToGrid(this.textBox, grid, 0, 0, 1, 1);
            this.expressionEditor = new ExpressionEditor { Height = 23.0, Margin = new Thickness(0.0), l1lilliIililI = ParameterEditMode.EditParameters };
            this.expressionEditor.ii1i1i1IIlll += new EventHandler(this.OnExpressionChanged);
            WpfUtil.AddToGrid(this.expressionEditor, grid, 0, 0, 1, 1);
            PathTextBox pathBox = new PathTextBox { Height = 23.0, Margin = new Thickness(0.0) };
            pathBox.SetProject(!WpfUtil.IsDesignMode() ? AppActions.iij() : null);
            this.pathTextBox = pathBox;
            this.pathTextBox.TextChanged += new TextChangedEventHandler(this.OnPathChanged);
            WpfUtil.AddToGrid(this.pathTextBox, grid, 0, 0, 1, 1);
            this.numericBox = new NumericBox { Height = 23.0, Margin = new Thickness(0.0) };
            this.numericBox.TextChanged += new TextChangedEventHandler(this.OnNumberChanged);
            WpfUtil.AddToGrid(this.numericBox, grid, 0, 0, 1, 1);
            this.dateSelector = new DateSelector { Height = 23.0 };
            this.dateSelector.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(this.OnDateChanged);
            WpfUtil.AddToGrid(this.dateSelector, grid, 0, 0, 1, 1);
        }

        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(ResourceStrings.ade(-272422897), typeof(IParameter), typeof(ParameterEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ParameterEditor.OnParameterPropertyChanged)));

        public event EventHandler ValueChanged;

        public event EventHandler TypeChanged;

        private void OnTypeSelectorClosed(object sender, EventArgs args)
        {
            if (this.parameter == null)
            {
                return;
            }
            this.parameter.Type = (ParameterType) this.typeSelector.SelectedIndex;
            this.ShowEditorForType();
            this.OnTypeChanged(EventArgs.Empty);
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            this.UpdateParameterValue();
            this.OnValueChanged(args);
        }

        private void OnExpressionChanged(object sender, EventArgs args)
        {
            this.UpdateParameterValue();
            this.OnValueChanged(args);
        }

        private void OnPathChanged(object sender, EventArgs args)
        {
            this.UpdateParameterValue();
            this.OnValueChanged(args);
        }

        private void OnNumberChanged(object sender, EventArgs args)
        {
            this.UpdateParameterValue();
            this.OnValueChanged(args);
        }

        private void OnDateChanged(object sender, SelectionChangedEventArgs args)
        {
            this.UpdateParameterValue();
            this.OnValueChanged(args);
        }

        private void UpdateParameterValue()
        {
            if (this.parameter != null)
            {
                switch (this.parameter.Type)
                {
                    case ParameterType.Text:
                        this.parameter.Value = this.textBox.Text;
                        return;

                    case ParameterType.FilePath:
                        this.parameter.Value = this.pathTextBox.GetTrimmedText();
                        return;

                    case ParameterType.Numeric:
                        this.parameter.Value = this.numericBox.cvf();
                        return;

                    case ParameterType.Date:
                        this.parameter.Value = Morph.CSContracts.Parameters.Parameter.FormatDateValue(this.dateSelector.SelectedDate);
                        return;

                    case ParameterType.Expression:
                        this.parameter.Value = this.expressionEditor.Expression;
                        return;
                }
            }
        }

        private void ShowEditorForType()
        {
            switch (this.parameter.Type)
            {
                case ParameterType.Text:
                    WpfUtil.SetVisibility(true, new UIElement[] { this.textBox });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.expressionEditor, this.pathTextBox, this.numericBox, this.dateSelector });
                    this.textBox.Text = this.parameter.Value;
                    return;

                case ParameterType.FilePath:
                    WpfUtil.SetVisibility(true, new UIElement[] { this.pathTextBox });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.textBox, this.numericBox, this.expressionEditor, this.dateSelector });
                    this.pathTextBox.SetText(this.parameter.Value);
                    return;

                case ParameterType.Numeric:
                    WpfUtil.SetVisibility(true, new UIElement[] { this.numericBox });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.textBox, this.pathTextBox, this.expressionEditor, this.dateSelector });
                    this.numericBox.cvf(this.parameter.Value);
                    return;

                case ParameterType.Date:
                    WpfUtil.SetVisibility(true, new UIElement[] { this.dateSelector });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.textBox, this.expressionEditor, this.pathTextBox, this.numericBox });
                    this.dateSelector.SelectedDate = Morph.CSContracts.Parameters.Parameter.GetDateValue(this.parameter);
                    return;

                case ParameterType.Expression:
                    WpfUtil.SetVisibility(true, new UIElement[] { this.expressionEditor });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.textBox, this.pathTextBox, this.numericBox, this.dateSelector });
                    this.expressionEditor.Expression = this.parameter.Value;
                    return;
            }
        }

        public IEnumerable<Morph.CSContracts.Parameters.Parameter> GetExpressionParameters()
        {
            return this.expressionEditor.jec();
        }

        public void SetExpressionParameters(IEnumerable<Morph.CSContracts.Parameters.Parameter> parameters)
        {
            this.expressionEditor.dhr(parameters);
        }

        public bool IsValid()
        {
            return ((this.parameter.Type != ParameterType.Date) || this.dateSelector.ano(true));
        }

        private static void OnParameterPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ((ParameterEditor) target).SetParameter((IParameter) args.NewValue);
        }

        public IParameter Parameter
        {
            get
            {
                return (IParameter) base.GetValue(ParameterProperty);
            }
            set
            {
                base.SetValue(ParameterProperty, value);
            }
        }

        public IParameter RefreshParameter()
        {
            this.parameter.Type = (ParameterType) this.typeSelector.SelectedIndex;
            this.UpdateParameterValue();
            return this.parameter;
        }

        public void SetParameter(IParameter value)
        {
            this.parameter = value;
            if (this.parameter != null)
            {
                this.typeSelector.SelectedIndex = (int) this.parameter.Type;
                this.ShowEditorForType();
            }
            else
            {
                this.typeSelector.SelectedIndex = 0;
                WpfUtil.SetVisibility(false, new UIElement[] { this.textBox, this.expressionEditor, this.pathTextBox, this.numericBox, this.dateSelector });
            }
        }

        private void OnValueChanged(EventArgs args)
        {
            EventHandler handler = this.ValueChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnTypeChanged(EventArgs args)
        {
            EventHandler handler = this.TypeChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    internal sealed class DeleteAllFolderPage : CommandEditorBase, IComponentConnector
    {
        internal TypifiedFolderPathControl folderPathControl;
        private bool contentLoaded;

        public DeleteAllFolderPage()
        {
            this.InitializeComponent();
        }

        public FileCommandDeleteAll GetCommand()
        {
            return (FileCommandDeleteAll) this.bix();
        }

        public override void SaveValues()
        {
            this.GetCommand().FolderPath = this.GetFolderPath();
        }

        public override void LoadValues()
        {
            this.SetFolderPath(this.GetCommand().FolderPath.Clone());
        }

        public override void RecordChanges(DifferenceSink changes)
        {
            if (!this.GetFolderPath().Equals(this.GetCommand().FolderPath))
            {
                changes.bgv(this.GetCommand(), ResourceStrings.ade(-272425587), this.GetCommand().FolderPath, this.GetFolderPath());
            }
        }

        public override bool ValidateValues()
        {
            return (this.folderPathControl.Validate(ResourceStrings.ade(-272425538)) && true);
        }

        private TypifiedPath GetFolderPath()
        {
            return this.folderPathControl.TypifiedPath;
        }

        private void SetFolderPath(TypifiedPath path)
        {
            this.folderPathControl.TypifiedPath = path;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceStrings.ade(-272425560), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                this.folderPathControl = (TypifiedFolderPathControl) target;
            }
            else
            {
                this.contentLoaded = true;
            }
        }
    }

    internal class GroupedComboBox : ComboBox
    {
        private string textMemberPath;
        private string imageMemberPath;
        private int textPadding;
        private int headerPadding;

        public string GetTextMemberPath()
        {
            return this.textMemberPath;
        }

        public void SetTextMemberPath(string value)
        {
            this.textMemberPath = value;
        }

        public string GetImageMemberPath()
        {
            return this.imageMemberPath;
        }

        public void SetImageMemberPath(string value)
        {
            this.imageMemberPath = value;
        }

        public int GetTextPadding()
        {
            return this.textPadding;
        }

        public void SetTextPadding(int value)
        {
            this.textPadding = value;
        }

        public int GetHeaderPadding()
        {
            return this.headerPadding;
        }

        public void SetHeaderPadding(int value)
        {
            this.headerPadding = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            base.Style = (Style) base.FindResource(ResourceStrings.ade(-272426058));
            base.ItemsPanel = (ItemsPanelTemplate) base.FindResource(ResourceStrings.ade(-272426065));
            this.ApplyItemTemplate();
        }

        public bool ValidateSelection(string fieldName, Action onInvalid)
        {
            if (base.IsEditable && !string.IsNullOrWhiteSpace(base.Text))
            {
                return true;
            }
            if (((base.SelectedIndex == -1) || (base.SelectedValue == null)) || (base.SelectedValue.ToString() == string.Empty))
            {
                if (onInvalid != null)
                {
                    onInvalid();
                }
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(string.Format(ResourceStrings.ade(-272422878), fieldName), null);
                return false;
            }
            return true;
        }

        public FrameworkElementFactory CreateTextElement(string path, bool bold, int padding)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(FrameworkElement.NameProperty, ResourceStrings.ade(-272426417));
            if (bold)
            {
                factory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            }
            factory.SetValue(TextBlock.PaddingProperty, new Thickness((double) padding));
            Binding binding = new Binding(path);
            factory.SetBinding(TextBlock.TextProperty, binding);
            return factory;
        }

        public void AddGrouping(string propertyName)
        {
            WpfUtil.AddGroupingToItemsControl(this, propertyName);
            base.GroupStyle.Add(this.CreateGroupStyle());
        }

        protected void ApplyItemTemplate()
        {
            DataTemplate template2 = new DataTemplate();
            FrameworkElementFactory factory = this.CreateItemFactory();
            template2.VisualTree = factory;
            base.ItemTemplate = template2;
        }

        public void RemoveGrouping()
        {
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            base.GroupStyle.Clear();
        }

        public GroupStyle CreateGroupStyle()
        {
            GroupStyle style1 = new GroupStyle();
            DataTemplate template2 = new DataTemplate();
            FrameworkElementFactory factory = this.CreateTextElement(ResourceStrings.ade(-272417074), true, 1);
            template2.VisualTree = factory;
            style1.HeaderTemplate = template2;
            return style1;
        }

        public void SetItemsFromList(string list)
        {
            string[] strArray = list.Split(new char[] { ';' });
            base.ItemsSource = strArray;
        }

        private FrameworkElementFactory CreateItemFactory()
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            if (!string.IsNullOrEmpty(this.GetImageMemberPath()))
            {
                FrameworkElementFactory factory2 = new FrameworkElementFactory(typeof(Image));
                factory2.SetBinding(Image.SourceProperty, new Binding(this.GetImageMemberPath()));
                factory.AppendChild(factory2);
            }
            factory.AppendChild(this.CreateTextElement(this.GetTextMemberPath(), false, 0));
            return factory;
        }
    }
}
