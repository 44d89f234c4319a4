namespace Editors {
    internal sealed class TaskRefreshDialog : 
    TaskRefreshBase, 
    System.Windows.Markup.IComponentConnector {
        
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        
        internal TaskSelectionModel SelectionModel;
        
        internal QueryBuilderView Indicator;
        
        internal ChartTypeList StatusLabel;
        
        private bool _contentLoaded;
        
        public TaskRefreshDialog() {
            this.InitializeComponent();
        }
        
        public Morph.CSContracts.Commands.TableauCommandRefresh GetRefreshCommand() {
            return ((Morph.CSContracts.Commands.TableauCommandRefresh)((object)this.iew()));
        }
        
        public override void Refresh() {
            this.LoadTasks();
        }
        
        public override void RecordChanges(DifferenceSink changes) {
            if (((this.GetSelectedTask() != null) 
                        && (false == this.GetSelectedTask().Equals(this.GetRefreshCommand().Task)))) {
                changes.bgv(this.GetRefreshCommand(), "Task", this.GetRefreshCommand().Task, this.GetSelectedTask());
            }
        }
        
        public override void ApplySelectedTask() {
            this.GetRefreshCommand().Task = this.GetSelectedTask();
        }
        
        public override bool Validate() {
            if ((false == ((ListBase<Morph.CSContracts.Commands.TableauTask>)(this.SelectionModel)).aym("Task", null))) {
                return false;
            }
            return true;
        }
        
        public override void Dispose() {
            this.CancelLoading();
        }
        
        private void Configure() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility((false == string.IsNullOrEmpty(((IconLabel)(this.StatusLabel)).Text)), new System.Windows.UIElement[] { this.StatusLabel });
            this.iex().fnd();
        }
        
        private void OnBeforeLoad() {
            this.cancellationTokenSource = new System.Threading.CancellationTokenSource();
            this.Indicator.igq();
            this.StatusLabel.Text = string.Empty;
            this.Configure();
        }
        
        private void OnAfterLoad() {
            this.Indicator.adv();
            this.Configure();
        }
        
        private void CancelLoading() {
            if ((this.cancellationTokenSource != null)) {
                this.cancellationTokenSource.Cancel();
            }
        }
        
        public Morph.CSContracts.Commands.TableauTask GetSelectedTask() {
            return this.SelectionModel.imt();
        }
        
        private void l1lilliIililI(object sender, System.Windows.RoutedEventArgs e) {
            this.LoadTasks();
        }
        
        private void ShowCurrentTask() {
            Morph.CSContracts.Commands.TableauTask value = this.GetSelectedTask();
            if ((value == null)) {
                value = this.GetRefreshCommand().Task;
            }
            if (((value != null) 
                        && (false == string.IsNullOrEmpty(value.Name)))) {
                this.SelectionModel.hms(new System.Collections.Generic.List<Morph.CSContracts.Commands.TableauTask>() {
                            value}, value);
            }
            else {
                this.SelectionModel.hms(new System.Collections.Generic.List<Morph.CSContracts.Commands.TableauTask>(), null);
            }
        }
        
        private async void LoadTasks() {
            this.CancelLoading();
            this.ShowCurrentTask();
            if ((this.uw() == null)) {
                return;
            }
            System.Threading.CancellationTokenSource loadTokenSource = null;
            try {
                this.OnBeforeLoad();
                loadTokenSource = this.cancellationTokenSource;
                Morph.DataDrivers.Tableau.TableauServerMetadataDriver driver = await Morph.DataDrivers.Tableau.TableauServerMetadataDriver.ResolveVersionAndCreateAsync(this.uw(), loadTokenSource.Token);
                System.Collections.Generic.List<Morph.CSContracts.Commands.TableauTask> tasks = await driver.GetExtractRefreshTasksAsync(loadTokenSource.Token);
                loadTokenSource.Token.ThrowIfCancellationRequested();
                Morph.CSContracts.Commands.TableauTask selectedTask = null;
                Morph.CSContracts.Commands.TableauTask currentTask = this.GetSelectedTask() ?? this.GetRefreshCommand().Task;
                if (((currentTask != null) 
                            && (false == string.IsNullOrEmpty(currentTask.Name)))) {
                    selectedTask = System.Linq.Enumerable.SingleOrDefault(tasks, new System.Func<Morph.CSContracts.Commands.TableauTask, bool>(this.IsCurrentTask));
                }
                this.SelectionModel.hms(tasks, selectedTask);
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                this.StatusLabel.Text = ex.Message;
            }
            finally {
                if (((loadTokenSource == null) 
                            || (loadTokenSource == this.cancellationTokenSource))) {
                    this.OnAfterLoad();
                }
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/openquerywindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.SelectionModel = ((TaskSelectionModel)(target));
            return;
            case 2:
            this.Indicator = ((QueryBuilderView)(target));
            return;
            case 3:
            this.StatusLabel = ((ChartTypeList)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        private bool IsCurrentTask(Morph.CSContracts.Commands.TableauTask q) {
            return q.Equals(this.GetSelectedTask() ?? this.GetRefreshCommand().Task);
        }
    }
}

namespace Editors {
    internal sealed class DataConnectorsDialog : 
    DialogWindow, 
    System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.TabControl ConnectorTabs;
        
        internal System.Windows.Controls.TabItem LocalTab;
        
        internal System.Windows.Controls.Button BrowseButton;
        
        internal System.Windows.Controls.Button ChangePasswordButton;
        
        internal PathTextBox RepositoryPath;
        
        internal ConnectorsPanel LocalPanel;
        
        internal System.Windows.Controls.TabItem SharedTab;
        
        internal ConnectorsPanel SharedPanel;
        
        internal System.Windows.Controls.Button ResetButton;
        
        internal SpaceSelectButton ActionPanel;
        
        internal System.Windows.Controls.Button CloseButton;
        
        private bool _contentLoaded;
        
        public DataConnectorsDialog() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnDialogLoaded);
            this.LoadSettings();
        }
        
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource(ResourceStrings.ade(-272403211))));
        }
        
        protected override void OnClosed(System.EventArgs e) {
            this.SaveSettings();
            base.OnClosed(e);
        }
        
        private void OnDialogLoaded(object sender, System.EventArgs e) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            this.RefreshConnectors();
            this.UpdateActionPanel();
        }
        
        private void l1lilliIililI(object sender, System.EventArgs e) {
            this.UpdateActionPanel();
        }
        
        private void ii1i1i1IIlll(object sender, System.EventArgs e) {
            this.UpdateActionPanel();
        }
        
        private void I1iIil1Il1II(object sender, System.EventArgs e) {
            try
            {
                Morph.CSContracts.DataConnectors.DataConnectorRepository repository = new Morph.CSContracts.DataConnectors.DataConnectorRepository();
                repository.Open(this.RepositoryPath.GetTrimmedText());
               
                AppActions.alg(repository);           
                AppActions.iij().SharedDataConnectors = repository.GetDataConnectorCollection();              
                this.RefreshConnectors();
            }
            catch (System.Exception ex)
            {
                Morph.CSContracts.Util.MessageBoxUtil.ErrorMessageBox("Unable to load the file containing the shared data connectors: " + ex.Message, null);
            }
        }
        
        private void ChangePasswordButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.ChangePassword();
        }
        
        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.ChooseRepository();
        }
        
        private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            AppActions.alu();
        }
        
        private void l11iIIlIi1iI1(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.GetSelectedConnector() != null)) {
                this.Close();
                AppActions.alg(this.GetSelectedConnector().Name, this.IsLocalTabSelected());
                QueryEditorWindow.ShowQueryEditorWithText(this.GetSelectedConnector().Name, this.IsLocalTabSelected(), null);
            }
        }
        
        private void RefreshConnectors() {
            this.LocalPanel.RefreshConnectors();
            this.SharedPanel.RefreshConnectors();
        }
        
        private void UpdateActionPanel() {
            this.ActionPanel.IsEnabled = (this.GetSelectedConnector() is Morph.CSContracts.DataConnectors.DbDataConnectorBase);
        }
        
        private void ChooseRepository() {
            string fileName = NewConnectorDialog.PromptForConnectionName();
            if (string.IsNullOrEmpty(fileName)) {
                return;
            }
            this.SetRepositoryFileName(fileName);
            this.RefreshConnectors();
        }
        
        private void ChangePassword() {
            string passwordHash = string.Empty;
            string newPassword;
            try
            {
                passwordHash = AppActions.iim().GetPasswordHash();
            }
            catch (System.Exception ex)
            {
                Morph.CSContracts.Util.MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272393069) + ex.Message, null);
                return;
            }
            newPassword = TextPromptDialog.Prompt(ResourceStrings.ade(-272399534), true, passwordHash, true, null);
            if ((newPassword != null)) {
                try
                {
                    AppActions.iim().SetPassword(newPassword);
                }
                catch (System.Exception ex)
                {
                    Morph.CSContracts.Util.MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272399501) + ex.Message, null);
                }
            }
        }
        
        private Morph.CSContracts.DataConnectors.DataConnectorBase GetSelectedConnector() {
            if ((this.IsLocalTabSelected() == false)) {
                return (this.SharedPanel.SelectedConnector());
            }
            return (this.LocalPanel.SelectedConnector());
        }
        
        private string GetRepositoryFileName() {
            return (this.RepositoryPath.GetTrimmedText());
        }
        
        private void SetRepositoryFileName(string fileName) {
            this.RepositoryPath.SetText(fileName);
        }
        
        private bool IsLocalTabSelected() {
            return (this.ConnectorTabs.SelectedItem == this.LocalTab);
        }
        
        private void SelectLocalTab(bool local) {
            this.ConnectorTabs.SelectedItem = (local) ? (this.LocalTab) : (this.SharedTab);
        }
        
        private void LoadSettings() {
            WindowPlacement.car(this, AppActions.alg().DataConnectorsDialogLocationAndSize, false);
            this.SetRepositoryFileName(AppActions.alg().DataConnectorRepositoryFileName);
            this.SelectLocalTab(AppActions.alg().ShowSharedDataConnectors);
        }
        
        private void SaveSettings() {
            WindowPlacement.car(this, AppActions.alg().DataConnectorsDialogLocationAndSize);
            AppActions.alg().DataConnectorRepositoryFileName = this.GetRepositoryFileName();
            AppActions.alg().ShowSharedDataConnectors = this.IsLocalTabSelected();
        }
        
        public static void OpenDialog(System.Windows.Window mainWindow) {
            DataConnectorsDialog dialog = new DataConnectorsDialog();
            dialog.Owner = ((mainWindow == null) ? (AppActions.iif()) : (mainWindow));
            dialog.ShowDialog();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ade(-272399562), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ConnectorTabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 2:
            this.LocalTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 3:
            this.BrowseButton = ((System.Windows.Controls.Button)(target));
            this.BrowseButton.Click += new System.Windows.RoutedEventHandler(this.BrowseButton_Click);
            return;
            case 4:
            this.ChangePasswordButton = ((System.Windows.Controls.Button)(target));
            this.ChangePasswordButton.Click += new System.Windows.RoutedEventHandler(this.ChangePasswordButton_Click);
            return;
            case 5:
            this.RepositoryPath = ((PathTextBox)(target));
            return;
            case 6:
            this.LocalPanel = ((ConnectorsPanel)(target));
            return;
            case 7:
            this.SharedTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 8:
            this.SharedPanel = ((ConnectorsPanel)(target));
            return;
            case 9:
            this.ResetButton = ((System.Windows.Controls.Button)(target));
            this.ResetButton.Click += new System.Windows.RoutedEventHandler(this.ResetButton_Click);
            return;
            case 10:
            this.ActionPanel = ((SpaceSelectButton)(target));
            return;
            case 11:
            this.CloseButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace Editors {
    internal sealed partial class FilterDialog : 
    System.Windows.Window, 
    System.Windows.Markup.IComponentConnector {
        
        private Morph.CSContracts.MetaDataset objMetaDataset;
        
        private Morph.CSContracts.Table objTable;
        
        private string SavedExpression;
        
        private IFilterPanel ActiveFilterControl;
        
        private static FilterDialog FilterWindowInstance;
        
        internal ActionChooser Tabs;
        
        internal ColumnBindingControl ValuePanel;
        
        internal UniqueValuesPanel RangePanel;
        
        internal PatternFilterPanel PatternPanel;
        
        internal SpaceSelectButton ActionBar;
        
        internal System.Windows.Controls.Button CloseButton;
        
        private bool _contentLoaded;
        
        public FilterDialog() {
            this.InitializeComponent();
            this.Owner = AppActions.iif();
            this.LoadSettings();
            this.Tabs.fux(ResourceStrings.ade(-272379254), null, null, null, null);
            this.Tabs.fux(ResourceStrings.ade(-272379206), null, null, null, null);
            this.Tabs.fux(ResourceStrings.ade(-272404997), null, null, null, null);
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnFilterDialogLoaded);
        }
        
        private void OnFilterDialogLoaded(object sender, System.Windows.RoutedEventArgs e) {
            AppActions.iif().fkp();
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.ActivateLater));
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            this.SaveSettings();
            if ((this.ActiveFilterControl != null)) {
                this.ActiveFilterControl.OnClosed();
            }
            AppActions.iif().fkq();
            base.OnClosing(e);
        }
        
        protected override void OnClosed(System.EventArgs e) {
            base.OnClosed(e);
            AppActions.iif().Focus();
        }
        
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.Escape)) {
                this.Close();
            }
            base.OnKeyDown(e);
        }
        
        public void LoadFilter(Morph.CSContracts.Table pTable, Morph.CSContracts.MetaDataset objMetaDataset, string p_strExpression) {
            this.objMetaDataset = objMetaDataset;
            this.SavedExpression = p_strExpression;
            this.objTable = pTable;
            this.Tabs.fux(0);
        }
        
        private void ii1i1i1IIlll(object sender, System.EventArgs args) {
            if ((this.ActiveFilterControl != null)) {
                this.ActiveFilterControl.OnClosed();
            }
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Tabs.jti() == 0), new System.Windows.UIElement[] { this.ValuePanel });
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Tabs.jti() == 1), new System.Windows.UIElement[] { this.RangePanel });
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.Tabs.jti() == 2), new System.Windows.UIElement[] { this.PatternPanel });
            if ((this.Tabs.jti() == 0)) {
                this.ActiveFilterControl = this.ValuePanel;
            }
            else {
                if ((this.Tabs.jti() == 1)) {
                    this.ActiveFilterControl = this.RangePanel;
                }
                else {
                    this.ActiveFilterControl = this.PatternPanel;
                }
            }
            this.ActiveFilterControl.OnShow(this.objTable, this.objMetaDataset, this.SavedExpression);
        }
        
        private void l1lilliIililI(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.ActiveFilterControl == null)) {
                return;
            }
            if ((false == this.ActiveFilterControl.IsValid())) {
                return;
            }
            this.ActiveFilterControl.OnSaved();
            this.Close();
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void LoadSettings() {
            WindowPlacement.car(this, AppActions.alg().FilterWindowLocationAndSize, true);
        }
        
        private void SaveSettings() {
            WindowPlacement.car(this, AppActions.alg().FilterWindowLocationAndSize);
        }
        
        public static void Open(Morph.CSContracts.Table pTable, Morph.CSContracts.MetaDataset objMetaDataset, string p_strExpression) {
            if ((FilterWindowInstance == null)) {
                FilterWindowInstance = new FilterDialog();
                FilterWindowInstance.Closed += new System.EventHandler(FilterWindowInstance_Closed);
                FilterWindowInstance.Show();
            }
            FilterWindowInstance.LoadFilter(pTable, objMetaDataset, p_strExpression);
        }
        
        public static void CloseInstance() {
            if ((FilterWindowInstance != null)) {
                FilterWindowInstance.Close();
                FilterWindowInstance = null;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/filterwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Tabs = ((ActionChooser)(target));
            return;
            case 2:
            this.ValuePanel = ((ColumnBindingControl)(target));
            return;
            case 3:
            this.RangePanel = ((UniqueValuesPanel)(target));
            return;
            case 4:
            this.PatternPanel = ((PatternFilterPanel)(target));
            return;
            case 5:
            this.ActionBar = ((SpaceSelectButton)(target));
            return;
            case 6:
            this.CloseButton = ((System.Windows.Controls.Button)(target));
            this.CloseButton.Click += new System.Windows.RoutedEventHandler(this.CloseButton_Click);
            return;
            }
            this._contentLoaded = true;
        }
        
        private void ActivateLater(object state) {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(this.ActivateWindow));
        }
        
        private void ActivateWindow() {
            this.Activate();
        }
    }
}
