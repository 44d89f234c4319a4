/*
 * Shows a table's actions as a vertical, scrollable list of buttons and lets the user select,
 * remove, add and reorder them by drag and drop. Refresh rebuilds every row from the table's
 * action list and restores the table's stored scroll offset; the scroll handler keeps that offset
 * current. A mouse move with the left button pressed creates an ActionDragDropHandler that the
 * per-button drag events forward to. While that handler is set, Refresh does nothing; the drop
 * clears it and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using Views;

namespace  Morph.Workflow.WorkArea.Sidebar
{
    /// <summary>
    /// Panel listing the actions of a table.
    /// </summary>
    internal class TableActionsControl : UserControl
    {
        /// <summary>Grid holding the action buttons.</summary>
        private readonly Grid _grid;
        /// <summary>Scroll wrapper allowing the buttons panel to scroll vertically.</summary>
        private readonly ScrollHost _scrollViewer;
        /// <summary>Helper for drag and drop.</summary>
        private ActionDragDropHandler? _dragDropHelper;

        /// <summary>Creates a new <see cref="TableActionsControl"/>.</summary>
        public TableActionsControl()
        {
            AllowDrop = true;
            _grid = new Grid { Margin = new Thickness(10, 0, 10, 0) };
            // Horizontal scrolling is disabled and vertical scrolling appears only when needed, so
            // the buttons keep the panel's width.
            _scrollViewer = ControlFactory.CreateContentScroller(_grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            _scrollViewer.EnableDragScrolling();
            Content = _scrollViewer;
        }

        /// <summary>Gets or sets the table whose actions this panel presents.</summary>
        public WorkspaceTableControl? TableControl { get; set; }

        /// <summary>Gets the work area of the table.</summary>
        public WorkAreaControl WorkArea => TableControl!.WorkArea;

        /// <summary>Gets or sets a value indicating whether an Add button is shown.</summary>
        public bool CanAdd { get; set; }

        /// <summary>
        /// Stores the offset on the table control, so the next Refresh of this or a later panel for
        /// the same table scrolls back to it.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            TableControl!.SidebarVerticalScrollOffset = _scrollViewer.VerticalOffset;
        }

        /// <summary>Refreshes the content of this control.</summary>
        public void Refresh()
        {
            //during drag and drop do not change anything
            if (_dragDropHelper != null) { return; }

            // Both children and row definitions are cleared, so each Refresh rebuilds the list
            // from scratch and rows do not pile up.
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            // Numbering starts at 1, so the first action's title is formatted with 1 and its
            // display name.
            var actionNo = 1;

            foreach (var action in TableControl!.Table.Actions)
            {
                var title = string.Format(Localizer.Localize("that at index 'that' which has name 'that'"),
                                          actionNo, action.LongDisplayName);
                var button = new ActionItemControl();
                // The button is shown checked only when its action is the table's active action.
                button.Bind(action, title, action == TableControl.ActiveAction, true);
                button.AddSelected(btnAction_Click);
                button.AddHovered(btnAction_BigMouseMove);
                button.DragEnter += btnAction_DragEnter;
                button.DragLeave += btnAction_DragLeave;
                button.DragOver += btnAction_DragOver;
                button.Drop += btnAction_Drop;
                button.AddChanged(btnAction_RemoveRequest);

                // Each button gets its own new row, so rows follow the order of Table.Actions.
                _grid.AddGridRow();
                button.AddToGrid(_grid, 0, -1);
                actionNo++;
            }

            // The Add button is added after the loop, so it is always the last row, below all
            // actions.
            if (CanAdd)
            {
                var label = Localizer.Localize("that at index 'that' which has name 'that'");
                var icon = ResourceLoader.GetImage("Add");
                var width = Localizer.LocalizeDouble("that at index 'that' which has name 'that'", 140);

                var addButton = ControlFactory.CreateImageTextButton(label, icon, width, null, 28, 28,
                                                                     new Thickness(0, 10, 5, 0),
                                                                     new Thickness(3),
                                                                     HorizontalAlignment.Center,
                                                                     VerticalAlignment.Center,
                                                                     "that at index 'that' which has name 'that'",
                                                                     Orientation.Horizontal,
                                                                     null,
                                                                     btnAdd_Click);
                _grid.AddGridRow();
                addButton.AddToGrid(_grid, 0, -1);
            }

            // The handler is removed before it is added, so repeated Refresh calls leave exactly
            // one subscription, attached from the first Refresh on.
            _scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
            _scrollViewer.ScrollToVerticalOffset(TableControl.SidebarVerticalScrollOffset);
            _scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
        }

        /// <summary>Sets the initial focus to the first action button once loaded.</summary>
        public void SetInitialFocus()
        {
            // The focus waits for Loaded because the buttons are focusable only once the control
            // is in the visual tree; each call adds another handler.
            Loaded += (sender, e) =>
            {
                // Nothing is focused when the table has no actions.
                ActionButtons.FirstOrDefault()?.Focus();
            };
        }

        /// <summary>Gets the action buttons.</summary>
        private List<ActionItemControl> ActionButtons => _grid.Children.OfType<ActionItemControl>().ToList();

        /// <summary>Finds a button of an action.</summary>
        private ActionItemControl? FindActionButton(ActionBase? action)
        {
            if (action == null) { return null; }
            // SingleOrDefault throws if two buttons carry the same action in Tag and returns null
            // if none does.
            return ActionButtons.SingleOrDefault(b => b.Tag == action);
        }

        /// <summary>
        /// Unchecks every button, then checks only the one for the table's active action, if any.
        /// </summary>
        private void ShowActiveAction()
        {
            ActionButtons.ForEach(b => b.SetChecked(false));
            var activeButton = FindActionButton(TableControl!.ActiveAction);
            activeButton?.SetChecked(true);
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Leaves diagram mode first, so the navigation goes to the normal work area view.
            if (WorkArea.DiagramMode) { WorkArea.AppControl.SwitchFromDiagramMode(); }

            var action = ((ActionItemControl)sender).Action!;
            WorkArea.NavigateToAction(action);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            WorkArea.SideBar.ShowDownloadNewWizard(true, string.Empty, string.Empty);
        }

        private void btnAction_BigMouseMove(object sender, MouseEventArgs e)
        {
            // Only a move with the left button held starts a drag; plain hovering does nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Setting the helper first makes Refresh a no-op, so a refresh triggered by the
                // steps below cannot rebuild the buttons while they are being dragged.
                _dragDropHelper = new ActionDragDropHandler(Orientation.Vertical, TableControl!, this, ActionButtons.Cast<Control>().ToList());

                var button = (ActionItemControl)sender;
                var action = button.Action!;
                // The dragging flag is set only around SetActiveAction, so the sidebar can tell
                // this selection apart from a normal one.
                WorkArea.SideBar.SetActionDragging(true);
                //temporary set the current action to the drag source to show its properties
                TableControl!.SetActiveAction(action, true);
                WorkArea.SideBar.SetActionDragging(false);
                // The grid is not rebuilt during the drag, so the check marks are updated here by
                // hand.
                ShowActiveAction();
                TableControl.InitializeDragDropHelper();
                _dragDropHelper.BeginDrag(button, new List<ActionBase> { action });
                // Clears the helper once BeginDrag returns, so later Refresh calls rebuild the
                // list again.
                _dragDropHelper = null;
            }
        }

        private void btnAction_DragEnter(object sender, DragEventArgs e)
        {
            // Events are forwarded only while a drag started from this panel is running; otherwise
            // the helper is null and nothing happens.
            _dragDropHelper?.DragEnter((ActionItemControl)sender, e);
        }

        private void btnAction_DragLeave(object sender, DragEventArgs e)
        {
            _dragDropHelper?.ResetDropIndicator();
        }

        private void btnAction_DragOver(object sender, DragEventArgs e)
        {
            _dragDropHelper?.DragOver((ActionItemControl)sender, e);
        }

        private void btnAction_Drop(object sender, DragEventArgs e)
        {
            // Auto-scroll is stopped before the drop is handled, because OnDragLeave is not what
            // ends this drag.
            _scrollViewer.EndAutoScroll();
            _dragDropHelper?.Drop((ActionItemControl)sender, e);
            _dragDropHelper = null;
            // Rebuilds the list that Refresh skipped during the drag, so it shows the new action
            // order.
            Refresh();
        }

        private void btnAction_RemoveRequest(object sender, EventArgs e)
        {
            // As with a click, diagram mode is left before the action is removed from the selected
            // table.
            if (WorkArea.DiagramMode) { WorkArea.AppControl.SwitchFromDiagramMode(); }

            var action = ((ActionItemControl)sender).Action!;
            WorkArea.RemoveActionsFromSelectedTable(new List<ActionBase> { action });
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Auto-scrolling lets a drag near the edge of the panel scroll it, so hidden rows can
            // be reached as drop targets.
            _scrollViewer.BeginAutoScroll();
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            _scrollViewer.EndAutoScroll();
            base.OnDragLeave(e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Only data carrying an ActionBase updates auto-scroll and reaches the base handler;
            // other dragged data is ignored.
            if (e.Data.GetDataPresent(typeof(ActionBase)))
            {
                _scrollViewer.UpdateAutoScroll(e);
                base.OnPreviewDragOver(e);
            }
        }
    }
}
