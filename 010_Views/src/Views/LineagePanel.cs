/*
 * Shows the lineage of one output column as a vertically stacked, scrollable list. For each node
 * of the lineage path it adds a table-name label, then one action item per action on that node,
 * with separators between nodes. Clicking an action asks the work area to navigate to it and then
 * reselects the remembered column there. A content-changed event uses lock-free add and remove so
 * subscribers can be changed from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.Workflow.WorkArea;

namespace Views
{
    internal sealed class LineagePanel :
        UserControl
    {
        /// <summary>
        /// Stays null until SetWorkArea is called; while null, clicking an action does nothing.
        /// </summary>
        private WorkAreaControl workArea;
        private readonly StackPanel lineageStack;
        private readonly ScrollHost mainScroller;

        public LineagePanel()
        {
            lineageStack = ControlFactory.CreateStackPanel(
                Orientation.Vertical,
                null,
                null,
                System.Windows.HorizontalAlignment.Stretch,
                System.Windows.VerticalAlignment.Stretch);

            mainScroller = ControlFactory.CreateContentScroller(
                lineageStack,
                false,
                null,
                System.Windows.Controls.ScrollBarVisibility.Disabled,
                System.Windows.Controls.ScrollBarVisibility.Auto,
                null);

            Content = mainScroller;
        }

        /// <summary>
        /// Only assigned when ShowLineage gets a non-null action, so a call with a null action
        /// keeps the column from the previous call.
        /// </summary>
        private Morph.FSContracts.MetaColumn selectedColumn;

        public WorkAreaControl GetWorkArea() => workArea;

        public void SetWorkArea(WorkAreaControl control) => workArea = control;

        public void ShowLineage(ActionBase? action, string columnName)
        {
            // Clearing first makes each call a full redraw; a null action or an unknown column
            // leaves the panel empty.
            lineageStack.Children.Clear();
            if (action is not null)
            {
                // Null here means the name is not among the action's first output columns, and no
                // lineage is drawn.
                selectedColumn = Morph.CSContracts.Util.ContractsUtil.GetMetaColumn(action.FirstOutput, columnName);

                if (selectedColumn is not null)
                {
                    var path = Morph.Engine.ModelServices.GetLineagePath(action, selectedColumn);

                    // Equivalent to index < Count; an empty path adds nothing.
                    for (var index = 0; index <= path.Count - 1; index++)
                    {
                        var node = path[index];

                        var label = ControlFactory.CreateTextBlock(
                            node.Table.Name,
                            new Thickness(10, 5, 10, 5),
                            System.Windows.HorizontalAlignment.Stretch,
                            System.Windows.VerticalAlignment.Center,
                            false,
                            false,
                            true,
                            null,
                            null);

                        lineageStack.Children.Add(label);

                        foreach (var item in node.Actions)
                        {
                            ActionItemControl actionItem = new ActionItemControl()
                            {
                                Margin = new Thickness(10, 5, 10, 5)
                            };
                            actionItem.Bind(
                                item.Item1,
                                item.Item1.LongDisplayName,
                                false,
                                false);
                            // Every action item shares OnActionSelected, which reads the action
                            // back from the sender.
                            actionItem.AddSelected(OnActionSelected);

                            lineageStack.Children.Add(actionItem);
                        }

                        // Separators go only between nodes: a three-node path gets two.
                        if (index < path.Count - 1)
                        {
                            // FindResource throws if the brush key cannot be found.
                            System.Windows.Controls.Separator separator = new System.Windows.Controls.Separator()
                            {
                                Margin = new Thickness(10, 5, 10, 0),
                                Background = (System.Windows.Media.Brush)
                                    FindResource(ResourceStrings.ResolveString(548603512))
                            };

                            lineageStack.Children.Add(separator);
                        }
                    }
                }
            }
        }

        private void OnActionSelected(object? sender, System.Windows.RoutedEventArgs e)
        {
            // The cast relies on this handler being attached only to ActionItemControl instances.
            ActionBase action = ((ActionItemControl)sender!).Action;
            NavigateToAction2(action);
        }


        public void NavigateToAction2(ActionBase action)
        {
            if (GetWorkArea() is not null && selectedColumn is not null)
            {
                // The column is selected only if navigation succeeded, so a failed navigation
                // leaves the selection alone.
                if (GetWorkArea().NavigateToAction(action))
                    GetWorkArea().SelectedTableControl.SelectMetaColumn(selectedColumn);
            }
        }


        /// <summary>
        /// Compare-and-swap loop: combine the handler into a snapshot, then store it only if the
        /// field still holds that snapshot. If another thread changed it in between,
        /// CompareExchange returns the newer value and the loop retries with it.
        /// </summary>
        public void AddContentChanged(System.EventHandler handler)
        {
            System.EventHandler? current = contentChanged;
            System.EventHandler? previous;
            do
            {
                previous = current;
                var combined = (System.EventHandler)System.Delegate.Combine(previous, handler)!;
                current = System.Threading.Interlocked.CompareExchange(
                    ref contentChanged,
                    combined,
                    previous);
            } while (current != previous);
        }


        public void RemoveContentChanged(System.EventHandler handler)
        {
            System.EventHandler? current = contentChanged;
            System.EventHandler? previous;
            do
            {
                previous = current;
                // Delegate.Remove returns the list unchanged if the handler is absent, and null
                // when the last handler is removed.
                var remaining = (System.EventHandler?)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(
                    ref contentChanged,
                    remaining,
                    previous);
            } while (current != previous);
        }


        private System.EventHandler? contentChanged = null;

        /// <summary>
        /// The null-conditional reads the field once, so a removal racing with this call cannot
        /// make it invoke null.
        /// </summary>
        protected void RaiseContentChanged() =>
            contentChanged?.Invoke(this, EventArgs.Empty);
    }
}
