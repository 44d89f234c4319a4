/*
 * Shows profile and filter panels for one column of an action's first output. LoadAction checks
 * the column name, then the action, then whether the first output is calculated. If any check
 * fails, it shows a message and hides the column list and tabs; otherwise it fills the column
 * list. SwitchPanel picks the current panel from the selected tab and, on the profile tab, from
 * the mode chooser. It also hooks the panel's close request and binds the panel only if it is not
 * yet bound. Changing the action or column clears the bound set, so each panel is bound again when
 * it is next selected.
 */
namespace Editors
{
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

internal sealed partial class FilterColumnWindow : System.Windows.Window {
    private Morph.CSContracts.Actions.ActionBase action;
    
    private string columnName = string.Empty;
    
    private FilterPanel currentPanel;
    
    /// <summary>
    /// Records which panels are bound to the current Action and ColumnName; a missing key or false
    /// means the panel is bound again when it next becomes current.
    /// </summary>
    private Dictionary<FilterPanel,bool> boundPanels = new Dictionary<FilterPanel,bool>();
    
    public FilterColumnWindow() {
      InitializeComponent();
      // Mode indices 0, 1 and 2 map to StatsView, RangeView and PatternView in SwitchPanel.
      ProfileSource.LoadModes(new string[] { StringTable.Get(1647196620), StringTable.Get(1647196636), StringTable.Get(1647308184) });
    }
    
    public FilterColumnWindow(Morph.CSContracts.Actions.ActionBase e, string s, int v = 0) : 
            this() {
      RestoreWindowPlacement();
      Action = e;
      ColumnName = s;
      ProfileSource.SetModeIndex(0);
      // The optional v selects the initial tab; it defaults to the first tab.
      SourceTabs.SelectedIndex = v;
      LoadAction(Action, ColumnName);
    }
    
    public Morph.CSContracts.Actions.ActionBase Action {
      get {
        return action;
      }
      set {
        action = value;
      }
    }
    
    public string ColumnName {
      get {
        return columnName;
      }
      set {
        columnName = value;
      }
    }
    
    /// <summary>
    /// Raises the Activated event.
    /// </summary>
    /// <param name="e">A System.EventArgs that contains the event data.</param>
    /// 
    protected override void OnActivated(System.EventArgs e) {
      // Only the stats panel takes focus on activation; other panels are left as they are.
      StatsPanel statsPanel = currentPanel as StatsPanel;
      if (statsPanel != null) {
        statsPanel.FocusOnFirstControl();
      }
      base.OnActivated(e);
    }
    
    /// <summary>
    /// Raises the Closing event.
    /// </summary>
    /// <param name="e">A System.EventArgs that contains the event data.</param>
    /// 
    protected override void OnClosing(CancelEventArgs e) {
      if (currentPanel != null) {
        // Pending work of the shown panel is cancelled before the window closes.
        currentPanel.CancelPending();
      }
      base.OnClosing(e);
    }
    
    /// <summary>
    /// Raises the Closed event.
    /// </summary>
    /// <param name="e">An EventArgs that contains the event data.</param>
    protected override void OnClosed(EventArgs e) {
      SaveWindowPlacement();
      base.OnClosed(e);
    }
    
    /// <summary>
    /// Raises the KeyDown event.
    /// </summary>
    /// <param name="e"></param>
    /// <remarks></remarks>
    protected override void OnKeyDown(KeyEventArgs e) {
      // Escape closes the window; the base handler still runs afterwards.
      if (e.Key == Key.Escape) {
        Close();
      }
      base.OnKeyDown(e);
    }
    
    public void LoadAction(Morph.CSContracts.Actions.ActionBase e, string s) {
      Action = e;
      ColumnName = s;
      // Clearing the bound set forces every panel to bind to the new action or column when next
      // shown.
      boundPanels.Clear();
      MessageBox.Text = string.Empty;
      // Only the first failing check sets the message: empty column name, then null action, then a
      // first output that is not calculated.
      if (string.IsNullOrEmpty(ColumnName)) {
        MessageBox.Text = StringTable.Get(1647196655);
      }
      else if ((Action == null)) {
        MessageBox.Text = StringTable.Get(1647196682);
      }
      else if (!Morph.CSContracts.MetaDataset.IsCalculated(Action.FirstOutput)) {
        MessageBox.Text = StringTable.Get(1647196693);
      }
      if ((string.IsNullOrEmpty(MessageBox.Text))) {
        // The handler is detached while the list is filled, so any selection change raised by the
        // fill does not run OnColumnSelectionChanged.
        ColumnList.SelectedColumnChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnColumnSelectionChanged);
        ColumnList.ListColumns(Action.FirstOutput.Dataset.FieldNames, s, false);
        ColumnList.SelectedColumnChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnColumnSelectionChanged);
        WpfUtil.SetVisibility(false, MessageBox);
        WpfUtil.SetVisibility(true, HeaderText, ColumnList, SourceTabs);
      }
      else {
        // Clear column name selector
        ColumnList.ClearColumns();
        WpfUtil.SetVisibility(true, MessageBox);
        WpfUtil.SetVisibility(false, HeaderText, ColumnList, SourceTabs);
      }
      // Binding runs on both paths; BindCurrentPanel does nothing while Action or currentPanel is
      // null.
      BindCurrentPanel();
    }
    
    private void BindCurrentPanel() {
      if (((Action != null) 
                  && (currentPanel != null))) {
        currentPanel.BindAction(Action, ColumnName);
        boundPanels[currentPanel] = true;
      }
    }
    
    public void ShowFor(Morph.CSContracts.Actions.ActionBase e, string s, int? v) {
      // The window is shown before the action is loaded. Only a tab index of 0 also resets the
      // profile mode to its first entry.
      Show();
      Action = e;
      ColumnName = s;
      if (v.HasValue) {
        SourceTabs.SelectedIndex = v.Value;
        if ((v.Value == 0)) {
          ProfileSource.SetModeIndex(0);
        }
      }
      LoadAction(Action, ColumnName);
    }
    
    /// <summary>
    /// If this is the column shown in the unique values view, refresh that view.
    /// </summary>
    /// <param name="c"></param>
    public void OnColumnModified(Morph.FSContracts.MetaColumn c) {
      // Compares object references, not values, so only the exact column instance shown triggers a
      // refresh.
      if (((object)UniqueView.GetColumn() == (object)c)) {
        UniqueView.RefreshWidth();
      }
    }
    
    private void SwitchPanel() {
      if ((currentPanel != null)) {
        // The outgoing panel's work is cancelled and its close handler removed, so only the
        // current panel can close the window.
        currentPanel.CancelPending();
        currentPanel.RemoveChanged(new System.EventHandler(OnPanelCloseRequested));
      }
      if ((SourceTabs.SelectedItem == ProfileTab)) {
        // On the profile tab exactly one of the three views is visible, matching the mode index.
        WpfUtil.SetVisibility((ProfileSource.GetModeIndex() == 0), StatsView);
        WpfUtil.SetVisibility((ProfileSource.GetModeIndex() == 1), RangeView);
        WpfUtil.SetVisibility((ProfileSource.GetModeIndex() == 2), PatternView);
        if ((ProfileSource.GetModeIndex() == 0)) {
          currentPanel = StatsView;
        }
        else if ((ProfileSource.GetModeIndex() == 1)) {
          currentPanel = RangeView;
        }
        else {
          currentPanel = PatternView;
        }
      }
      else if ((SourceTabs.SelectedItem == DistinctTab)) {
        currentPanel = DistinctView;
      }
      else if ((SourceTabs.SelectedItem == NullTab)) {
        currentPanel = NullView;
      }
      else if ((SourceTabs.SelectedItem == DateTab)) {
        currentPanel = DateView;
      }
      else if ((SourceTabs.SelectedItem == UniqueTab)) {
        currentPanel = UniqueView;
      }
      // If no tab matches, currentPanel keeps the previous panel, which gets its handler back.
      if ((currentPanel != null)) {
        currentPanel.AddChanged(new System.EventHandler(OnPanelCloseRequested));
        if (!boundPanels.ContainsKey(currentPanel) 
                    || !boundPanels[currentPanel]) {
          BindCurrentPanel();
        }
      }
    }
    
    private void OnTabSelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e) {
      SwitchPanel();
    }
    
    private void OnProfileSourceChanged(object s, System.EventArgs e) {
      SwitchPanel();
    }
    
    /// <summary>
    /// Handle the changing of the column being filtered itself.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="e"></param>
    private void OnColumnSelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e) {
      ColumnName = ColumnList.SelectedValue;
      // A new column invalidates every panel's binding; only the current one is bound again now.
      boundPanels.Clear();
      BindCurrentPanel();
    }
    
    private void OnPanelCloseRequested(object s, System.EventArgs e) {
      Close();
    }
    
    private void OnCloseClick(object s, System.Windows.RoutedEventArgs e) {
      Close();
    }
    
    private void RestoreWindowPlacement() {
      // Placement is read from the application settings; the third argument is true.
      ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetSettings().FilterProfileColumnWindowLocationAndSize, true);
    }
    
    private void SaveWindowPlacement() {
      ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetSettings().FilterProfileColumnWindowLocationAndSize);
    }
  }
}
