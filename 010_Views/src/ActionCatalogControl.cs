/*
 * Shows a row of group toggles above a list of action buttons for one catalog category, and uses
 * the chosen group to filter which actions are listed. The constructor builds both controls.
 * LoadGroups then fills the toggles, restores the group remembered for the category and calls
 * RefreshButtons, which rebuilds the list from ActionRegistry. Switching groups stores the new tag
 * as the remembered one and refreshes again. State changes reported by the action buttons are
 * passed on unchanged to handlers added through AddItemChosenHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Workflow.ActionCatalog;
using Views;

internal sealed class ActionCatalogControl : UserControl {
    private readonly ToggleGroup groupSelector;
    private readonly AddActionButtonsControl actionButtons;
    /// <summary>
    /// Multicast list of chosen-item handlers; it is only changed through the compare-and-swap
    /// loops below and is read once when raised.
    /// </summary>
    private ObjectEventHandler<Tuple<string, ActionItemState>> itemChosen;
    private readonly string category = string.Empty;
    /// <summary>
    /// Text of the current group, which is also the toggle tag because each toggle button is added
    /// with its own text as its tag.
    /// </summary>
    private string selectedGroup = string.Empty;

    public ActionCatalogControl(string category, params string[] groups) {
        this.category = Localizer.Localize(category);
        DockPanel panel = ControlFactory.CreateDockPanel(true);

        ToggleGroup toggleGroup = new ToggleGroup();
        toggleGroup.SetOrientation(Orientation.Horizontal);
        toggleGroup.Margin = new Thickness(10, 5, 0, 0);
        toggleGroup.ButtonTemplateKey = ResourceStrings.ResolveString(548539475);
        this.groupSelector = toggleGroup;
        panel.Children.Add(this.groupSelector);
        DockPanel.SetDock(this.groupSelector, Dock.Top);

        this.actionButtons = new AddActionButtonsControl();
        this.actionButtons.ItemStateChanged += this.OnItemStateChanged;
        panel.Children.Add(this.actionButtons);

        this.LoadGroups(Localizer.Localize(groups));
        this.Content = panel;
    }

    private void LoadGroups(string[] groups) {
        // The handler is detached while the toggles are rebuilt and the index is set, so this work
        // neither stores a remembered group nor triggers extra refreshes; it is reattached just
        // before the single refresh.
        this.groupSelector.SelectionChanged -= this.OnGroupSelectionChanged;
        List<string> items = ActionRegistry.MergeGroupItems(groups, this.category);
        // Index 0 holds the entry that IsInSelectedGroup treats as matching every action, so it
        // acts as a catch-all and as the fallback selection.
        items.Insert(0, Localizer.Localize(ResourceStrings.ResolveString(548597281)));
        this.groupSelector.ClearButtons();
        this.selectedGroup = RecentActionsHelper.GetRecentActionTag(this.category);
        foreach (string item in items) {
            this.groupSelector.AddButton(item, null, null, null, item);
        }

        // Example: toggles [catch-all, A, B] with remembered tag B give index 2; an empty or
        // unknown remembered tag gives -1, which resets the group to the catch-all at index 0.
        int index = string.IsNullOrEmpty(this.selectedGroup) ? -1 : items.IndexOf(this.selectedGroup);
        if (index < 0) {
            this.selectedGroup = items[0];
        }
        this.groupSelector.SelectedIndex = index >= 0 ? index : 0;
        this.groupSelector.SelectionChanged += this.OnGroupSelectionChanged;
        this.RefreshButtons();
    }

    private void OnGroupSelectionChanged(object sender, EventArgs e) {
        // The tag is the group text, so the value remembered for the category matches a toggle
        // text when LoadGroups runs again.
        this.selectedGroup = (string)this.groupSelector.GetSelectedTag();
        RecentActionsHelper.SetRecentActionTag(this.category, this.selectedGroup);
        this.RefreshButtons();
    }

    private bool IsInSelectedGroup(ActionInfo action) {
        // Actions with no parameter names appear in every group; the others appear under the
        // catch-all entry or under any group whose text is among their parameter names.
        return CollectionUtil.IsListNullOrEmpty(action.GetParameterNames())
            || this.selectedGroup == Localizer.Localize(ResourceStrings.ResolveString(548597281))
            || action.GetParameterNames().Contains(this.selectedGroup);
    }

    public void RefreshButtons() {
        // The list is rebuilt from scratch: it is cleared and every action of the category is
        // tested again against the current group.
        this.actionButtons.Clear();
        foreach (ActionInfo action in ActionRegistry.GetActionsByGroup(this.category)) {
            if (this.IsInSelectedGroup(action)) {
                this.actionButtons.AddActionButton(action);
            }
        }
    }

    public bool FocusFirstButton() {
        return this.actionButtons.FocusFirstActionButton();
    }

    public void FocusActions() {
        WindowHelper.FadeBackground(this.actionButtons);
    }

    public void SelectItem(string tag) {
        if (!string.IsNullOrEmpty(tag)) {
            this.groupSelector.SelectByTag(tag);
        }
    }

    public bool GetShowDescriptions() {
        return this.actionButtons.ShowDescriptions;
    }

    public void SetShowDescriptions(bool value) {
        this.actionButtons.ShowDescriptions = value;
    }

    public void AddItemChosenHandler(ObjectEventHandler<Tuple<string, ActionItemState>> value) {
        ObjectEventHandler<Tuple<string, ActionItemState>> oldHandler;
        // Delegates are immutable, so Combine builds a new list; CompareExchange stores it only if
        // the field still holds the list read earlier, and otherwise the loop retries with the
        // newer list, so concurrent subscriptions are not lost.
        ObjectEventHandler<Tuple<string, ActionItemState>> currentHandler = this.itemChosen;
        do {
            oldHandler = currentHandler;
            ObjectEventHandler<Tuple<string, ActionItemState>> newHandler = (ObjectEventHandler<Tuple<string, ActionItemState>>)Delegate.Combine(oldHandler, value);
            currentHandler = Interlocked.CompareExchange(ref this.itemChosen, newHandler, oldHandler);
        } while (currentHandler != oldHandler);
    }

    public void RemoveItemChosenHandler(ObjectEventHandler<Tuple<string, ActionItemState>> value) {
        ObjectEventHandler<Tuple<string, ActionItemState>> oldHandler;
        ObjectEventHandler<Tuple<string, ActionItemState>> currentHandler = this.itemChosen;
        do {
            oldHandler = currentHandler;
            ObjectEventHandler<Tuple<string, ActionItemState>> newHandler = (ObjectEventHandler<Tuple<string, ActionItemState>>)Delegate.Remove(oldHandler, value);
            currentHandler = Interlocked.CompareExchange(ref this.itemChosen, newHandler, oldHandler);
        } while (currentHandler != oldHandler);
    }

    protected void RaiseItemChosen(ObjectEventArgs<Tuple<string, ActionItemState>> e) {
        this.itemChosen?.Invoke(this, e);
    }

    protected void RaiseItemChosen(string name, ActionItemState categoryInfo) {
        this.RaiseItemChosen(new ObjectEventArgs<Tuple<string, ActionItemState>>(new Tuple<string, ActionItemState>(name, categoryInfo)));
    }

    private void OnItemStateChanged(object sender, ObjectEventArgs<Tuple<string, ActionItemState>> e) {
        this.RaiseItemChosen(e);
    }
}
