/*
 * Builds a search panel that lists catalogued actions whose name or help text contains the typed
 * text, grouped under one header per purpose, and re-raises activation of a listed action as its
 * own ActionSelected event. RefreshSearch waits for a pause in typing and lets only one search run
 * at a time, using a one-slot semaphore and a cancellation source that each new call replaces.
 * Display then fills the list view, yielding to the UI every ten matches, and adds a footer button
 * that counts the matching local actions.
 */
namespace App.Views {
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using Morph.CSContracts;
  using Morph.CSContracts.Localization;
  using Morph.CSContracts.Util;

  sealed class ActionSearchPanel : UserControl {

    /// <summary>
    /// Raised with the same string and action pair that the list view reports when one of its items
    /// is activated.
    /// </summary>
    public event ObjectEventHandler<Tuple<string, ActionItem>> ActionSelected;

    ActionListView vlb;

    /// <summary>
    /// One-slot gate, so a new RefreshSearch only replaces the cancellation source and starts
    /// Display after the previous run has released it.
    /// </summary>
    readonly SemaphoreSlim actCatSem = new SemaphoreSlim(initialCount: 1, maxCount: 1);

    /// <summary>
    /// CancellationToken for Cancellation of whatever search is running
    /// </summary>
    CancellationTokenSource actCatCancellationToken = new CancellationTokenSource();

    TextBlock msgBox;
        
    public ActionSearchPanel() {     
      DockPanel dockPanel = new DockPanel { LastChildFill = true, Focusable = false };

      msgBox = ScrollHostFactory.CreateTextBlock(Localize("This is the message box"), new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
      // Starts collapsed and is added before the list view, so it docks above the list, which
      // fills the rest of the panel.
      msgBox.Visibility = Visibility.Collapsed;
      dockPanel.Children.Add(msgBox);
      DockPanel.SetDock(msgBox, Dock.Top);

      vlb = new ActionListView();
      vlb.SubscribeItemActivated(new ObjectEventHandler<Tuple<string, ActionItem>>(VlbItemActivated));
      dockPanel.Children.Add(vlb);

      Content = dockPanel;
    }

    /// <summary>
    /// Called on each change of the search text. Typing "ab" then "abc" within 200 ms cancels the
    /// first call during its delay, which ends in the TaskCanceledException catch and releases the
    /// semaphore, so only "abc" is displayed.
    /// </summary>
    public async void RefreshSearch(string searchText) {
      // Cancels the running call before waiting for the semaphore, so that call gives up early and
      // frees the slot quickly.
      actCatCancellationToken.Cancel();
      await actCatSem.WaitAsync();
      try {
        // The previous holder has already released the semaphore, so this source is no longer in
        // use when it is disposed and replaced.
        actCatCancellationToken.Dispose();
        actCatCancellationToken = new CancellationTokenSource();
        // Wait for 200 ms of silence in search text field
        await Task.Delay(200, actCatCancellationToken.Token);
        await Display(searchText, actCatCancellationToken.Token);
      }
      catch(TaskCanceledException) {
        // Old task is cancelled (too quick)
      }
      finally {
        actCatSem.Release();
      }
    }
        
    private PropertiesPanel ParentPropertiesPanel {
      get {
        return WpfUtil.FindParentByType<PropertiesPanel>(this);
      }
    }

    /// <summary>
    /// Display the actions of every category that match the search text.
    /// </summary>
    private async Task Display(string searchText, CancellationToken cancellationToken) {
      int count = 0;
      vlb.ClearRows();
      // Text of fewer than two characters leaves the list cleared and adds no rows.
      if (searchText?.Length < 2) {
        return;
      }

      string[] purposes = new string[] { Localize("User1"), StringResources.GetString(1620345707), StringResources.GetString(1620345700), StringResources.GetString(1620345620), StringResources.GetString(1620345601) };
      foreach (var purpose in purposes) {
        List<ActionDescriptor> col = ActionCatalogQuery.GetActions(purpose);
        bool itemsFound = false;
        foreach (var p in col) {
          if (MatchesSearch(p, searchText)) {
            // A purpose header is added at most once, before its first match, and only if the list
            // has no header for that item's category yet.
            if (!itemsFound && !vlb.HasHeader(p.GetCategory())) {
              vlb.AddHeader(purpose);
              itemsFound = true;
            }
            vlb.AddItem(p, 10);
            count++;
            // Yields after the 10th, 20th, 30th match and so on, letting the UI render and handle
            // input during long result lists.
            if (count >= 10 && count % 10 == 0) {
              await Task.Yield();
            }
          }
          // Checked after every action of every purpose, so a newer search stops this one partway
          // through and keeps the rows added so far.
          if (cancellationToken.IsCancellationRequested) {
            return;
          }
        }
      }

      // Counts matches in the local catalog from the settings. The footer wording depends on
      // whether any catalog rows were listed above.
      int localCount = 0;
      foreach (var action in AppContext.GetSettings().ActionCatalog.GetActions()) {
        if (MatchesSearch(action, searchText)) {
          localCount++;
        }
      }
      if (localCount > 0) {
        string msg= string.Empty;
        if (vlb.HasItems()){            
            msg = (localCount == 1) ? (string.Format(Localize("Total of {0} local action"), localCount)) : (string.Format(Localize("Total of {0} local actions"), localCount));
        } else {
            msg = (localCount == 1) ? (string.Format(Localize("{0} local action found"), localCount)) : (string.Format(Localize("{0} local actions found"), localCount));            
        }
        ActionButton actions_btn = ScrollHostFactory.CreateButton(msg, new Thickness(10), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null);
        // The parent panel is looked up when the button is clicked. If there is none, the click
        // does nothing.
        actions_btn.Clicked += delegate {
          var panel = ParentPropertiesPanel;
          if (panel != null) {
            panel.ShowLocalActions(searchText);
          }
        };
        vlb.AddFooter(actions_btn);
      }
    }

    public bool GetGroupByCategory() {
      return vlb.GetGroupByCategory();
    }

    public bool GetShowDescriptions() {
      return vlb.GetShowDescriptions();
    }

    public void SetGroupByCategory(bool value) {
      vlb.SetGroupByCategory(value);
    }

    /// <summary>
    /// Empty or whitespace criteria match every action. Otherwise the action matches when either
    /// its display name or its mini help contains the criteria, ignoring case.
    /// </summary>
    public static bool MatchesSearch(ActionDescriptor action, string searchCriteria) {
      if (string.IsNullOrWhiteSpace(searchCriteria)) {
        return true;
      }
      return StringUtil.StringContainsCaseInsensitive(action.DisplayName, searchCriteria)
        || StringUtil.StringContainsCaseInsensitive(action.MiniHelp, searchCriteria);
    }

    protected void RaiseActionSelected(ObjectEventArgs<Tuple<string, ActionItem>> a) {
      var handler = ActionSelected;
      if (handler != null) {
        handler(this, a);
      }
    }

    protected void RaiseActionSelected(string str, ActionItem actionItem) {
      RaiseActionSelected(new ObjectEventArgs<Tuple<string, ActionItem>>(new Tuple<string, ActionItem>(str, actionItem)));
    }

    /// <summary>
    /// Convenience method to localise strings for this class
    /// </summary>
    protected string Localize(string str) {
      // Falls back to an empty string, so callers never receive null.
      return Localizer.Localize(this, str) ?? string.Empty;
    }

    /// <summary>
    /// Passes on activation of actions
    /// </summary>
    void VlbItemActivated(object sender, ObjectEventArgs<Tuple<string, ActionItem>> args) {
      RaiseActionSelected(args);
    }
  }
}
