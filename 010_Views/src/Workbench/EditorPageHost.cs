/*
 * Hosts one editor page at a time for a chart item view and runs the apply, revert and close flow
 * around it. ShowContent detaches the previous page's applied handler, installs the new page,
 * copies its header texts and icon, then reloads it and hooks its events. Before each button
 * update, apply or prompt, a fresh ChangeRecord is filled by the page. Its contents decide whether
 * the buttons are enabled, whether to ask the user, and whether the item is marked edited and
 * auto-run. FitContentHeight keeps the page within the height left over after the header, caption,
 * note and preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Workbench {
    /// <summary>
    /// EditorPageHost
    /// </summary>
    internal sealed partial class EditorPageHost : EditorPageBase {
        private ChartItemView ownerView;
        
        public EditorPageHost(ChartItemView view) {
            this.InitializeComponent();
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            this.SetOwnerView(view);
        }
        
        public ChartItemView GetOwnerView() {
            return this.ownerView;
        }
        
        private void SetOwnerView(ChartItemView view) {
            this.ownerView = view;
        }
        
        private void OnSizeChanged(object e, System.Windows.SizeChangedEventArgs s) {
            this.FitContentHeight();
        }
        
        public EditorPage GetContentPanel() {
            return ((EditorPage)(this.ContentHost.Content));
        }
        
        public void ShowContent(EditorPage v) {
            // Only the outgoing page's applied handler is removed here, so applies on that page no
            // longer refresh this host.
            if ((this.GetContentPanel() != null)) {
                this.GetContentPanel().RemoveAppliedHandler(new System.EventHandler(this.OnPageApplied));
            }
            // The header texts, icon and panel visibility are read from the page after it is
            // attached. Height is fitted last, after the preview and note visibility it depends on
            // have been set.
            v.AttachHost(this);
            this.ContentHost.Content = v;
            this.IconImage.Source = v.GetIcon();
            this.SubtitleText.Text = v.GetSubtitle();
            this.SummaryText.Text = v.GetSummary();
            this.CaptionBox.Text = v.GetCaption();
            Morph.CSContracts.Util.WpfUtil.SetVisibility(v.ShowsPreview(), new System.Windows.UIElement[] {
                        this.PreviewPanel});
            Morph.CSContracts.Util.WpfUtil.SetVisibility((v is ChartOverviewPage), new System.Windows.UIElement[] {
                        this.NoteBox});
            v.Reload();
            v.AddAppliedHandler(new System.EventHandler(this.OnPageApplied));
            v.AddInputChangedHandler(new System.EventHandler((ev, s) => {
                        this.UpdateButtons();
                    }));
            this.UpdateButtons();
            this.UpdateCaptionVisibility();
            this.FitContentHeight();
        }
        
        public override void RefreshContent() {
            if ((this.GetContentPanel() != null)) {
                this.GetContentPanel().Reload();
            }
            // The note box is refreshed from the chart model on every refresh, even when no page
            // is shown.
            this.NoteBox.Note = this.GetChartModel().Note;
        }
        
        public void RefreshIcon() {
            this.IconImage.Source = this.GetContentPanel().GetIcon();
        }
        
        public void FitContentHeight() {
            // This is skipped until the host has been laid out and holds a page. Available height
            // is what remains after the header, caption, note and, if shown, the preview. Example:
            // a host of 500 with a header of 40, caption 30, note 60 and preview 100 leaves 270,
            // so a page wanting 300 gets 302 capped to 270, and a page wanting 150 gets 152.
            if (((this.ActualHeight > 0) 
                        && (this.GetContentPanel() != null))) {
                // UpdateLayout runs first so that DesiredSize reflects the page's current content.
                this.GetContentPanel().UpdateLayout();
                double rh = ((((this.ActualHeight 
                            - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.HeaderGrid)) 
                            - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.CaptionBox)) 
                            - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.NoteBox)) 
                            - (this.GetContentPanel().ShowsPreview() ? Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.PreviewPanel) : 0));
                double h = (this.GetContentPanel().DesiredSize.Height + 2);
                // If the fixed parts are taller than the host, available height is floored at 0 so
                // the content height is never negative.
                if ((rh < 0)) {
                    rh = 0;
                }
                if ((h > rh)) {
                    h = rh;
                }
                this.ContentHost.Height = h;
            }
        }
        
        /// <summary>
        /// After the page applies on its own, the host reloads it, refreshes the canvas and
        /// inspector, and marks the project as changed.
        /// </summary>
        private void OnPageApplied(object s, System.EventArgs v) {
            this.RefreshContent();
            this.GetWorkspace().RefreshCanvas();
            this.GetWorkspace().RefreshInspector();
            this.GetProject().IsChanged = true;
        }
        
        private void OnCloseClick(object e, System.Windows.RoutedEventArgs s) {
            this.Close();
        }
        
        private void OnApplyClick(object e, System.Windows.RoutedEventArgs s) {
            this.Apply();
        }
        
        private void OnRevertClick(object e, System.Windows.RoutedEventArgs s) {
            this.GetContentPanel().RevertEdits();
        }
        
        private void Close() {
            // A page whose ShowCategoryEditor returns true has handled the close itself, and
            // nothing more happens. Otherwise a pinned overview stays open, and any other page
            // closes unless ConfirmClose returns false, so both true and null close it.
            if (this.GetContentPanel().ShowCategoryEditor()) {
                return;
            }
            if (!this.IsPinnedOverview()) {
                bool? ktd = this.GetPanel().ConfirmClose(false);
                if (!(!ktd.GetValueOrDefault() 
                            && ktd.HasValue)) {
                    this.GetPanel().SetPage(null);
                    this.GetPanel().Collapse();
                }
            }
        }
        
        private void UpdateButtons() {
            // The same record is used through both variables. The buttons are enabled only when
            // the page reports at least one change against its target.
            ChangeRecord sh = new ChangeRecord();
            sh.SetTarget(this.GetContentPanel().GetCategory());
            ChangeRecord ah = sh;
            this.GetContentPanel().GatherChanges(ah);
            this.SetButtonsEnabled(ah.HasChanges());
        }
        
        private void SetButtonsEnabled(bool e) {
            this.SecondaryBox.IsEnabled = e;
            this.PrimaryBox.IsEnabled = e;
        }
        
        public override bool Apply() {
            // Changes are gathered before the page's Apply, while the model still holds the old
            // values. A failed validation returns false before anything is written.
            ChangeRecord sh = new ChangeRecord();
            sh.Tag = this.GetOwnerView().GetItem();
            this.GetContentPanel().GatherChanges(sh);
            if (!this.GetContentPanel().Validate()) {
                return false;
            }
            this.GetContentPanel().Apply();
            // A view-only record skips marking the action edited, invalidating the item and
            // auto-run. It also redraws only the owner view instead of the canvas and inspector.
            bool ktd = sh.IsViewOnly();
            if (!ktd) {
                ((Morph.CSContracts.Actions.ActionBase)(this.GetOwnerView().GetItem().Action)).IsEdited = true;
                this.GetOwnerView().GetItem().Invalidate();
            }
            ChangeApplier.Apply(sh);
            CommandHistory.Push(new ChangeCommand(sh, this.GetOwnerView().GetItem()));
            if (!ktd) {
                this.GetWorkspace().RefreshCanvas();
                this.GetWorkspace().RefreshInspector();
            }
            else {
                this.GetOwnerView().Redraw();
            }
            if (!ktd 
                        && this.GetSettings().AutoRun) {
                AutoRunService.Run();
            }
            // Close is reached only after validation has passed and the changes were applied and
            // pushed to history.
            this.Close();
            return true;
        }
        
        public Morph.CSContracts.Chart GetChartModel() {
            if ((this.GetOwnerView() != null)) {
                return ((Morph.CSContracts.Chart)(this.GetOwnerView().ModelObject));
            }
            return null;
        }
        
        /// <summary>
        /// Returns null when the page reports no changes, so callers can tell nothing to apply
        /// apart from the user's yes or no answer.
        /// </summary>
        public override bool? AskToApply(bool e) {
            ChangeRecord sh = new ChangeRecord();
            sh.Tag = this.GetOwnerView().GetItem();
            this.GetContentPanel().GatherChanges(sh);
            if (sh.HasChanges()) {
                return new bool?(EditorDialogHelper.ConfirmApply(this, e));
            }
            return null;
        }
        
        /// <summary>
        /// Reverting still marks the item's action as edited. The page is reloaded only when edited
        /// is true, and the buttons are disabled because nothing differs after a revert.
        /// </summary>
        public override void RevertEdits(bool edited = true) {
            if ((this.GetContentPanel() != null)) {
                this.GetContentPanel().RevertEdits();
                ((Morph.CSContracts.Actions.ActionBase)(this.GetOwnerView().GetItem().Action)).IsEdited = true;
                if (edited) {
                    this.GetContentPanel().Reload();
                }
                this.SetButtonsEnabled(false);
                this.FitContentHeight();
            }
        }
        
        public override void OnViewRefreshed() {
            this.UpdateCaptionVisibility();
        }
        
        public override void OnViewLayoutChanged() {
            this.UpdateCaptionVisibility();
        }
        
        private void UpdateCaptionVisibility() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!this.IsPinnedOverview(), new System.Windows.UIElement[] {
                        this.CaptionBox});
        }
        
        /// <summary>
        /// True only while the workspace panel is pinned and the current page is the chart
        /// overview. In that state the caption is hidden and Close leaves the page open.
        /// </summary>
        private bool IsPinnedOverview() {
            return ((this.GetWorkspace().IsPanelPinned() 
                        && (this.GetContentPanel() is ChartOverviewPage)));
        }
        
        private void OnNoteChanged(object e, NoteChangedArgs s) {
            // The undo command is built with the chart's current note before it is replaced, so it
            // holds both the old and the new text.
            CommandHistory.Push(new NoteChangeCommand(this.GetChartModel(), this.GetChartModel().Note, this.NoteBox.Note));
            this.GetChartModel().Note = this.NoteBox.Note;
        }
    }
}
