namespace App.Views {
    
    
    internal sealed class ActionsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal ToolMenu ConnectorsMenu;
        
        internal ToolMenu SourceMenu;
        
        internal ToolMenu TargetMenu;
        
        internal ToolButton ToolbarButton;
        
        internal ToolMenu ReferenceMenu;
        
        internal ToolMenu ValidationMenu;
        
        internal ToolButton ClipboardButton;
        
        private bool _contentLoaded;
        
        public ActionsPanel() {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode()) {
                return;
            }
            this.InitializeComponent();
            ActionsPanel.FillActionMenu(this.SourceMenu.aeav().Items, ActionImageProvider.jea(), false);
            ActionsPanel.FillActionMenu(this.TargetMenu.aeav().Items, ActionImageProvider.jea(), true);
            ActionsPanel.FillActionMenu(this.ReferenceMenu.aeav().Items, ActionImageProvider.jec(), false);
            ActionsPanel.FillActionMenu(this.ValidationMenu.aeav().Items, ActionImageProvider.jeg(), false);
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        
        public void DetachClipboard() {
            AppShell.krr().ClipboardChanged -= this.OnClipboardChanged;
        }
        
        private void OnLoaded(object sender, System.EventArgs e) {
            AppShell.krr().ClipboardChanged += this.OnClipboardChanged;
            this.UpdateClipboardButton();
        }
        
        private void dje_zQ6BCETYU7THEQ7T775PU2_ejd(object sender, System.ComponentModel.CancelEventArgs e) {
            ActionsPanel.FillConnectorMenu(this.ConnectorsMenu.aeav().Items, System.Windows.Window.GetWindow(this));
        }
        
        private void dje_zWQQQUNAEQBLXW8VSCTG23_ejd(object sender, System.Windows.RoutedEventArgs e) {
            ActionsPanel.ExecuteToolbarCommand();
        }
        
        private void dje_zW83FB2VJ3BU33CA_ejd(object sender, System.Windows.RoutedEventArgs e) {
            ActionsPanel.ExecuteClipboardCommand();
        }
        
        private void OnClipboardChanged(object sender, System.EventArgs e) {
            this.UpdateClipboardButton();
        }
        
        private void UpdateClipboardButton() {
            Morph.CSContracts.Util.WpfUtil.EnableControls(AppShell.ksh().swg(), this.ClipboardButton);
        }
        
        public static Morph.CSContracts.DataConnectors.DataConnectorBase FindConnector(string breadcrumb, System.Windows.Window owner) {
            Morph.CSContracts.DataConnectors.DataConnectorCollection dataConnectors = ConnectorCatalog.fzg();
            if ((dataConnectors != null)) {
                Morph.CSContracts.DataConnectors.DataConnectorBase dataConnector = dataConnectors.FindByKey(breadcrumb);
                string errorText = string.Empty;
                if ((dataConnector == null)) {
                    errorText = ("Es gibt keine Datenverbindung " + (breadcrumb + " mehr."));
                }
                else if (!(dataConnector is Morph.CSContracts.DataConnectors.DbDataConnectorBase)) {
                    errorText = ("Die Datenverbindung " + (breadcrumb + " ist keine Datenbank mehr."));
                }
                if (!string.IsNullOrEmpty(errorText)) {
                    ErrorReporter.jqt(errorText, owner);
                    AppShell.krl().hwr(breadcrumb);
                    return null;
                }
                return dataConnector;
            }
            return null;
        }
        
        public static void FillConnectorMenu(System.Windows.Controls.ItemCollection breadcrumbs, System.Windows.Window owner) {
            ActionsPanel.ConnectorMenuBuilder locals = new ActionsPanel.ConnectorMenuBuilder();
            locals.Owner = owner;
            breadcrumbs.Clear();
            if (CollectionTools.bdu<string>(AppShell.krl().hwn())) {
                foreach (string breadcrumbKeyText in System.Linq.Enumerable.Take<string>(AppShell.krl().hwn(), 5)) {
                    breadcrumbs.Add(ControlFactory.bks(breadcrumbKeyText, ImageLoader.een("Image.MenuFolder.30.16.bmp"), breadcrumbKeyText, breadcrumbKeyText, locals.ItemClick ?? (locals.ItemClick = new System.Windows.RoutedEventHandler(locals.OnItemClick))));
                }
                breadcrumbs.Add(new System.Windows.Controls.Separator());
            }
            locals.ManageItem = ControlFactory.bks("Datenverbindungen …", ImageLoader.een("Image.DataConnection.30.16.bmp"), "Mit einer Datenverbindung können Sie Datenbanken auswählen oder E-Mail-Konten bearbeiten.", null, ActionsPanel.HandlerCache.ManageClick ?? (ActionsPanel.HandlerCache.ManageClick = new System.Windows.RoutedEventHandler(ActionsPanel.HandlerCache.Instance.OnManageClick)));
            breadcrumbs.Add(locals.ManageItem);
            locals.Divider = new System.Windows.Controls.Separator();
            breadcrumbs.Add(locals.Divider);
            breadcrumbs.Add(ControlFactory.bks("Mehr Verbindungen …", ImageLoader.een("Image.Ribbon.DatenverbindungenBreite.96.16.bmp"), "Zeigt alle Datenverbindungen an.", null, new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs e) {
                        ActionsPanel.ShowEditor();
                    })));
            BackgroundRunner.grn(locals.UpdateVisibility, false, AppShell.krp());
        }
        
        private static void OpenConnector(dje_zBLDJRRKHED4TUDRYDLP5N6CBCB7A_ejd item, System.Windows.Window owner) {
            ActionsPanel.ConnectorOpenCommand locals = new ActionsPanel.ConnectorOpenCommand();
            locals.ConnectorKey = ((string)(item.Tag));
            locals.Owner = owner;
            BackgroundRunner.grn(locals.Run, true, null);
        }
        
        public static void ShowManager() {
            BackgroundRunner.grn(ActionsPanel.HandlerCache.ShowManagerAction ?? (ActionsPanel.HandlerCache.ShowManagerAction = new System.Action(ActionsPanel.HandlerCache.Instance.RunManager)), true, null);
        }
        
        private static void ShowEditor() {
            BackgroundRunner.grn(ActionsPanel.HandlerCache.ShowEditorAction ?? (ActionsPanel.HandlerCache.ShowEditorAction = new System.Action(ActionsPanel.HandlerCache.Instance.RunEditor)), true, null);
        }
        
        public static void FillActionMenu(System.Windows.Controls.ItemCollection itemCollection, System.Collections.Generic.List<ActionInfo> actionRegistrationContainers, bool inputFileActions) {
            ActionsPanel.ActionMenuCommand locals = new ActionsPanel.ActionMenuCommand();
            locals.UseInputFileMode = inputFileActions;
            itemCollection.Clear();
            foreach (ActionInfo actionType in actionRegistrationContainers) {
                itemCollection.Add(ControlFactory.bks(actionType.DisplayName, actionType.Image, actionType.MiniHelp, ((object)(actionType)), locals.ClickHandler ?? (locals.ClickHandler = new System.Windows.RoutedEventHandler(locals.OnRun))));
            }
        }

        private static void AddAction(dje_zBLDJRRKHED4TUDRYDLP5N6CBCB7A_ejd item, bool useInputFileMode) {
            AppShell.ksf().xry(true);
            System.Nullable<bool> returnValue = AppShell.ksi().__n538fefac94d543018aac3e1f(true);
            if ((((returnValue.GetValueOrDefault() == false) 
                        && returnValue.HasValue) == true)) {
                return;
            }
            ActionInfo actionType = ((ActionInfo)(item.Tag));
            Morph.CSContracts.Actions.ActionBase action = ((Morph.CSContracts.Actions.ActionBase)(System.Activator.CreateInstance(actionType.gms())));
            string displayName = null;
            bool setFile = false;
            Morph.CSContracts.Actions.IActionWithInputFile inputFileAction = (action as Morph.CSContracts.Actions.IActionWithInputFile);
            if ((inputFileAction != null)) {
                if (useInputFileMode) {
                    inputFileAction.InputFileDefinition.Mode = Morph.CSContracts.InputFileDefinitionMode.Constant;
                    setFile = dje_zSLAWHU3JUQLUVCQMEGV87AX4BEDN2HMEDKR7WUH2_ejd.acxv(inputFileAction.InputFileDefinition, null, inputFileAction.SearchExtensions, AppShell.krp());
                }
                else {
                    string initialFileName = FileDialogs.nma(false, true, AppShell.ksj().FilePath, inputFileAction.DefaultExtension, inputFileAction.Filter, string.Empty, true, string.Empty, ((System.Windows.Window)(AppShell.krp())));
                    if (string.IsNullOrEmpty(initialFileName)) {
                        return;
                    }
                    inputFileAction.InputFileDefinition.FileName.Value = initialFileName;
                    displayName = System.IO.Path.GetFileName(initialFileName);
                    setFile = true;
                }
                ActionFactory.kha(action, AppShell.ksj(), AppShell.ksk());
            }
            else {
                Morph.CSContracts.Actions.FileListAction fileListAction = (action as Morph.CSContracts.Actions.FileListAction);
                if ((fileListAction != null)) {
                    string initialFolderPath = FileDialogService.ejf("Bitte wählen Sie den Quellordner aus: ", true, string.Empty);
                    if (string.IsNullOrEmpty(initialFolderPath)) {
                        return;
                    }
                    fileListAction.FolderPath.Value = initialFolderPath;
                    displayName = System.IO.Path.GetFileName(initialFolderPath);
                    setFile = true;
                }
                else {
                    Morph.CSContracts.Actions.FolderListAction folderListAction = (action as Morph.CSContracts.Actions.FolderListAction);
                    if ((folderListAction != null)) {
                        string initialFolderPath = FileDialogService.ejf("Bitte wählen Sie den Quellordner aus: ", true, string.Empty);
                        if (string.IsNullOrEmpty(initialFolderPath)) {
                            return;
                        }
                        folderListAction.FolderPath.Value = initialFolderPath;
                        displayName = System.IO.Path.GetFileName(initialFolderPath);
                        setFile = true;
                    }
                }
            }
            bool displayNameIsEmpty = string.IsNullOrEmpty(displayName);
            if (setFile) {
                setFile = !(action is Morph.CSContracts.Actions.ImportFixedWidthTextAction);
            }
            AppShell.ksh().svw(action, new System.Nullable<System.Windows.Point>(ActionValueFormatter.cfj(AppShell.ksh().suq(), null)), displayName, displayNameIsEmpty, setFile, null);
        }
        
        public static void ExecuteToolbarCommand() {
            AppShell.ksf().xqy();
        }
        
        public static void ExecuteClipboardCommand() {
            AppShell.ksf().xqz();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/morphcontrols/dje_zlvvmfl55l5fmv7z4h6z7ztvuc77a.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ConnectorsMenu = ((ToolMenu)(target));
            return;
            case 2:
            this.SourceMenu = ((ToolMenu)(target));
            return;
            case 3:
            this.TargetMenu = ((ToolMenu)(target));
            return;
            case 4:
            this.ToolbarButton = ((ToolButton)(target));
            return;
            case 5:
            this.ReferenceMenu = ((ToolMenu)(target));
            return;
            case 6:
            this.ValidationMenu = ((ToolMenu)(target));
            return;
            case 7:
            this.ClipboardButton = ((ToolButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        private sealed class ConnectorMenuBuilder
        {
            public System.Windows.Window Owner;
            
            public dje_zBLDJRRKHED4TUDRYDLP5N6CBCB7A_ejd ManageItem;
            
            public System.Windows.Controls.Separator Divider;
            
            public System.Windows.RoutedEventHandler ItemClick;
            
            public ConnectorMenuBuilder() {
            }
            
            internal void OnItemClick(object sender, System.Windows.RoutedEventArgs e) {
                ActionsPanel.OpenConnector(((dje_zBLDJRRKHED4TUDRYDLP5N6CBCB7A_ejd)(sender)), this.Owner);
            }
            
            internal void UpdateVisibility() {
                Morph.CSContracts.DataConnectors.DataConnectorCollection dataConnectors = ConnectorCatalog.fzg();
                Morph.CSContracts.Util.WpfUtil.SetVisibility((((dataConnectors != null) 
                                    && System.Linq.Enumerable.Any<Morph.CSContracts.DataConnectors.DataConnectorBase>(dataConnectors.OfClass("PowerQueryDataConnector")))), this.ManageItem, this.Divider);
            }
        }
        
        [System.Serializable()]
        private sealed class HandlerCache
        {
            public static System.Windows.RoutedEventHandler ManageClick;
            
            public static System.Windows.RoutedEventHandler HelpClick;
            
            public static System.Action ShowManagerAction;
            
            public static System.Action ShowEditorAction;
            
            public static readonly ActionsPanel.HandlerCache Instance = new ActionsPanel.HandlerCache();
            
            public HandlerCache() {
            }
            
            internal void OnManageClick(object sender, System.Windows.RoutedEventArgs e) {
                ActionsPanel.ShowManager();
            }
            
            internal void RunManager() {
                dje_zRCHWM65AF8XB9YEXT4EYF_ejd.OpenQueryEditor(string.Empty, false, false, null);
            }

            internal void RunEditor() {
                dje_zRCHWM65AF8XB9YEXT4EYF_ejd.OpenConnectorQuery(string.Empty, null);
            }
        }
        
        private sealed class ConnectorOpenCommand
        {
            public string ConnectorKey;
            
            public System.Windows.Window Owner;
            
            internal void Run() {
                Morph.CSContracts.DataConnectors.DataConnectorBase dataConnector = ActionsPanel.FindConnector(this.ConnectorKey, this.Owner);
                if ((dataConnector != null)) {
                    dje_zRCHWM65AF8XB9YEXT4EYF_ejd.OpenQueryEditor(this.ConnectorKey, true, false, null);
                }
            }
        }
        
        private sealed class ActionMenuCommand
        {
            public bool UseInputFileMode;
            
            public System.Windows.RoutedEventHandler ClickHandler;
            
            public ActionMenuCommand() {
            }
            
            internal void OnRun(object sender, System.Windows.RoutedEventArgs e) {
                ActionsPanel.AddAction(((dje_zBLDJRRKHED4TUDRYDLP5N6CBCB7A_ejd)(sender)), this.UseInputFileMode);
            }
        }
    }
}
