/*
 * Shows the lineage path for one column of an action's first output as a vertical list inside a
 * vertical scroll viewer. Each path node gets a table-name title, then one button per action with
 * an optional note under it, and separators go between nodes. ShowLineage rebuilds the list and
 * stores the column it found. A button click passes its action to NavigateToAction2, which needs
 * both a work area set through SetWorkArea and that stored column. A separate Changed event is
 * kept through add, remove and raise methods.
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
using Morph.Workflow.WorkArea;

#nullable enable
namespace App.Dialogs
{
    internal sealed class LineagePanel : UserControl
    {
        private WorkAreaControl workArea;

        private readonly StackPanel stack;

        private readonly ContentHost host;

        /// <summary>
        /// Column resolved by the last ShowLineage that got past the null-action check. It is null
        /// when the column name was not found, which makes NavigateToAction2 do nothing.
        /// </summary>
        private MetaColumn metaColumn;

        private EventHandler changed;

        public LineagePanel()
        {
            this.stack = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            this.host = ControlFactory.AddScrollViewerWithChild(this.stack, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            this.Content = (object) this.host;
        }

        public WorkAreaControl GetWorkArea()
        {
            return this.workArea;
        }

        public void SetWorkArea(WorkAreaControl value)
        {
            this.workArea = value;
        }

        public void ShowLineage(ActionBase action, string columnName)
        {
            // The list is cleared before the checks, so a null action or an unknown column leaves
            // the panel empty.
            this.stack.Children.Clear();
            if (action == null)
                return;

            this.metaColumn = ContractsUtil.GetMetaColumn((MetaDataset) action.FirstOutput, columnName);
            if (this.metaColumn == null)
                return;

            List<LineageNode> path = ModelServices.GetLineagePath(action, this.metaColumn);
            // Index loop, so the last node can be detected and left without a trailing separator;
            // with three nodes, separators follow nodes 0 and 1 only.
            for (int i = 0; i <= path.Count - 1; i++)
            {
                LineageNode node = path[i];
                TextBlock title = ControlFactory.AddTextBlock(node.Table.Name, new Thickness?(new Thickness(10.0, 5.0, 10.0, 5.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, true, null, new double?());
                this.stack.Children.Add((UIElement) title);

                foreach (Tuple<ActionBase, Lineage> entry in node.Actions)
                {
                    ActionBase lineageAction = entry.Item1;
                    // Each button carries its action in Tag, which the click handler reads back;
                    // the tooltip is the display name shortened to 150 characters with an
                    // ellipsis.
                    LineageActionButton button = new LineageActionButton()
                    {
                        Text = lineageAction.LongDisplayName,
                        Image = ActionStatusResolver.FromAction(lineageAction),
                        ToolTip = (object) StringUtil.AbbreviateWithEllipsis(lineageAction.LongDisplayName, 150),
                        Tag = (object) lineageAction
                    };
                    button.SetSpacing(2);
                    button.SetPadding(new Thickness(5.0));
                    button.Margin = new Thickness(10.0, 0.0, 10.0, 0.0);
                    ButtonStyler.ApplyFlatStyle(button);
                    button.Click += (RoutedEventHandler) ((sender, e) =>
                    {
                        ActionBase target = (ActionBase) ((LineageActionButton) sender).Tag;
                        this.NavigateToAction2(target);
                    });
                    this.stack.Children.Add((UIElement) button);

                    if (!string.IsNullOrEmpty(lineageAction.Note))
                    {
                        NoteTextBlock noteTextBlock = new NoteTextBlock();
                        noteTextBlock.Note = lineageAction.Note;
                        // Indented 52, against the buttons' 10, so the note sits beneath its
                        // action's button.
                        noteTextBlock.Margin = new Thickness(52.0, 3.0, 10.0, 3.0);
                        this.stack.Children.Add((UIElement) noteTextBlock);
                    }
                }

                if (i < path.Count - 1)
                {
                    Separator separator = new Separator()
                    {
                        Margin = new Thickness(10.0, 5.0, 10.0, 0.0),
                        Background = (Brush) this.FindResource((object) StringTable.GetString(1113239171))
                    };
                    this.stack.Children.Add((UIElement) separator);
                }
            }
        }

        public void NavigateToAction2(ActionBase action)
        {
            if (this.GetWorkArea() == null || this.metaColumn == null)
                return;
            // The column is selected in the newly selected table control only when navigation
            // reports success.
            if (this.GetWorkArea().NavigateToAction(action))
                this.GetWorkArea().SelectedTableControl.SelectMetaColumn(this.metaColumn);
        }

        public void AddChangedHandler(EventHandler handler)
        {
            this.changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            this.changed -= handler;
        }

        protected void RaiseChanged()
        {
            // Raises with EventArgs.Empty; does nothing when no handler is attached.
            this.changed?.Invoke((object) this, EventArgs.Empty);
        }
    }
}
