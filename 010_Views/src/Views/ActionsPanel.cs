/*
 * Shows the items of a project or an action in a list and passes action states down to the per-row
 * views. SetProject and SetAction each build a fresh items model and then reset DataContext so the
 * list binds to it. A state that arrives before the control is loaded is kept in a dictionary.
 * OnLoaded replays the kept states and then empties the dictionary.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
  /// <summary>
  /// Shows the items of a project or an action together with their states.
  /// </summary>
  internal sealed partial class ActionsPanel : UserControl
  {
    /// <summary>
    /// Keyed by action, so a second state for the same action before loading replaces the first,
    /// and only the latest is replayed.
    /// </summary>
    private readonly Dictionary<ActionBase, ActionState> pendingStates = new Dictionary<ActionBase, ActionState>();

    public ActionsPanel()
    {
      InitializeComponent();
      DataContext = this;
    }

    public ActionItemsModel ItemsModel { get; private set; }

    public void SetProject(Project project)
    {
      ItemsModel = new ActionItemsModel(project);
      // Re-setting the context makes the item list read the new model.
      DataContext = null;
      DataContext = this;
    }

    public void SetAction(ActionBase action)
    {
      ItemsModel = new ActionItemsModel(action);
      DataContext = null;
      DataContext = this;
    }

    public void SetItemState(ActionBase action, ActionState state)
    {
      if (IsLoaded)
      {
        // The row is the item whose model object is the action's parent, not the action itself.
        // SingleOrDefault throws if more than one item has that model object.
        ActionItem item = ItemsModel.Items.SingleOrDefault(i => ReferenceEquals(i.ModelObject, action.Parent));
        ModelItemsView view = WpfUtil.FindItemControl<ModelItemsView>(ItemsList, item, StringTable.Lookup(1419716577), false);
        if (view != null)
        {
          view.ApplyAction(action, state);
        }
      }
      else
      {
        pendingStates[action] = state;
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      foreach (KeyValuePair<ActionBase, ActionState> pair in pendingStates)
      {
        // WPF sets IsLoaded before it raises the Loaded event, so each call goes straight to a row
        // view. Because of that it never writes back into the dictionary that is being enumerated.
        SetItemState(pair.Key, pair.Value);
      }
      pendingStates.Clear();
    }
  }
}
