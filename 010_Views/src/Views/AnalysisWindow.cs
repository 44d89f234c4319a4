namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    internal sealed class AnalysisWindow : ToggleToolBar, IComponentConnector
    {
        private CatalogBrowserPanel _viewModel;

        internal IconLabel PrimaryToggle;
        internal System.Windows.Shapes.Rectangle PrimaryOverlay;
        internal IconLabel SecondaryToggle;
        internal FacetMenuHost ItemsList;
        internal IconLabel ReloadButton;
        internal IconLabel ClearButton;
        internal IconLabel ExportButton;
        internal IconLabel RunButton;
        internal IconLabel IdlePanel;
        internal IconLabel BusyPanel;
        internal IconLabel ResultPanel;
        internal ImageToggleButton2 GridModeToggle;
        internal ImageToggleButton2 ListModeToggle;
        internal IconLabel FilterButton;
        internal IconLabel ConfigureButton;
        internal IconLabel DetailsButton;
        internal IconLabel HelpButton;
        internal ListLayoutSelector SelectionMenuItem;

        private bool _contentLoaded;

        public ShortcutManager Commands = new ShortcutManager(false);

        public AnalysisWindow()
        {
            InitializeComponent();
        }

        private void AnalysisWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateCommands();
            ToolTipHelper.AttachTooltips(this, Commands);
            Commands.NotifyShortcut(ResourceStrings.ResolveString(548581793), GetViewModel().GetListLayout());
            UpdateState();
        }

        private void AnalysisWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Commands.Clear3();
            ToolTipHelper.DetachTooltips(this);
        }

        private void PopulateCommands()
        {
            Commands.Reset();
            Commands.Register(ResourceStrings.ResolveString(548496184), PrimaryToggle, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496173), SecondaryToggle, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496092), ItemsList, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548498969), ReloadButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548499048), ClearButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548663685), ExportButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496070), RunButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496121), IdlePanel, new KeyGesture(Key.F5));
            Commands.Register(ResourceStrings.ResolveString(548496104), BusyPanel, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548498953), ResultPanel, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496029), FilterButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548474254), ConfigureButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496009), DetailsButton, (KeyGesture)null);
            Commands.Register(ResourceStrings.ResolveString(548496053), HelpButton, (KeyGesture)null);
            Commands.Register(new ReportContainerEditor(ResourceStrings.ResolveString(548581793), SelectionMenuItem));
            Commands.Register(new CheckBoxGroupBinder(ResourceStrings.ResolveString(548496039), GridModeToggle));
            Commands.Register(new CheckBoxGroupBinder(ResourceStrings.ResolveString(548495956), ListModeToggle));
            Commands.SetHostElement(Morph.Global.MainWindow);
            Commands.AddDiagramRequestedHandler(new CanExecuteHandler(OnCanExecute));
            Commands.AddTriggeredHandler(new CommandExecutedHandler((sender, args) =>
            {
                string name = args.GetName();
                if (name == null)
                    return;

                if (name == ResourceStrings.ResolveString(548496173))
                    GetViewModel().GroupItems();
                else if (name == ResourceStrings.ResolveString(548498969))
                    GetViewModel().OpenOrImport();
                else if (name == ResourceStrings.ResolveString(548499048))
                    GetViewModel().OpenResultView();
                else if (name == ResourceStrings.ResolveString(548663685))
                    GetViewModel().CommitEdits();
                else if (name == ResourceStrings.ResolveString(548496070))
                    GetViewModel().EditCatalogItemAsync();
                else if (name == ResourceStrings.ResolveString(548496121))
                    GetViewModel().CloseSelectedTab();
                else if (name == ResourceStrings.ResolveString(548496104))
                    GetViewModel().ToggleTabRun();
                else if (name == ResourceStrings.ResolveString(548498953))
                    GetViewModel().ReloadItems();
                else if (name == ResourceStrings.ResolveString(548496029))
                    GetViewModel().ClearFilter();
                else if (name == ResourceStrings.ResolveString(548474254))
                    GetViewModel().RefreshSelectedTab();
                else if (name == ResourceStrings.ResolveString(548496053))
                    GetViewModel().ShowGoToRowDialog();
                else if (name == ResourceStrings.ResolveString(548581793))
                    GetViewModel().SetListLayout((FontSizeSetting)args.GetValue());
                else if (name == ResourceStrings.ResolveString(548496039))
                    SetGridVisible((bool)args.GetValue());
                else if (name == ResourceStrings.ResolveString(548495956))
                    SetListVisible((bool)args.GetValue());
            }));
            RefreshCommands();
        }

        public void RefreshCommands()
        {
            Commands.RequestAll();
        }

        private void OnCanExecute(object sender, StatusEventArgs args)
        {
            string name = args.GetMessage();
            if (name == null)
                return;

            if (name == ResourceStrings.ResolveString(548496184))
                args.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548496173))
                args.SetIsHandled(CanGroup());
            else if (name == ResourceStrings.ResolveString(548496092))
                args.SetIsHandled(CanShowCommands());
            else if (name == ResourceStrings.ResolveString(548498969))
                args.SetIsHandled(CanOpen());
            else if (name == ResourceStrings.ResolveString(548499048))
                args.SetIsHandled(CanOpenResult());
            else if (name == ResourceStrings.ResolveString(548663685))
                args.SetIsHandled(CanCommit());
            else if (name == ResourceStrings.ResolveString(548496070))
                args.SetIsHandled(CanEdit());
            else if (name == ResourceStrings.ResolveString(548496121))
                args.SetIsHandled(CanCloseTab());
            else if (name == ResourceStrings.ResolveString(548496104))
                args.SetIsHandled(CanToggleRun());
            else if (name == ResourceStrings.ResolveString(548498953))
                args.SetIsHandled(CanReload());
            else if (name == ResourceStrings.ResolveString(548496029))
                args.SetIsHandled(CanClearFilter());
            else if (name == ResourceStrings.ResolveString(548474254))
                args.SetIsHandled(CanRefreshTab());
            else if (name == ResourceStrings.ResolveString(548496009))
                args.SetIsHandled(CanShowDetails());
            else if (name == ResourceStrings.ResolveString(548496053))
                args.SetIsHandled(CanGoToRow());
            else if (name == ResourceStrings.ResolveString(548581793))
                args.SetIsHandled(CanChangeListLayout());
            else if (name == ResourceStrings.ResolveString(548496039) || name == ResourceStrings.ResolveString(548495956))
                args.SetIsHandled(CanChangeLayoutMode());
        }

        private void OnDataRefreshed(object sender, EventArgs e)
        {
            RefreshCommands();
            UpdateState();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            GetViewModel()?.BuildCommandMenu(ItemsList.Menu.Items);
        }

        private void OnTabRefreshed(object sender, ObjectEventArgs<AnalysisTab> e)
        {
            UpdateState();
        }

        private bool IsBusy()
        {
            return GetViewModel().IsTabBusy() || GetViewModel().IsTabEditing() || GetViewModel().IsTabPaused();
        }

        private bool CanGroup()
        {
            return !IsBusy() && GetViewModel().CanGroupItems();
        }

        private bool CanShowCommands()
        {
            return !IsBusy() && GetViewModel().HasGeneralCommands();
        }

        private bool CanOpen()
        {
            return !IsBusy() && GetViewModel().CanOpenOrImport();
        }

        private bool CanOpenResult()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private bool CanCommit()
        {
            return !IsBusy() && GetViewModel().CanCommitEdits();
        }

        private bool CanEdit()
        {
            return !IsBusy() && GetViewModel().GetSelectedCatalogItem() != null;
        }

        private bool CanCloseTab()
        {
            return !IsBusy() && GetViewModel().CanOpenSelection();
        }

        private bool CanToggleRun()
        {
            return GetViewModel().IsTabBusy() || GetViewModel().IsTabEditing();
        }

        private bool CanReload()
        {
            return !IsBusy() && GetViewModel().GetSelectedTab() != null;
        }

        private bool CanClearFilter()
        {
            return !IsBusy() && GetViewModel().HasActiveFilter();
        }

        private bool CanRefreshTab()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private bool CanShowDetails()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private bool CanGoToRow()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private bool CanChangeListLayout()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private bool CanChangeLayoutMode()
        {
            return !IsBusy() && GetViewModel().HasSelectedDataset();
        }

        private void UpdateState()
        {
            WpfUtil.SetVisibility(!IsBusy(), new UIElement[] { IdlePanel });
            WpfUtil.SetVisibility(CanToggleRun(), new UIElement[] { BusyPanel });
            Commands.NotifyShortcut(ResourceStrings.ResolveString(548496039), HelperUtil.IsOneOf(GetViewModel().GetLayoutMode(), new object[] { AnalysisViewLayoutMode.Both, AnalysisViewLayoutMode.Grid }));
            Commands.NotifyShortcut(ResourceStrings.ResolveString(548495956), HelperUtil.IsOneOf(GetViewModel().GetLayoutMode(), new object[] { AnalysisViewLayoutMode.Both, AnalysisViewLayoutMode.List }));
        }

        public void ReapplyBindings()
        {
            GetViewModel()?.BuildCommandMenu(ItemsList.Menu.Items);
            if (Commands.IsEmpty())
                PopulateCommands();
            else
                RefreshCommands();
            UpdateState();
        }

        private async void SetGridVisible(bool enabled)
        {
            if (enabled)
            {
                GetViewModel().SetLayoutMode(ListModeToggle.IsChecked.Value ? AnalysisViewLayoutMode.Both : AnalysisViewLayoutMode.Grid);
            }
            else
            {
                GetViewModel().SetLayoutMode(ListModeToggle.IsChecked.Value ? AnalysisViewLayoutMode.List : AnalysisViewLayoutMode.None);
            }
        }

        private async void SetListVisible(bool enabled)
        {
            if (enabled)
            {
                GetViewModel().SetLayoutMode(GridModeToggle.IsChecked.Value ? AnalysisViewLayoutMode.Both : AnalysisViewLayoutMode.List);
            }
            else
            {
                GetViewModel().SetLayoutMode(GridModeToggle.IsChecked.Value ? AnalysisViewLayoutMode.Grid : AnalysisViewLayoutMode.None);
            }
        }

        public CatalogBrowserPanel GetViewModel()
        {
            return _viewModel;
        }

        public void SetViewModel(CatalogBrowserPanel viewModel)
        {
            if (_viewModel != null)
            {
                _viewModel.DataRefreshed -= new EventHandler(OnDataRefreshed);
                _viewModel.RemoveSelectionChangedHandler(new EventHandler(OnSelectionChanged));
                _viewModel.RemoveTabRefreshHandler(new ObjectEventHandler<AnalysisTab>(OnTabRefreshed));
            }
            _viewModel = viewModel;
            if (_viewModel != null)
            {
                _viewModel.DataRefreshed += new EventHandler(OnDataRefreshed);
                _viewModel.AddSelectionChangedHandler(new EventHandler(OnSelectionChanged));
                _viewModel.AddTabRefreshHandler(new ObjectEventHandler<AnalysisTab>(OnTabRefreshed));
            }
        }

        public void ShowResults()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { PrimaryToggle, PrimaryOverlay });
            WpfUtil.SetVisibility(false, new UIElement[] { ResultPanel });
        }

        public void ShowPlaceholder()
        {
            WpfUtil.SetVisibility(false, new UIElement[] { PrimaryToggle, PrimaryOverlay });
            WpfUtil.SetVisibility(true, new UIElement[] { ResultPanel });
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            var uri = new Uri(
                ResourceStrings.ResolveString(548495937),
                UriKind.Relative
            );
            Application.LoadComponent(
                this,
                uri
            );
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.PrimaryToggle = (IconLabel)target;
                    break;
                case 2:
                    this.PrimaryOverlay = (System.Windows.Shapes.Rectangle)target;
                    break;
                case 3:
                    this.SecondaryToggle = (IconLabel)target;
                    break;
                case 4:
                    this.ItemsList = (FacetMenuHost)target;
                    break;
                case 5:
                    this.ReloadButton = (IconLabel)target;
                    break;
                case 6:
                    this.ClearButton = (IconLabel)target;
                    break;
                case 7:
                    this.ExportButton = (IconLabel)target;
                    break;
                case 8:
                    this.RunButton = (IconLabel)target;
                    break;
                case 9:
                    this.IdlePanel = (IconLabel)target;
                    break;
                case 10:
                    this.BusyPanel = (IconLabel)target;
                    break;
                case 11:
                    this.ResultPanel = (IconLabel)target;
                    break;
                case 12:
                    this.GridModeToggle = (ImageToggleButton2)target;
                    break;
                case 13:
                    this.ListModeToggle = (ImageToggleButton2)target;
                    break;
                case 14:
                    this.FilterButton = (IconLabel)target;
                    break;
                case 15:
                    this.ConfigureButton = (IconLabel)target;
                    break;
                case 16:
                    this.DetailsButton = (IconLabel)target;
                    break;
                case 17:
                    this.HelpButton = (IconLabel)target;
                    break;
                case 18:
                    this.SelectionMenuItem = (ListLayoutSelector)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
