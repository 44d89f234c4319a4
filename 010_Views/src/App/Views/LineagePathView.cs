/*
 * Shows the lineage of one column as a vertical list. For each lineage node it adds a header with
 * the table name, then one link button per action with that action's note, and puts separators
 * between nodes. Clicking a button asks the host VisualFlow to show that action and, if it does,
 * selects the column stored by the last ShowLineage call. SetHost must be called before clicks
 * have any effect, and ShowLineage must resolve a column first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;

namespace App.Views
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Not needed for Morph.")]
  internal sealed class LineagePathView : UserControl
  {
    /// <summary>
    /// Host flow used to open actions; null until SetHost, and while null, button clicks do
    /// nothing.
    /// </summary>
    private VisualFlow _flowCanvas;
    private StackPanel _stackPanel;
    private HeaderSectionView _scrollViewer;
    /// <summary>
    /// Column resolved by ShowLineage and reused on every click, so each opened action gets the
    /// same column selected; it is set only when ShowLineage receives a non-null action.
    /// </summary>
    private MetaColumn _metaColumn;
    private event EventHandler _changed;

    public LineagePathView()
    {
      _stackPanel = ControlFactory.MakeStackPanel(Orientation.Vertical, null, null);
      _scrollViewer = ControlFactory.MakeScrollViewer(_stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
      Content = _scrollViewer;
    }

    public VisualFlow GetHost()
    {
      return _flowCanvas;
    }

    public void SetHost(VisualFlow vf)
    {
      _flowCanvas = vf;
    }

    public void ShowLineage(ActionBase ob, string columnName)
    {
      // Clearing first makes each call replace the previous list, so a null action or an unknown
      // column leaves the view empty.
      _stackPanel.Children.Clear();

      if (ob != null)
      {
        // The column name is looked up only among the action's first output.
        _metaColumn = ContractsUtil.GetMetaColumn(ob.FirstOutput, columnName);

        if (_metaColumn != null)
        {
          List<LineageNode> lineagePath = ModelServices.GetLineagePath(ob, _metaColumn);
          // An index loop is used because separator placement needs to know which node is last.
          for (var i = 0; i < lineagePath.Count; i++)
          {
            LineageNode lineageNode = lineagePath[i];

            TextBlock header = ControlFactory.MakeTextBlock(lineageNode.Table.Name, new Thickness(10, 5, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, true, null);

            _stackPanel.Children.Add(header);

            // Only the action (Item1) of each pair is shown; the Lineage value is not read here.
            foreach (Tuple<ActionBase, Lineage> tuple in lineageNode.Actions)
            {
              var lineageAction = tuple.Item1;
              ActionButton2 button = new ActionButton2();
              button.Text = lineageAction.LongDisplayName;
              button.Image = ActionIcons.ImageForCommand(lineageAction);
              // The tooltip is cut to 150 characters with an ellipsis, while the button text keeps
              // the full name.
              button.ToolTip = StringUtil.AbbreviateWithEllipsis(lineageAction.LongDisplayName, 150);
              // The Tag carries the action back to OnLineageAction when the button is clicked.
              button.Tag = lineageAction;
              button.SetTextWeight(2);
              button.SetBorderWidth(new Thickness(5));
              button.Margin = new Thickness(10, 0, 10, 0);
              ControlHelpers.AsCommandLink(button);
              button.Click += OnLineageAction;
              _stackPanel.Children.Add(button);

              if (!string.IsNullOrEmpty(lineageAction.Note))
              {
                NoteBlock note = new NoteBlock();
                note.Note = lineageAction.Note;
                // The 52-unit left margin indents the note beneath its action button.
                note.Margin = new Thickness(52, 3, 10, 3);
                _stackPanel.Children.Add(note);
              }
            }

            // A separator goes only between nodes: with three nodes, it follows nodes 0 and 1 but
            // not node 2.
            if (i < lineagePath.Count - 1)
            {
              Separator separator = new Separator();
              separator.Margin = new Thickness(10, 5, 10, 0);
              // FindResource throws if "SeparatorBrush" cannot be resolved from this control's
              // resource lookup.
              separator.Background = (Brush)FindResource("SeparatorBrush");
              _stackPanel.Children.Add(separator);
            }
          }
        }
      }
    }

    private void OnLineageAction(object sender, RoutedEventArgs e)
    {
      // The sender is a button built in ShowLineage, whose Tag holds its action.
      var action = (ActionBase)((FrameworkElement)sender).Tag;
      SelectColumnForAction(action);
    }

    public void SelectColumnForAction(ActionBase lineageAction)
    {
      if (GetHost() == null || _metaColumn == null) return;
      // The column is selected only when the host reports that it showed the action.
      if (GetHost().ShowAction(lineageAction))
      {
        GetHost().VisualProperties().SelectMetaColumn(_metaColumn);
      }
    }

    public void AddChangedHandler(EventHandler e)
    {
      _changed += e;
    }

    public void RemoveChangedHandler(EventHandler e)
    {
      _changed -= e;
    }

    private void RaiseChanged() { if (_changed != null) _changed(this, EventArgs.Empty); }
  }
}
