namespace Views {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    internal sealed class MergeActionEditor : System.Windows.Controls.UserControl, IActionEditor, System.Windows.Markup.IComponentConnector {
        private CancellationTokenSource cancellationSource;
        private MergeSummary mergeSummary;
        private Morph.Actions.ActionContainer actionContainer;
        internal LoadingOverlay progressOverlay;
        internal System.Windows.Controls.TextBlock errorText;
        internal MergeProfileSelector profileSelector;
        internal System.Windows.Controls.GridSplitter gridSplitter;
        internal System.Windows.Controls.Grid resultPanel;
        internal EllipsisTextBlock titleBlock;
        internal FacetMenuHost menuHost;
        internal DatasetGridControl datasetGrid;
        internal WarningListControl warningsPanel;
        private bool contentLoaded;
        
        public MergeActionEditor() {
            InitializeComponent();
        }
        
        public Morph.Actions.ActionContainer GetActionContainer() {
            return this.actionContainer;
        }
        
        public void SetActionContainer(Morph.Actions.ActionContainer container) {
            this.actionContainer = container;
        }
        
        private void OnSelectedProfileChanged(object sender, EventArgs e) {
            if (this.profileSelector.GetSelectedItem() != null) {
                this.titleBlock.Text = this.profileSelector.GetSelectedItem().Title;
                this.datasetGrid.LoadDataset(this.mergeSummary.GetDataset(this.profileSelector.GetSelectedItem().GetDatasetKey()));
            } else {
                this.titleBlock.Text = string.Empty;
                this.datasetGrid.LoadDataset(null);
            }
            UpdateVisibility();
        }
        
        private bool ValidateAction(Morph.CSContracts.Actions.MergeAction action) {
            Morph.CSContracts.Errors.ErrorCollection errors = new Morph.CSContracts.Errors.ErrorCollection();
            action.ValidateProperties(errors);
            this.errorText.Text = string.Empty;
            if (!errors.IsSuccess) {
                string message = string.Empty;
                foreach (Morph.CSContracts.Errors.Error error in errors) {
                    message = message + error.Message + ResourceStrings.ResolveString(548628672);
                }
                this.errorText.Text = message;
            }
            UpdateVisibility();
            return errors.IsSuccess;
        }
        
        private void ShowWarnings(string[] warnings) {
            this.warningsPanel.ClearEvents();
            List<Morph.CSContracts.Errors.Warning> list = new List<Morph.CSContracts.Errors.Warning>();
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(warnings)) {
                foreach (string warning in warnings) {
                    list.Add(new Morph.CSContracts.Errors.Warning(warning, (Morph.CSContracts.Locations.Location)null));
                }
                this.warningsPanel.ShowEvents(list);
            }
        }
        
        public void ShowActionMenu(Morph.CSContracts.Actions.MergeAction action) {
            FillTableMenu(action, this.menuHost.Menu);
        }
        
        public async Task MergeAsync(Morph.CSContracts.Actions.MergeAction action) {
            if (!ValidateAction(action)) {
                return;
            }
            this.errorText.Text = string.Empty;
            this.progressOverlay.ShowAfterDelay(string.Empty, 50, new UIElement[] { this.profileSelector, this.gridSplitter, this.resultPanel }, null);
            this.cancellationSource = new CancellationTokenSource();
            try {
                try {
                    this.profileSelector.ApplyTableName(action.SecondTable);
                    if (!action.IsFirstInputCalculated) {
                        throw new Exception(ResourceStrings.ResolveString(548619458));
                    }
                    if (!action.IsSecondInputCalculated) {
                        throw new Exception(string.Concat(ResourceStrings.ResolveString(548645508), action.SecondTableName, ResourceStrings.ResolveString(548645546)));
                    }
                    var firstDataset = action.FirstInput.Dataset;
                    var secondDataset = action.SecondInput.Dataset;
                    int keyCount = action.MatchingColumns.Count;
                    Morph.FSContracts.Field[] firstKeys = new Morph.FSContracts.Field[keyCount];
                    Morph.FSContracts.Field[] secondKeys = new Morph.FSContracts.Field[keyCount];
                    for (int i = 0; i < keyCount; i++) {
                        Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Field> firstField = firstDataset.FindField(action.MatchingColumns[i].Name1);
                        if (Morph.FSContracts.OptionExt.IsSome(firstField)) {
                            firstKeys[i] = firstField.Value;
                        } else {
                            throw new Exception(string.Concat(ResourceStrings.ResolveString(548625369), action.MatchingColumns[i].Name1, ResourceStrings.ResolveString(548645456)));
                        }
                        Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Field> secondField = secondDataset.FindField(action.MatchingColumns[i].Name2);
                        if (Morph.FSContracts.OptionExt.IsSome(secondField)) {
                            secondKeys[i] = secondField.Value;
                        } else {
                            throw new Exception(string.Concat(ResourceStrings.ResolveString(548625369), action.MatchingColumns[i].Name2, ResourceStrings.ResolveString(548645499), action.SecondTableName));
                        }
                    }
                    Morph.FSContracts.Field[] columns;
                    if (action.Columns.Count > 0) {
                        columns = new Morph.FSContracts.Field[action.Columns.Count];
                        for (int j = 0; j < action.Columns.Count; j++) {
                            Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Field> column = secondDataset.FindField(action.Columns[j]);
                            if (Morph.FSContracts.OptionExt.IsSome(column)) {
                                columns[j] = column.Value;
                            } else {
                                throw new Exception(string.Concat(ResourceStrings.ResolveString(548625369), action.Columns[j], ResourceStrings.ResolveString(548645499), action.SecondTableName));
                            }
                        }
                    } else {
                        columns = secondDataset.Fields;
                    }
                    Morph.DataServices.Merging.MergeArgs args = new Morph.DataServices.Merging.MergeArgs(
                        this.cancellationSource.Token,
                        Microsoft.FSharp.Core.FuncConvert.ToFSharpFunc(new Converter<Morph.FSContracts.Field, Morph.FSContracts.Field>(action.InvolvedField)),
                        ToJoinType(action.MergeMode),
                        firstDataset.Fields,
                        firstDataset.Length,
                        secondDataset.Length,
                        firstKeys,
                        secondKeys,
                        columns);
                    Morph.DataServices.Merging.MergeProfileResult result = await Morph.DataServices.Merging.JoinColumnsWithProfileAsync(firstDataset, secondDataset, args);
                    this.mergeSummary = new MergeSummary(result);
                    this.profileSelector.Display(this.mergeSummary, action.MergeMode);
                    this.profileSelector.SelectItem(null);
                    ShowWarnings(this.mergeSummary.GetWarnings());
                } catch (OperationCanceledException) {
                } catch (Exception ex) {
                    this.errorText.Text = ex.Message;
                }
            } finally {
                this.progressOverlay.Hide(true);
                UpdateVisibility();
            }
        }
        
        public void Reset() {
            CancelMerge();
            this.mergeSummary = null;
            UpdateVisibility();
        }
        
        public void CancelMerge() {
            this.cancellationSource?.Cancel();
        }
        
        private void UpdateVisibility() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!HasError(), new UIElement[] { this.profileSelector, this.gridSplitter, this.resultPanel });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(HasError(), new UIElement[] { this.errorText });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(HasWarnings(), new UIElement[] { this.warningsPanel });
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.datasetGrid.GetDataset() != null, new UIElement[] { this.menuHost });
        }
        
        private bool HasError() {
            return !string.IsNullOrEmpty(this.errorText.Text);
        }
        
        private bool HasWarnings() {
            return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.mergeSummary?.GetWarnings());
        }
        
        public FontSizeSetting TableFontSize {
            get {
                return this.datasetGrid.GetGridSettings();
            }
            set {
                this.datasetGrid.SetGridSettings(value);
            }
        }
        
        private void FillTableMenu(Morph.CSContracts.Actions.ActionBase action, System.Windows.Controls.ContextMenu menu) {
            menu.Items.Clear();
            IEnumerable<Morph.CSContracts.Table> tables = TableActions.GetSortedTables(action.Module).Where(table => !ReferenceEquals(action.Table, table));
            if (tables.Any()) {
                foreach (Morph.CSContracts.Table table in tables) {
                    System.Windows.Controls.MenuItem item = ControlFactory.CreateMenuItem(table.Name, (sender, e) => SendToTable(table), null, null, null);
                    menu.Items.Add(item);
                }
                menu.Items.Add(new System.Windows.Controls.Separator());
            }
            System.Windows.Controls.MenuItem addItem = ControlFactory.CreateMenuItem(Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548645488)), (sender, e) => AddResultSandbox(), null, null, null);
            menu.Items.Add(addItem);
        }
        
        private void SendToTable(Morph.CSContracts.Table table) {
            if (GetActionContainer()?.GetWorkArea() != null) {
                bool? confirmed = GetActionContainer().GetWorkArea().SideBar.ConfirmPendingChanges(true);
                if (confirmed == false) {
                    return;
                }
                Morph.FSContracts.Dataset dataset = new Morph.FSContracts.Dataset((IEnumerable<Morph.FSContracts.Field>)this.datasetGrid.GetDataset().ToFields(CancellationToken.None));
                GetActionContainer().GetWorkArea().SendToSandbox(table.Name, dataset);
                GetActionContainer().GetWorkArea().SelectedTable = table;
            }
        }
        
        private void AddResultSandbox() {
            if (GetActionContainer()?.GetWorkArea() != null) {
                bool? confirmed = GetActionContainer().GetWorkArea().SideBar.ConfirmPendingChanges(true);
                if (confirmed == false) {
                    return;
                }
                Morph.FSContracts.Dataset dataset = new Morph.FSContracts.Dataset((IEnumerable<Morph.FSContracts.Field>)this.datasetGrid.GetDataset().ToFields(CancellationToken.None));
                GetActionContainer()?.GetWorkArea().AddSandbox(dataset, (Morph.CSContracts.Analysis.AnalysisView)null, string.Empty);
            }
        }
        
        public static Morph.DataServices.Merging.JoinType ToJoinType(Morph.CSContracts.MergeMode mode) {
            switch (mode) {
            case Morph.CSContracts.MergeMode.LeftJoin:
                return Morph.DataServices.Merging.JoinType.LeftJoin;
            case Morph.CSContracts.MergeMode.FullJoin:
                return Morph.DataServices.Merging.JoinType.FullJoin;
            case Morph.CSContracts.MergeMode.InnerJoin:
                return Morph.DataServices.Merging.JoinType.InnerJoin;
            default:
                return Morph.DataServices.Merging.JoinType.LookupJoin;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548645406), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.progressOverlay = ((LoadingOverlay)(target));
            return;
            case 2:
            this.errorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.profileSelector = ((MergeProfileSelector)(target));
            return;
            case 4:
            this.gridSplitter = ((System.Windows.Controls.GridSplitter)(target));
            return;
            case 5:
            this.resultPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.titleBlock = ((EllipsisTextBlock)(target));
            return;
            case 7:
            this.menuHost = ((FacetMenuHost)(target));
            return;
            case 8:
            this.datasetGrid = ((DatasetGridControl)(target));
            return;
            case 9:
            this.warningsPanel = ((WarningListControl)(target));
            return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
