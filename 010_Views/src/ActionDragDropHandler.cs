using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;
using Table = Morph.CSContracts.Table;

/// <summary>
/// The class contains logic for drag and drop.
/// Whenever an action is moved, it goes through this class.
/// </summary>
internal sealed class ActionDragDropHandler {
    #region Properties, Fields and Constructors

    /// <summary>
    /// The orientation of the control the helper is based on.
    /// </summary>
    private readonly Orientation _orientation;

    /// <summary>
    /// The work area the helper works with.
    /// </summary>
    private readonly WorkAreaControl _workAreaControl;

    /// <summary>
    /// The workspace control the helper works with.
    /// </summary>
    private readonly WorkspaceControl _workspaceControl;

    /// <summary>
    /// The table control the helper works with.
    /// </summary>
    private readonly WorkspaceTableControl _workspaceTableControl;

    /// <summary>
    /// The control in the table control the helper works with.
    /// </summary>
    private readonly Control _workspaceTableControlParentControl;

    /// <summary>
    /// The controls that will allow a drag over.
    /// </summary>
    private readonly List<Control> _allowedDragOverControls;

    /// <summary>
    /// The adorner.
    /// </summary>
    private Adorner _adorner;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="orientation">The orientation of the control the helper is based on.</param>
    /// <param name="workspaceTableControl">The table control the helper works with.</param>
    /// <param name="workspaceTableControlParentControl">The control in the table control the helper works with.</param>
    /// <param name="allowedDragOverControls">The controls that will allow a drag over.</param>
    public ActionDragDropHandler(Orientation orientation, WorkspaceTableControl workspaceTableControl, Control workspaceTableControlParentControl, List<Control> allowedDragOverControls) {

        // Set values
        _orientation = orientation;
        _workspaceTableControl = workspaceTableControl;
        _workspaceControl = workspaceTableControl.Workspace;
        // The work area is read through the workspace, so a table without a workspace leaves it
        // null and every drag method then returns early.
        _workAreaControl = GetWorkspace()?.WorkArea;
        _workspaceTableControlParentControl = workspaceTableControlParentControl;
        _allowedDragOverControls = allowedDragOverControls;
    }

    public Orientation GetOrientation() {
        return _orientation;
    }

    public WorkAreaControl GetWorkArea() {
        return _workAreaControl;
    }

    public WorkspaceControl GetWorkspace() {
        return _workspaceControl;
    }

    public WorkspaceTableControl GetTableControl() {
        return _workspaceTableControl;
    }

    public Control GetAnchorControl() {
        return _workspaceTableControlParentControl;
    }

    public List<Control> GetControls() {
        return _allowedDragOverControls;
    }

    #endregion Properties, Fields and Constructors

    #region Methods

    /// <summary>
    /// This method starts the drag and drop.
    /// </summary>
    /// <param name="dragStartControl">The control that a drag and drop operation was started for.</param>
    /// <param name="draggedObjects">The actions that is being moved.</param>
    public void BeginDrag(Control dragStartControl, List<ActionBase> draggedObjects) {

        if (CollectionUtil.IsListNullOrEmpty(draggedObjects) || GetWorkArea() == null) {
            return;
        }

        // Sandbox and derive actions are never draggable, and one of them in the selection blocks
        // the whole drag.
        if (draggedObjects.Any(TableActions.IsSandboxOrDerive)) {
            return;
        }

        if (GetWorkArea().SideBar.VisibleInToolbox(true) == false) {
            return;
        }

        // Show action dropzones
        GetWorkspace().ShowActionDropZones(draggedObjects.Count > 1, GetTableControl());
        // Hover buttons appear only when the handler is anchored on the table's view control.
        if (GetAnchorControl() == GetTableControl().ViewControl) {
            GetWorkArea().SideBar.ShowActionHoverButtons(draggedObjects.Count > 1);
        }

        // Create DataObject and start DragDrop
        DataObject data = new(typeof(List<ActionBase>), draggedObjects);
        // DoDragDrop blocks until the drop or cancel completes, so the drop zones below are hidden
        // only after the drop has been handled.
        DragDrop.DoDragDrop(dragStartControl, data, DragDropEffects.Move | DragDropEffects.Copy);

        // Hide action drag zones
        GetWorkspace().HideActionDropZones();
        GetWorkArea().SideBar.HideActionHoverButtons();
    }

    /// <summary>
    /// Determines whether the dragged actions may be dropped on the given control.
    /// </summary>
    /// <param name="allowedDragControl"></param>
    /// <param name="eventArgs"></param>
    /// <param name="insertAfterAction"></param>
    /// <returns></returns>
    public bool CanAcceptDrop(Control allowedDragControl, DragEventArgs eventArgs, out bool insertAfterAction) {

        // Always disallow by default
        eventArgs.Effects = DragDropEffects.None;
        insertAfterAction = false;

        if (GetWorkArea() == null) {
            return false;
        }

        if (!eventArgs.Data.GetDataPresent(typeof(List<ActionBase>))) {
            eventArgs.Handled = true;
            return false;
        }

        // Holding Ctrl turns a move into a copy, and the same check is repeated in Drop so both
        // agree.
        bool isCopyOperation = (eventArgs.KeyStates & DragDropKeyStates.ControlKey) != 0;

        // Obtain correct values
        List<ActionBase> draggedList = (List<ActionBase>)eventArgs.Data.GetData(typeof(List<ActionBase>));
        ActionBase draggedAction = (ActionBase)allowedDragControl.Tag;

        // Don't allow drag for same tag
        if (draggedList.Contains(draggedAction) && isCopyOperation == false) {
            return false;
        }

        if (draggedList.Any(TableActions.IsSandboxOrDerive)) {
            return false;
        }

        // A sandbox or derive target always takes the drop after itself, never before it.
        if (TableActions.IsSandboxOrDerive(draggedAction)) {
            insertAfterAction = true;
        } else {
            // Determine where the user is dropping the item
            Point p = eventArgs.GetPosition(allowedDragControl);
            // The drop goes after the target when the pointer is past its middle, e.g. X 30 on a
            // 50 wide tile inserts after it.
            insertAfterAction = GetOrientation() == Orientation.Horizontal ? p.X > allowedDragControl.ActualWidth / 2 : p.Y > allowedDragControl.ActualHeight / 2;
        }

        // Only the first dragged action's table is checked, so all dragged actions are assumed to
        // share one table.
        Table dragTable = draggedList[0].Table;
        // Handle actions without a table
        if (dragTable is null) {
            eventArgs.Effects = DragDropEffects.Move;
            return true;
        }

        // From one table to same table, moving an action close to the position it already had
        if (dragTable == draggedAction.Table) {
            // These indexes only matter for a move within the same table, where dropping right
            // next to the block would leave the order unchanged.
            int intitialIndex = dragTable.Actions.IndexOf(draggedList[0]);
            int lastIndex = dragTable.Actions.IndexOf(draggedList[^1]);
            int draggedActionIndex = draggedAction.Table.Actions.IndexOf(draggedAction);

            // Disallow if it's dragged off to itself
            if (isCopyOperation == false && intitialIndex == draggedActionIndex + 1 && insertAfterAction) {
                return false;
            }

            // Disallow if it's dragged close to itself
            if (isCopyOperation == false && lastIndex == draggedActionIndex - 1 && insertAfterAction == false) {
                return false;
            }
        }

        eventArgs.Effects = isCopyOperation ? DragDropEffects.Copy : DragDropEffects.Move;

        return true;
    }

    /// <summary>
    /// This method handles the OnDrop event.
    /// </summary>
    /// <param name="allowedDragControl"></param>
    /// <param name="eventArgs">Available data.</param>
    public void Drop(Control allowedDragControl, DragEventArgs eventArgs) {
        HideDropIndicator();

        // The checks are repeated here because the drag state may have changed since the last
        // DragOver.
        if (!CanAcceptDrop(allowedDragControl, eventArgs, out bool insertAfterAction)) {
            return;
        }

        int controlIndex = GetControls().IndexOf(allowedDragControl);
        // The insert index counts controls, e.g. control 3 with insert after gives index 4.
        int insertedControlIndex = controlIndex + (insertAfterAction ? 1 : 0);

        // Get the list of actions being dragged 
        List<ActionBase> draggedList = (List<ActionBase>)eventArgs.Data.GetData(typeof(List<ActionBase>));
        ActionBase insertAfterControlAction = (ActionBase)allowedDragControl.Tag;

        bool isCopyOperation = (eventArgs.KeyStates & DragDropKeyStates.ControlKey) != 0;
        Table dragTable = draggedList[0].Table;

        // Actions without a table are added to this table
        if (dragTable == null) {
            // Actions without a table are added through the selected table, so this table must be
            // selected first.
            GetWorkArea().SelectedTableControl = GetTableControl();
            GetWorkArea().AddActionsToSelectedTable(draggedList, insertedControlIndex);
        } else if (dragTable == insertAfterControlAction.Table) {
            if (isCopyOperation) {
                GetWorkArea().CopyActionsToTable(draggedList, GetTableControl(), insertedControlIndex);
            } else {
                // SingleOrDefault throws if more than one control carries the first dragged action
                // as its tag.
                Control removeControl = GetControls().SingleOrDefault(control => control.Tag == draggedList[0]);

                // Moving down inside the current table shifts the target index by one.
                if (GetControls().IndexOf(removeControl) < controlIndex) {
                    insertedControlIndex -= 1;
                }

                GetWorkArea().MoveActionsInTable(draggedList, insertedControlIndex);
            }
        } else if (isCopyOperation) {
            GetWorkArea().CopyActionsToTable(draggedList, GetTableControl(), insertedControlIndex);
        } else {
            GetWorkArea().MoveActionsToTable(draggedList, GetTableControl(), insertedControlIndex);
        }

        eventArgs.Handled = true;
    }

    #endregion Methods

    #region Adorner methods

    /// <summary>
    /// Shows the drop indicator when the dragged actions may be dropped on the control.
    /// </summary>
    /// <param name="allowedDragControl"></param>
    /// <param name="eventArgs"></param>
    public void DragEnter(Control allowedDragControl, DragEventArgs eventArgs) {
        if (CanAcceptDrop(allowedDragControl, eventArgs, out bool insertAfterAction)) {
            ShowDropIndicator(allowedDragControl, insertAfterAction);
        }
    }

    public void ResetDropIndicator() {
        HideDropIndicator();
    }

    public void DragOver(Control allowedDragControl, DragEventArgs eventArgs) {
        if (CanAcceptDrop(allowedDragControl, eventArgs, out bool insertAfterAction)) {
            // The indicator is rebuilt only when the target or the before/after side changes,
            // which avoids flicker on every DragOver.
            if (_adorner is null || _adorner.AdornedElement != allowedDragControl || HasCorrectInsertAdornerPosition() != insertAfterAction) {
                HideDropIndicator();
                ShowDropIndicator(allowedDragControl, insertAfterAction);
            }
        } else {
            HideDropIndicator();
        }

        // Handle
        eventArgs.Handled = true;
    }

    /// <summary>
    /// This method adds an adorner once onto the drop location
    /// </summary>
    /// <param name="allowedDragControl"></param>
    /// <param name="insertAfterAction"></param>
    public void ShowDropIndicator(Control allowedDragControl, bool insertAfterAction) {
        // Only one adorner exists at a time, so a caller must hide the old one before showing a
        // new one.
        if (_adorner != null) {
            return;
        }

        // There are cases where the allowedDragControl is no longer visible, 
        // if the user managed to hit it with the mouse, after a drag starts. 
        // We simply do nothing.
        if (allowedDragControl.IsVisible == false) {
            return;
        }

        // Horizontal tables get an offset marker and vertical ones a resize guide, and
        // HasCorrectInsertAdornerPosition casts by that same rule.
        _adorner = GetOrientation() != Orientation.Vertical ? new OffsetMarkerAdorner(allowedDragControl, insertAfterAction, 0d, null) :
            // Vertical
            new ResizeGuideAdorner(allowedDragControl, insertAfterAction, 0d, 0d, null);

        AdornerLayer.GetAdornerLayer(GetAnchorControl()).Add(_adorner);
    }

    /// <summary>
    /// This method removes the adorner on the drop location
    /// </summary>
    public void HideDropIndicator() {
        if (_adorner != null) {
            // Removal uses the anchor control's layer, the same layer the adorner was added to.
            AdornerLayer.GetAdornerLayer(GetAnchorControl()).Remove(_adorner);
            _adorner = null;
        }
    }

    private bool HasCorrectInsertAdornerPosition() {
        bool returnValue = false;

        if (_adorner is not null) {
            returnValue = GetOrientation() == Orientation.Horizontal
            ? ((OffsetMarkerAdorner)_adorner).AreMarkersShown()
            : ((ResizeGuideAdorner)_adorner).GetBottomAligned();
        }

        return returnValue;
    }

    #endregion Adorner methods
}
