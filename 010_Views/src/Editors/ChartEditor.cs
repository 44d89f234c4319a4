/*
 * Hosts one category editor page at a time inside a chart panel and connects that page to the
 * workflow, project and history. ShowAction swaps pages: it unhooks the old page, fills the header
 * from the new one, hooks its change and state events, and then resizes. Each content change
 * recalculates the workflow and marks the project changed at once. State changes re-check the
 * change log to enable or disable the commit and apply buttons. TryApply validates, applies,
 * records history and notifies, then either recalculates the workflow or only refreshes the
 * preview, depending on whether the change is view-only.
 */
namespace Editors {
    using System;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    
    
    internal sealed partial class ChartEditor : ActionEditorBase {
        
        /// <summary>
        /// Set once by the constructor; GetChart casts this host's ModelObject to Chart and returns
        /// null when there is no host.
        /// </summary>
        private ChartControl chartControl;
        
        public ChartEditor(ChartControl e) {
            this.InitializeComponent();
            // Subscribed before a page exists. UpdateLayoutHeight does nothing until the panel has
            // a positive ActualHeight and a page is shown.
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            this.SetHost(e);
        }
        
        public ChartControl GetHost() {
            return this.chartControl;
        }
        
        private void SetHost(ChartControl e) {
            this.chartControl = e;
        }
        
        private void OnSizeChanged(object e, System.Windows.SizeChangedEventArgs s) {
            this.UpdateLayoutHeight();
        }
        
        public CategoryEditorBase GetCurrentAction() {
            return ((CategoryEditorBase)(this.ContentSlot.Content));
        }
        
        public void ShowAction(CategoryEditorBase e) {
            // Detaches the change handler from the outgoing page so its later edits stop
            // recalculating the workflow through this panel. The state handler is detached as well.
            if ((null != this.GetCurrentAction())) {
                this.GetCurrentAction().RemoveChangedHandler(new System.EventHandler(this.OnContentChanged));
                this.GetCurrentAction().RemoveStateChangedHandler(new System.EventHandler(this.OnStateChanged));
            }
            // The page is placed, filled and refreshed before its handlers are attached, so the
            // setup refresh does not reach OnContentChanged through this panel.
            e.SetEditor(this);
            this.ContentSlot.Content = e;
            this.ChartImage.Source = e.GetIcon();
            this.TitleText.Text = e.GetSubtitle();
            this.HelpText.Text = e.MiniHelp;
            this.ValueText.Text = e.GetTitle();
            // UpdateLayoutHeight subtracts the options panel's height only under this same
            // CanBeDuplicated condition.
            WpfUtil.SetVisibility(e.CanBeDuplicated(), this.OptionsPanel);
            WpfUtil.SetVisibility((e is ChartPropertiesPage), this.NoteBox);
            e.RefreshView();
            e.AddChangedHandler(new System.EventHandler(this.OnContentChanged));
            e.AddStateChangedHandler(new System.EventHandler(this.OnStateChanged));
            // Sizing runs last, after all visibilities have been set, because hidden parts change
            // the measured heights.
            this.UpdateCommandState();
            this.UpdateValueTextVisibility();
            this.UpdateLayoutHeight();
        }
        
        public override void RefreshNote() {
            if ((null != this.GetCurrentAction())) {
                this.GetCurrentAction().RefreshView();
            }
            this.NoteBox.Note = this.GetChart().Note;
        }
        
        public void RefreshImage() {
            this.ChartImage.Source = this.GetCurrentAction().GetIcon();
        }
        
        public void UpdateLayoutHeight() {
            if (((this.ActualHeight > 0) 
                        && (null != this.GetCurrentAction()))) {
                // Updates the page's layout first so that DesiredSize is current before it is
                // read.
                this.GetCurrentAction().UpdateLayout();
                // Example: ActualHeight 600, grid 100, value text 30, note 70 and options 40 leave
                // 360. A desired height of 200 gives 202; 500 gives 502, which is capped to 360. A
                // negative remainder is clamped to 0.
                double height = (this.ActualHeight - (WpfUtil.ActualHeightWithMargins(this.ContentGrid) + (WpfUtil.ActualHeightWithMargins(this.ValueText) + (WpfUtil.ActualHeightWithMargins(this.NoteBox) + (this.GetCurrentAction().CanBeDuplicated() ? WpfUtil.ActualHeightWithMargins(this.OptionsPanel) : 0)))));
                double heightToExpand = (this.GetCurrentAction().DesiredSize.Height + 2);
                if ((height < 0)) {
                    height = 0;
                }
                if ((heightToExpand > height)) {
                    heightToExpand = height;
                }
                this.ContentSlot.Height = heightToExpand;
            }
        }
        
        private void OnContentChanged(object e, System.EventArgs s) {
            // Runs on every content edit, before any apply, so the workflow and views follow the
            // page live.
            this.RefreshNote();
            this.GetWorkflow().Recalculate();
            this.GetWorkflow().RefreshViews();
            this.GetProject().IsChanged = true;
        }
        
        private void OnCommitClick(object e, System.Windows.RoutedEventArgs s) {
            this.FinishEditing();
        }
        
        private void OnApplyClick(object e, System.Windows.RoutedEventArgs s) {
            this.TryApply();
        }
        
        private void OnResetClick(object e, System.Windows.RoutedEventArgs s) {
            this.GetCurrentAction().ResetAction();
        }
        
        private void FinishEditing() {
            // A true result means the page handled the close itself, and the navigator is left
            // alone.
            if (this.GetCurrentAction().HandleClose()) {
                return;
            }
            // While the chart properties page is showing in chart mode, finishing never closes the
            // navigator. Otherwise the navigator must also allow leaving.
            if ((false == this.IsChartPageActive())) {
                if ((false != this.GetNavigator().CanLeave(false))) {
                    this.GetNavigator().Select(null);
                    this.GetNavigator().Close();
                }
            }
        }
        
        private void UpdateCommandState() {
            ChangeLog vm = new ChangeLog();
            // The buttons are enabled only when the page reports changes against its own source.
            vm.SetSource(this.GetCurrentAction().GetSource());
            this.GetCurrentAction().CollectChanges(vm);
            this.SetButtonsEnabled(vm.HasChanges());
        }
        
        private void SetButtonsEnabled(bool e) {
            this.SecondaryButton.IsEnabled = e;
            this.PrimaryButton.IsEnabled = e;
        }
        
        public override bool TryApply() {
            ChangeLog vm = new ChangeLog();
            // The host item travels with the log to the history recorder and the change
            // notification.
            vm.Tag = this.GetHost().GetItem();
            this.GetCurrentAction().CollectChanges(vm);
            // On failed validation nothing is applied or recorded, the editor stays open and false
            // is returned.
            if ((false 
                        == this.GetCurrentAction().Validate())) {
                return false;
            }
            this.GetCurrentAction().TryApply();
            // A view-only change skips marking the item edited, the workflow recalculation and
            // auto-run, and only refreshes the host preview. History and notification happen in
            // both cases.
            bool viewOnly = vm.IsViewOnly();
            if ((false == viewOnly)) {
                this.GetHost().GetItem().Action.IsEdited = true;
                this.GetHost().GetItem().Invalidate();
            }
            HistoryRecorder.Record(vm);
            ChangeNotifier.Notify(new ActionChangedArgs(vm, this.GetHost().GetItem()));
            if ((false == viewOnly)) {
                this.GetWorkflow().Recalculate();
                this.GetWorkflow().RefreshViews();
            }
            else {
                this.GetHost().RefreshPreview();
            }
            if (((false == viewOnly) 
                        && (true == this.GetSettings().AutoRun))) {
                AutoRunner.Run();
            }
            // A successful apply also ends editing, which may close the navigator.
            this.FinishEditing();
            return true;
        }
        
        public Chart GetChart() {
            if ((null != this.GetHost())) {
                return ((Chart)(this.GetHost().ModelObject));
            }
            return null;
        }
        
        public override System.Nullable<bool> ConfirmAction(bool logTranslation) {
            ChangeLog vm = new ChangeLog();
            vm.Tag = this.GetHost().GetItem();
            this.GetCurrentAction().CollectChanges(vm);
            if (vm.HasChanges()) {
                // Prompts only when there are changes. Otherwise null is returned, so callers can
                // tell "nothing to confirm" apart from the user's answer.
                return new bool?(ActionDialogs.Confirm(this, logTranslation));
            }
            return default(bool?);
        }
        
        public override void ResetAction(bool refreshView = true) {
            if ((null != this.GetCurrentAction())) {
                this.GetCurrentAction().ResetAction();
                // A reset still marks the item as edited. The buttons are disabled directly,
                // without rebuilding a change log.
                this.GetHost().GetItem().Action.IsEdited = true;
                if (refreshView) {
                    this.GetCurrentAction().RefreshView();
                }
                this.SetButtonsEnabled(false);
                this.UpdateLayoutHeight();
            }
        }
        
        public override void OnActivated() {
            this.UpdateValueTextVisibility();
        }
        
        public override void OnDeactivated() {
            this.UpdateValueTextVisibility();
        }
        
        private void UpdateValueTextVisibility() {
            // Re-run on activation and deactivation, because chart mode can change while this
            // panel is inactive.
            WpfUtil.SetVisibility((false == this.IsChartPageActive()), this.ValueText);
        }
        
        private bool IsChartPageActive() {
            return ((this.GetWorkflow().IsChartMode() == true) 
                        && (this.GetCurrentAction() is ChartPropertiesPage));
        }
        
        private void OnNoteChanged(object e, NoteEventArgs s) {
            // The event is raised before the model is updated, so the old note is still read from
            // the chart.
            ChangeNotifier.Notify(new NoteChangedEvent(this.GetChart(), this.GetChart().Note, this.NoteBox.Note));
            this.GetChart().Note = this.NoteBox.Note;
        }
        
        private void OnStateChanged(object e, System.EventArgs s) {
            this.UpdateCommandState();
        }
    }
}
