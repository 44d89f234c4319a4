/*
 * A search-driven browser for action capabilities: the search box text selects which capabilities
 * are listed, picking one lists its known systems, and its actions are listed only when it has no
 * systems. Each handler first refills the lists it affects, then calls RestoreFormState, which
 * works out panel visibility and column widths from which lists have items and what is selected.
 * Count labels are refreshed after every list change. The control keeps no selection state of its
 * own, reading it back from the list controls, and HandleUserContinue forwards its event to
 * Changed subscribers.
 */
namespace Views {
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls;
    using Morph.Capabilities;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Capabilities.Discovery;
    using Morph.Wpf.Common.Utils;
    // SetVisibility stands in the contracts' WpfUtil (004 Util/WpfUtil.Desktop.cs)
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    
    
    internal sealed partial class CapabilityBrowser : System.Windows.Controls.UserControl {

        /// <summary>
        /// One query service instance serves every filtered lookup; the unfiltered list comes from
        /// a static method instead.
        /// </summary>
        private readonly CapabilityQueryService _capabilityQueryService = new CapabilityQueryService();
        
        public CapabilityBrowser() {
            this.InitializeComponent();
            // The list is loaded before RestoreFormState so the first layout matches the loaded
            // items; an empty search box lists every capability.
            this.SearchKeywordChanged();
            this.RestoreFormState();
        }

        public event System.EventHandler Changed;
        
        private void HandleSearchKeyPress(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.SearchKeywordChanged();
        }
        
        private void HandleActionCapabilitySelectionChange(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Systems take precedence: if the capability has any systems the action list is
            // cleared, so at most one of the two detail lists holds items.
            if ((this.UpdateSystemsFilteredBy() == false)) {
                this.UpdateActionsFilteredBy();
            }
            else {
                this.actionList.ItemsSource = null;
            }
            // Layout runs only after both detail lists are settled, because it reads their
            // HasItems.
            this.RestoreFormState();
            WpfHelpers.ResetScrollPosition(this.systemList);
            WpfHelpers.ResetScrollPosition(this.actionList);
        }
        
        private void HandleUserContinue(object sender, System.EventArgs e) {
            this.RaiseChanged(e);
        }
        
        private void SearchKeywordChanged() {
            string keyword = this.GetFilterKeyword();
            
            // A blank or whitespace-only keyword lists all capabilities; otherwise the search runs
            // on this thread with no cancellation, once per text change.
            Morph.CSContracts.Capabilities.ActionCapability[] foundCapabilities = string.IsNullOrWhiteSpace(keyword) 
                ? CapabilityQueryService.GetAllCapabilities()
                : this._capabilityQueryService.FindCapabilitiesByKeyword(keyword, CancellationToken.None);
            // The source is a deferred OrderBy query sorted by DisplayName, which the list
            // enumerates when it binds.
            this.capabilityList.ItemsSource = foundCapabilities
                .Select(cap => new Morph.Capabilities.CapabilityListItem(cap))
                .OrderBy(item => item.DisplayName);
            
            this.RestoreFormState();
            // Counts are read after the new source is assigned, so they match the list just shown.
            this.UpdateQuantityIndicator();
            WpfHelpers.ResetScrollPosition(this.capabilityList);
        }
        
        /// <summary>
        /// Returns true only when a capability is selected and it has at least one system; no
        /// selection clears the list and returns false.
        /// </summary>
        private bool UpdateSystemsFilteredBy() {
            Morph.Capabilities.CapabilityListItem selected = this.capabilityList.SelectedItem as Morph.Capabilities.CapabilityListItem;
            if ((selected != null)) {
                Morph.CSContracts.Capabilities.KnownSystem[] foundSystems = this._capabilityQueryService.GetSystemsByCapability(selected.Capability);
                var systemItems = foundSystems
                    .Select(sys => new Morph.Capabilities.CapabilityListItem(sys))
                    .OrderBy(item => item.DisplayName);
                this.systemList.ItemsSource = systemItems;
            }
            else {
                this.systemList.ItemsSource = null;
            }
            this.UpdateQuantityIndicator();
            return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.systemList.Items);
        }
        
        private void UpdateActionsFilteredBy() {
            Morph.Capabilities.CapabilityListItem selected = this.capabilityList.SelectedItem as Morph.Capabilities.CapabilityListItem;
            if ((selected != null)) {
                // Each action type is resolved through ActionRegistry before being wrapped for
                // display.
                Type[] foundActions = this._capabilityQueryService.GetActionsByCapability(selected.Capability).ToArray();
                var actionItems = foundActions
                            .Select(actionType => new Morph.Capabilities.ActionListItem(ActionRegistry.GetActionByType(actionType)))
                            .OrderBy(item => item.DisplayName);
                this.actionList.ItemsSource = actionItems;
            }
            else {
                this.actionList.ItemsSource = null;
            }
            this.UpdateQuantityIndicator();
        }
        
        private void UpdateQuantityIndicator() {
            // The trimmed keyword decides the label: with an empty one it is plain "Capabilities"
            // whatever the count; with "mail" and 3 matches, "3 Results" is passed to
            // InParentheses.
            this.capabilityCountRun.Text = (string.IsNullOrEmpty(this.GetFilterKeyword()) ? "Capabilities" : Morph.CSContracts.Util.StringUtil.InParentheses((this.capabilityList.Items.Count.ToString() + " Results")));
            // The system count is updated even when that list is hidden; a null source counts as
            // 0.
            this.systemCountRun.Text = Morph.CSContracts.Util.StringUtil.InParentheses(this.systemList.Items.Count.ToString());
        }
        
        private void RestoreFormState() {
            // With no capabilities listed, only the empty panel shows, and the continue panel
            // hides too, so Continue does nothing.
            if (this.capabilityList.HasItems) {
                WpfUtil.SetVisibility(false, this.emptyPanel);
                WpfUtil.SetVisibility(true, this.capabilityBorder, this.capabilityList);
                // The system and action panes each need both a selected capability and items of
                // their own.
                WpfUtil.SetVisibility((this.GetSelectedCapability().HasValue && this.systemList.HasItems), this.systemBorder, this.systemList);
                WpfUtil.SetVisibility((this.GetSelectedCapability().HasValue && this.actionList.HasItems), this.actionBorder, this.actionList);
                WpfUtil.SetVisibility(this.GetSelectedCapability().HasValue, this.capabilityDivider);
                if (this.GetSelectedCapability().HasValue) {
                    // With no capability selected the capability column is given width 0; a
                    // selection gives it one star share.
                    this.capabilityColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                }
                else {
                    this.capabilityColumn.Width = new System.Windows.GridLength(0);
                }
                // Show details panel if either system or action is selected
                if (this.GetSelectedSystem().HasValue || this.GetSelectedAction() != null) {
                    this.detailColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                    WpfUtil.SetVisibility(true, this.continuePanel);
                }
                else {
                    this.detailColumn.Width = new System.Windows.GridLength(0);
                    WpfUtil.SetVisibility(false, this.continuePanel);
                }
                // The action divider uses the same condition as the detail column and continue
                // panel above.
                WpfUtil.SetVisibility((this.GetSelectedSystem().HasValue || this.GetSelectedAction() != null), this.actionDivider);
            }
            else {
                WpfUtil.SetVisibility(true, this.emptyPanel);
                WpfUtil.SetVisibility(false, this.capabilityBorder, this.capabilityList, this.systemBorder, this.systemList, this.actionBorder, this.actionList, this.continuePanel, this.capabilityDivider, this.actionDivider);
            }
        }

        private string GetFilterKeyword() {
            // Trimming makes a whitespace-only search count as empty, matching the
            // IsNullOrWhiteSpace check in SearchKeywordChanged.
            return this.searchBox.Text.Trim();
        }
        
        private void SetFilterKeyword(string keyword) {
            this.searchBox.Text = keyword;
        }
        
        private Morph.CSContracts.Capabilities.ActionCapability? GetSelectedCapability() {
            // Null when nothing is selected or the selected item is not a CapabilityListItem.
            return (this.capabilityList.SelectedItem as Morph.Capabilities.CapabilityListItem)?.Capability;
        }
        
        private Morph.CSContracts.Capabilities.KnownSystem? GetSelectedSystem() {
            // System rows are CapabilityListItem objects too, built from KnownSystem values.
            return (this.systemList.SelectedItem as Morph.Capabilities.CapabilityListItem)?.System;
        }
        
        private Morph.Capabilities.ActionListItem GetSelectedAction() {
            return this.actionList.SelectedItem as Morph.Capabilities.ActionListItem;
        }
        
        public void FocusSearch() {
            this.searchBox.Focus();
        }
        
        public void Continue() {
            // The continue panel is visible only while a system or action is selected, so this
            // call is ignored otherwise.
            if ((this.continuePanel.Visibility == System.Windows.Visibility.Visible)) {
                this.continuePanel.Continue();
            }
        }
        
        public void ClearSearch() {
            // Any refresh comes from the search box's text-change handling, not from this method.
            this.SetFilterKeyword(string.Empty);
        }

        protected void RaiseChanged(System.EventArgs e) {
            // Nothing happens when there are no subscribers.
            this.Changed?.Invoke(this, e);
        }
    }
}
