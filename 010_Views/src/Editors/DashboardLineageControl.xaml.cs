/*
 * Shows the lineage of one output column of an action as a vertical, scrollable list: for each
 * node on the lineage path, a table-name heading, then one button per action, an optional note
 * under the button, and a separator before the next node. Clicking a button asks the work area to
 * navigate to that action and then reselects the same column there. ShowLineage stores the
 * resolved column in _metaColumn, and NavigateLineageAction reads it. Navigation does nothing
 * until SetWorkArea has supplied a work area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls.WorkArea;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;

namespace Editors
{
    internal sealed class LineageView : UserControl
    {
        private WorkAreaControl _workArea;

        private readonly StackPanel _stack;
        private readonly ActionsScrollViewer _scroll;
        private MetaColumn _metaColumn;
        private EventHandler _changed;

        public LineageView()
        {
            _stack = ControlFactory.CreateStackPanel(Orientation.Vertical);
            _scroll = ControlFactory.CreateScrollViewer(_stack, false);
            Content = _scroll;
        }

        public WorkAreaControl GetWorkArea()
        {
            return _workArea;
        }

        public void SetWorkArea(WorkAreaControl workArea)
        {
            _workArea = workArea;
        }

        public void ShowLineage(ActionBase action, string columnName)
        {
            // Clearing first means a null action or an unknown column leaves the view empty rather
            // than still showing the previous lineage.
            _stack.Children.Clear();
            if (action == null) return;

            // The column is kept in a field so navigation can reselect it later; if the lookup
            // fails it stays null, which also turns navigation off.
            _metaColumn = ContractsUtil.GetMetaColumn(action.FirstOutput, columnName);
            if (_metaColumn == null) return;

            var lineagePath = ModelServices.GetLineagePath(action, _metaColumn);

            for (var i = 0; i <= lineagePath.Count - 1; i++)
            {
                var node = lineagePath[i];

                var txtTableName = ControlFactory.CreateTextBlock(node.Table.Name, new Thickness(10, 5, 10, 5),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false);
                _stack.Children.Add(txtTableName);

                // Each entry is a tuple, and only Item1, the action, is used.
                foreach (var t in node.Actions)
                {
                    var action2 = t.Item1;
                    // Tag carries the action so Button_Click can recover it from the sender
                    // without any other lookup.
                    ActionButton btn = new ActionButton
                    {
                        Text = action2.LongDisplayName,
                        Image = ActionIcons.GetImage(action2),
                        ToolTip = StringUtil.AbbreviateWithEllipsis(action2.LongDisplayName, 150),
                        Tag = action2
                    };
                    btn.SetImageType(ActionButton.ButtonImageType.ActionImage);
                    btn.SetImagePadding(new Thickness(5));
                    btn.Margin = new Thickness(10, 0, 10, 0);

                    ActionVisualState.ApplyDefaultTextWrapping(btn);

                    btn.Click += Button_Click;
                    _stack.Children.Add(btn);

                    if (!string.IsNullOrEmpty(action2.Note))
                    {
                        // The wider left margin sets the note in from the button above it.
                        var tbkNotes = new LineageActionNoteControl {Note = action2.Note, Margin = new Thickness(52, 3, 10, 3)};
                        _stack.Children.Add(tbkNotes);
                    }
                }

                // Separators go only between nodes, so three nodes get two separators and none
                // follows the last.
                if (i < lineagePath.Count - 1)
                {
                    // FindResource throws if the brush key cannot be resolved from this control's
                    // resource lookup.
                    var sep = new Separator {Margin = new Thickness(10, 5, 10, 0), Background = (Brush) FindResource("MorphLineageSeparatorBrush")};
                    _stack.Children.Add(sep);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var action = (ActionBase) ((ActionButton) sender).Tag;
            NavigateLineageAction(action);
        }

        public void NavigateLineageAction(ActionBase action)
        {
            // Both checks make navigation a no-op until a work area is set and a column has been
            // shown.
            if (_workArea == null) return;
            if (_metaColumn == null) return;
            // The column is reselected only when the work area reports that navigation succeeded.
            if (_workArea.NavigateToAction(action))
            {
                _workArea.SelectedTableControl.SelectMetaColumn(_metaColumn);
            }
        }

        public void SubscribeChanged(EventHandler handler)
        {
            _changed += handler;
        }

        public void UnsubscribeChanged(EventHandler handler)
        {
            _changed -= handler;
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnChanged()
        {
            _changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
