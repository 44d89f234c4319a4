/*
 * Shows a tree of conditions, made of tokens and And/Or groups, on a canvas and lets the user edit
 * it through menus, dialogs, the Delete key and drag-and-drop. RefreshTree rebuilds all canvas
 * children from the tree on every change, reusing per-item controls cached in itemControls, and
 * adds drop slots between items and two drop zones below the content. Most editing commands call
 * history.Record() before they change the tree, then rebuild and raise TreeChanged. The selection
 * lives in selectedItem and is mirrored by hand on the controls' IsSelected flags. Exceptions in
 * event handlers go to ErrorOccurred, while dialog-driven commands show an error box instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;
    using Morph.CSContracts.Util;
    using Morph.CSContracts;
    using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ConditionTreeEditor : UserControl
    {
        /// <summary>
        /// Wraps the canvas. It is started and stopped for auto-scroll on mouse presses and drags,
        /// and its scroll info is invalidated after each rebuild.
        /// </summary>
        private readonly ScrollHost scrollHost;
        /// <summary>
        /// Holds every visual child of the editor. RefreshTree clears it completely, so anything
        /// placed on it elsewhere lasts only until the next rebuild.
        /// </summary>
        private readonly AutoSizeCanvas canvas;

        /// <summary>
        /// Handed to each newly created ConditionItemControl, and used by GetDraggedColumn to turn
        /// a dragged column object into a condition column.
        /// </summary>
        private Morph.Conditions.ConditionBuilder conditionBuilder;

        /// <summary>
        /// The tree being edited. Many commands call GetConditionTree() and dereference it without
        /// a null check, so a tree has to be set before those commands run.
        /// </summary>
        private Morph.CSContracts.Conditions.ConditionTree conditionTree;

        /// <summary>
        /// Each menu is read when a control is created. Group and token controls keep the menu they
        /// got at creation, because cached controls are reused rather than rebuilt.
        /// </summary>
        private ContextMenu groupContextMenu;
        private ContextMenu tokenContextMenu;
        private ContextMenu canvasContextMenu;

        /// <summary>
        /// Keyed by column name and IsExpression. RefreshColumns stores this only when it gets a
        /// non-null dictionary and a tree exists. PasteConditions passes it back in to bring a
        /// pasted tree's columns up to date.
        /// </summary>
        private Dictionary<Tuple<string, bool>, Morph.CSContracts.Conditions.ConditionColumn>
            columns;

        /// <summary>
        /// Created in the constructor with a reference to this editor. Record is called before tree
        /// changes, and Undo and Redo replay them.
        /// </summary>
        private ConditionHistory history;

        /// <summary>
        /// Maps a tree item and a flag to its drop slot. For a group, false marks the slot just
        /// under its header and true the slot after the group. For a token, true marks the slot
        /// after it. The map is cleared and refilled on each RefreshTree.
        /// </summary>
        private readonly Dictionary<Tuple<Morph.CSContracts.Conditions.ConditionTreeItem, bool>, DropIndicatorCanvas> dropSlots
            = new Dictionary<Tuple<Morph.CSContracts.Conditions.ConditionTreeItem, bool>, DropIndicatorCanvas>();

        /// <summary>
        /// Holds the token or group the user picked, or null. Changing it does not touch any
        /// control's IsSelected; the callers do that themselves.
        /// </summary>
        private Morph.CSContracts.Conditions.ConditionTreeItem selectedItem;

        /// <summary>
        /// Cache from tree item to its ConditionGroupView or ConditionItemControl. Reusing the
        /// controls keeps their event subscriptions and state across rebuilds. Entries are removed
        /// when items are deleted, and the whole cache is replaced by Clear.
        /// </summary>
        private Dictionary<Morph.CSContracts.Conditions.ConditionTreeItem, Object> itemControls
            = new Dictionary<Morph.CSContracts.Conditions.ConditionTreeItem, Object>();

        /// <summary>
        /// The y coordinate reached after the last item was rendered. The drop zones start 15 below
        /// it, and drag handling compares the pointer against it.
        /// </summary>
        private double contentBottom;

        /// <summary>
        /// The one slot whose drop line is currently shown, so it can be hidden when the drag moves
        /// on or leaves.
        /// </summary>
        private DropIndicatorCanvas activeDropSlot;
        /// <summary>
        /// The And and Or drop zones below the content. Both are null when the tree is empty or
        /// there is no room for them.
        /// </summary>
        private ConditionGroupHeader andDropZone;
        private ConditionGroupHeader orDropZone;

        /// <summary>
        /// Raised by token or group selection and by ClearSelection, even when nothing was selected
        /// before.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised after each change to the tree made through this control, including undo and redo.
        /// </summary>
        public event EventHandler TreeChanged;

        /// <summary>
        /// Raised when a token control reports ValueExtraAreaHidden.
        /// </summary>
        public event EventHandler ActionRequested;

        /// <summary>
        /// Receives exceptions caught in the handlers, wrapped in ExceptionEventArgs2.
        /// </summary>
        public event ErrorEventHandler ErrorOccurred;

        /// <summary>
        /// Controls outside the editor. They get DragOver and Drop handlers only while a drag
        /// started here is running, and dropping a token or group on them deletes it from the tree.
        /// </summary>
        private List<Control> externalDropTargets = new List<Control>();

        /// <summary>
        /// Builds the canvas and its handlers, puts it inside a scroller that becomes the Content,
        /// and creates the history.
        /// </summary>
        public ConditionTreeEditor()
        {
            // The background brush comes from a resource found by a StringTable key. Drop slots
            // and drop zones later copy this brush.
            canvas = new AutoSizeCanvas
            {
                AllowDrop = true,
                Focusable = false,
                FocusVisualStyle = null,
                Background = (Brush) FindResource(StringTable.GetString(548603395))
            };
            canvas.PreviewDragOver += OnCanvasPreviewDragOver;
            canvas.DragOver += OnCanvasDragOver;
            canvas.Drop += OnCanvasDrop;
            // Delete removes the selected item unless a TextBox has keyboard focus, so that Delete
            // pressed while editing a value reaches the text box instead.
            canvas.PreviewKeyDown += delegate(object sender, KeyEventArgs args)
            {
                try
                {
                    if (args.Key == Key.Delete)
                    {
                        if (!(Keyboard.FocusedElement is TextBox))
                        {
                            DeleteSelectedItem();
                            args.Handled = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    OnError(e, null);
                }
            };
            canvas.MouseDown += OnCanvasMouseDown;
            canvas.PreviewMouseDown += OnCanvasPreviewMouseDown;
            // Ends the auto-scroll that OnCanvasPreviewMouseDown started for a left press. The
            // preview event fires even when a child control handles the release.
            canvas.PreviewMouseUp += delegate(object sender, MouseButtonEventArgs args)
            {
                try
                {
                    if (args.ChangedButton == MouseButton.Left)
                    {
                        scrollHost.EndAutoScroll();
                    }
                }
                catch (Exception e)
                {
                    OnError(e, null);
                }
            };
            canvas.DragEnter += OnCanvasDragEnter;
            canvas.DragLeave += OnCanvasDragLeave;
            canvas.SizeChanged += OnCanvasSizeChanged;
            canvas.Rendering += OnCanvasRendering;
            // Both scroll bars are set to Auto. The scroller becomes the control's content before
            // Initialize is called on it.
            this.scrollHost = ControlFactory.CreateContentScroller(canvas, false, null, ScrollBarVisibility.Auto,
                ScrollBarVisibility.Auto, null);
            Content = scrollHost;
            scrollHost.Initialize();
            this.history = new ConditionHistory(this);
        }

        public Morph.Conditions.ConditionBuilder GetConditionBuilder()
        {
            return conditionBuilder;
        }

        public void SetConditionBuilder(Morph.Conditions.ConditionBuilder builder)
        {
            conditionBuilder = builder;
        }

        public Morph.CSContracts.Conditions.ConditionTree GetConditionTree()
        {
            return conditionTree;
        }

        public void SetConditionTree(Morph.CSContracts.Conditions.ConditionTree tree)
        {
            conditionTree = tree;
        }

        public ContextMenu GroupContextMenu
        {
            get { return groupContextMenu; }
            set { groupContextMenu = value; }
        }

        public ContextMenu TokenContextMenu
        {
            get { return tokenContextMenu; }
            set { tokenContextMenu = value; }
        }

        public ContextMenu CanvasContextMenu
        {
            get { return canvasContextMenu; }
            set { canvasContextMenu = value; }
        }

        /// <summary>
        /// Asks every rendered token control to show its error messages, and compares each
        /// control's joined messages before and after. The tree is rebuilt only if at least one
        /// changed. For example, if a token's messages go from two entries to none, changed becomes
        /// true and RefreshTree runs. ShowErrorMessage still runs for every control after the first
        /// change is found.
        /// </summary>
        public void RefreshConditionsState()
        {
            var changed = false;
            foreach (var tokenControl in GetTokenControls())
            {
                // Joins the messages with the same StringTable separator as the comparison below,
                // so the two strings are comparable.
                var before = tokenControl.GetErrorMessages().JoinStringList(StringTable.GetString(548604065));
                tokenControl.ShowErrorMessage();
                if (!changed)
                {
                    changed = before != tokenControl.GetErrorMessages().JoinStringList(StringTable.GetString(548604065));
                }
            }

            if (changed)
            {
                RefreshTree();
            }
        }

        /// <summary>
        /// Returns only the controls now on the canvas, that is, the ones rendered by the last
        /// RefreshTree.
        /// </summary>
        private IEnumerable<ConditionItemControl> GetTokenControls()
        {
            return canvas.Children.OfType<ConditionItemControl>();
        }

        private IEnumerable<ConditionGroupView> GetGroupControls()
        {
            return canvas.Children.OfType<ConditionGroupView>();
        }

        /// <summary>
        /// Returns true when every rendered token control has a null or empty list of error
        /// messages, and also when no token control is rendered at all.
        /// </summary>
        public bool HasNoConditions()
        {
            return GetTokenControls().All(control => Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(control.GetErrorMessages()));
        }

        /// <summary>
        /// Copies fresh column metadata onto each token's column, matched by name and IsExpression.
        /// It then lets the token's condition react through HandleColumnChange, updates the token's
        /// control if one exists, and finally refreshes the error state. With null cols or no tree
        /// it does nothing, and the stored columns stay as they were.
        /// </summary>
        public void RefreshColumns(
            Dictionary<Tuple<string, bool>, Morph.CSContracts.Conditions.ConditionColumn> cols)
        {
            if (cols == null || GetConditionTree() == null)
            {
                return;
            }

            columns = cols;
            foreach (var conditionToken in GetConditionTree().GetAllTokens())
            {
                var column = conditionToken.Column;
                if (column != null)
                {
                    var tuple = new Tuple<string, bool>(column.Name, column.IsExpression);
                    if (cols.ContainsKey(tuple))
                    {
                        var colNew = cols[tuple];
                        column.Type = colNew.Type;
                        column.NativeType = colNew.NativeType;
                        column.IsMissing = colNew.IsMissing;
                        column.DisplayName = colNew.DisplayName;
                        column.IsUnavailable = colNew.IsUnavailable;
                        column.UnavailableMessage = colNew.UnavailableMessage;
                        // An expression is copied only for expression columns. A plain column
                        // keeps its current Expression.
                        if (colNew.IsExpression)
                        {
                            column.Expression = colNew.Expression;
                        }
                    }
                    else
                    {
                        // A column that is no longer offered is marked missing, reset to Text with
                        // an empty native type and expression, and shown under its own name.
                        column.Type = Morph.CSContracts.DbColumnType.Text;
                        column.NativeType = string.Empty;
                        column.IsMissing = true;
                        column.DisplayName = column.Name;
                        column.Expression = string.Empty;
                    }

                    if (conditionToken.Condition != null)
                    {
                        conditionToken.Condition.HandleColumnChange();
                    }
                }

                // Tokens that were never rendered have no control yet. Their control is created
                // and updated at the next render.
                if (itemControls.ContainsKey(conditionToken))
                {
                    var tokenControl = (ConditionItemControl) itemControls[conditionToken];
                    tokenControl.ShowAvailableConditionTypes();
                    tokenControl.ShowColumnIcon();
                    tokenControl.OptionUpdate();
                }
            }

            RefreshConditionsState();
        }

        /// <summary>
        /// Calls ValueExtraAreaCheckpoint on the cached control of every token. RefreshTree calls
        /// this after each rebuild.
        /// </summary>
        public void RefreshExpandedState()
        {
            if (GetConditionTree() != null)
            {
                foreach (var conditionToken in GetConditionTree().GetAllTokens())
                {
                    if (itemControls.ContainsKey(conditionToken))
                    {
                        ((ConditionItemControl) itemControls[conditionToken]).ValueExtraAreaCheckpoint();
                    }
                }
            }
        }

        /// <summary>
        /// Renames the expression in the tree and rebuilds. Nothing is recorded in history and
        /// TreeChanged is not raised. With no tree, nothing happens.
        /// </summary>
        public void RenameExpression(string oldName, string newName)
        {
            if (GetConditionTree() != null)
            {
                GetConditionTree().RenameExpression(oldName, newName);
                RefreshTree();
            }
        }

        /// <summary>
        /// Handles mouse presses that reach the canvas itself. A right press opens the canvas menu
        /// if one is set; any other press clears the selection. Marking the event handled stops it
        /// from bubbling further.
        /// </summary>
        private void OnCanvasMouseDown(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (args.RightButton == MouseButtonState.Pressed && CanvasContextMenu != null)
                {
                    CanvasContextMenu.IsOpen = true;
                }
                else
                {
                    ClearSelection();
                    RefreshConditionsState();
                }

                args.Handled = true;
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Starts auto-scroll on any left press inside the canvas, including presses on child
        /// controls, because a preview event runs before they see the press.
        /// </summary>
        private void OnCanvasPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (args.LeftButton == MouseButtonState.Pressed)
                {
                    scrollHost.BeginAutoScroll();
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Makes the sender's token the selection and clears IsSelected on every other token
        /// control and on all group controls. Then it refreshes the error state and raises
        /// SelectionChanged.
        /// </summary>
        private void OnTokenSelected(object sender, EventArgs args)
        {
            try
            {
                var tokenControl = (ConditionItemControl) sender;
                SetSelectedItem(tokenControl.GetToken());
                // Except with a one-element array leaves out the sender, whose own IsSelected is
                // left unchanged.
                foreach (var otherTokenControl in GetTokenControls().Except(new[]
                {
                    tokenControl
                }))
                {
                    otherTokenControl.IsSelected = false;
                }

                foreach (var groupControl in GetGroupControls())
                {
                    groupControl.IsSelected = false;
                }

                RefreshConditionsState();
                OnSelectionChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Runs on TypeChanged and records the tree before the control changes it, so that undo
        /// returns to the earlier condition type.
        /// </summary>
        private void OnTokenChangeStarting(object sender, EventArgs args)
        {
            try
            {
                history.Record();
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Runs on RequiredValueChanged. Rebuilding lets the new value show in the layout and error
        /// labels.
        /// </summary>
        private void OnTokenChangeCompleted(object sender, EventArgs args)
        {
            try
            {
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Runs when a token's extra value area opens. The state is recorded before any edit made
        /// there.
        /// </summary>
        private void OnTokenEditStarting(object sender, EventArgs args)
        {
            try
            {
                history.Record();
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Runs on SettingChanged and rebuilds, but does not record history; the recording comes
        /// from ConditionChanged, TypeChanged or ValueExtraAreaShown.
        /// </summary>
        private void OnTokenValueChanged(object sender, EventArgs args)
        {
            try
            {
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnTokenActionRequested(object sender, EventArgs args)
        {
            OnActionRequested(args);
        }

        private void OnTokenError(object sender, ExceptionEventArgs2 args)
        {
            OnError(args);
        }

        /// <summary>
        /// The group counterpart of OnTokenSelected: the sender's group becomes the selection and
        /// every other control is deselected.
        /// </summary>
        private void OnGroupSelected(object sender, EventArgs args)
        {
            try
            {
                var groupControl = (ConditionGroupView) sender;
                SetSelectedItem(groupControl.GetConditionGroup());
                foreach (var tokenControl in GetTokenControls())
                {
                    tokenControl.IsSelected = false;
                }

                foreach (var otherGroupControl in GetGroupControls().Except(new[]
                {
                    groupControl
                }))
                {
                    otherGroupControl.IsSelected = false;
                }

                RefreshConditionsState();
                OnSelectionChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Deselects the model and every control, then refreshes the error state and raises
        /// SelectionChanged.
        /// </summary>
        public void ClearSelection()
        {
            SetSelectedItem(null);
            foreach (var tokenControl in GetTokenControls())
            {
                tokenControl.IsSelected = false;
            }

            foreach (var groupControl in GetGroupControls())
            {
                groupControl.IsSelected = false;
            }

            RefreshConditionsState();
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Because the selection is a single item, at most one of GetSelectedGroup and
        /// GetSelectedToken returns non-null.
        /// </summary>
        public Morph.CSContracts.Conditions.ConditionGroup GetSelectedGroup()
        {
            return GetSelectedItem() as Morph.CSContracts.Conditions.ConditionGroup;
        }

        public Morph.CSContracts.Conditions.ConditionToken GetSelectedToken()
        {
            return GetSelectedItem() as Morph.CSContracts.Conditions.ConditionToken;
        }

        public Morph.CSContracts.Conditions.ConditionTreeItem GetSelectedItem()
        {
            return selectedItem;
        }

        public void SetSelectedItem(Morph.CSContracts.Conditions.ConditionTreeItem item)
        {
            selectedItem = item;
        }

        /// <summary>
        /// The target group is the selected group, or the selected token's parent. That is null
        /// when the selected token is the root or nothing is selected. The dialog may change the
        /// group by ref and returns the column and a group type. With no group, an empty tree gets
        /// the new token as root; otherwise the old root and the new token are put under a new
        /// group of the chosen type. Example: root token A, type Or, gives root Or over A and the
        /// new token.
        /// </summary>
        public void AddCondition(List<Morph.CSContracts.Conditions.ConditionColumn> availableColumns)
        {
            var conditionGroup = GetSelectedGroup();
            if (conditionGroup == null && GetSelectedToken() != null)
            {
                conditionGroup = GetSelectedToken().ParentGroup;
            }

            Morph.CSContracts.Conditions.ConditionColumn conditionColumn;
            Morph.CSContracts.Conditions.ConditionGroupType type;
            // A false result means the dialog was cancelled. In that case nothing is recorded and
            // the tree is left as it was.
            var confirmed = Morph.Conditions.AddConditionDialog.ShowAddConditionDialog(availableColumns, out conditionColumn, GetConditionTree(),
                ref conditionGroup, out type, Window.GetWindow(this));
            if (!confirmed)
            {
                return;
            }

            try
            {
                history.Record();
                if (conditionGroup == null)
                {
                    if (GetConditionTree().Root == null)
                    {
                        GetConditionTree().Root =
                            new Morph.CSContracts.Conditions.ConditionToken(conditionColumn);
                    }
                    else
                    {
                        var newGroup =
                            new Morph.CSContracts.Conditions.ConditionGroup(type);
                        newGroup.AddItem(GetConditionTree().Root);
                        GetConditionTree().Root = newGroup;
                        AddTokenToGroup(newGroup, conditionColumn, -1);
                    }
                }
                else
                {
                    AddTokenToGroup(conditionGroup, conditionColumn, -1);
                }

                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Failures here are shown in a message box rather than sent to ErrorOccurred.
                MessageDialogs.ShowError(e.Message, this);
            }
        }

        /// <summary>
        /// Same flow as the column overload, but the caller supplies the finished token, and the
        /// dialog only picks the target group and the type of any new root group.
        /// </summary>
        public void AddCondition(Morph.CSContracts.Conditions.ConditionToken token)
        {
            var conditionGroup = GetSelectedGroup();
            if (conditionGroup == null && GetSelectedToken() != null)
            {
                conditionGroup = GetSelectedToken().ParentGroup;
            }

            Morph.CSContracts.Conditions.ConditionGroupType conditionGroupType;
            var confirmed = Morph.Conditions.AddConditionDialog.ShowAddConditionDialog(GetConditionTree(),
                ref conditionGroup, out conditionGroupType, Window.GetWindow(this));
            if (!confirmed)
            {
                return;
            }

            try
            {
                history.Record();
                if (conditionGroup == null)
                {
                    if (GetConditionTree().Root == null)
                    {
                        GetConditionTree().Root = token;
                    }
                    else
                    {
                        var newGroup =
                            new Morph.CSContracts.Conditions.ConditionGroup(
                                conditionGroupType);
                        newGroup.AddItem(GetConditionTree().Root);
                        GetConditionTree().Root = newGroup;
                        AddItemToGroup(newGroup, token, -1);
                    }
                }
                else
                {
                    AddItemToGroup(conditionGroup, token, -1);
                }

                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                MessageDialogs.ShowError(e.Message, this);
            }
        }

        /// <summary>
        /// Always joins the token to the tree with And. A root token, or a root Or group, is
        /// wrapped in a new And group together with the token. A root And group just gets the token
        /// appended. Example: root Or(A, B) becomes And(Or(A, B), T). There is no try here, so
        /// exceptions reach the caller.
        /// </summary>
        public void AppendCondition(Morph.CSContracts.Conditions.ConditionToken token)
        {
            history.Record();
            if (GetConditionTree().Root == null)
            {
                GetConditionTree().Root = token;
            }
            else if (GetConditionTree().RootToken != null ||
                     GetConditionTree().RootGroup.Type == Morph.CSContracts.Conditions.ConditionGroupType
                         .Or)
            {
                var conditionGroup = new Morph.CSContracts.Conditions.ConditionGroup(
                    Morph.CSContracts.Conditions.ConditionGroupType.And);
                conditionGroup.AddItem(GetConditionTree().Root);
                conditionGroup.AddItem(token);
                GetConditionTree().Root = conditionGroup;
            }
            else
            {
                GetConditionTree().RootGroup.AddItem(token);
            }

            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only fills an empty tree. If a root exists it returns before recording history, so the
        /// undo list is unchanged.
        /// </summary>
        public void AddConditionToEmpty(Morph.CSContracts.Conditions.ConditionColumn column)
        {
            if (GetConditionTree().Root != null)
            {
                return;
            }

            history.Record();
            GetConditionTree().Root = new Morph.CSContracts.Conditions.ConditionToken(column);
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        public void AddConditionToEmpty(Morph.CSContracts.Conditions.ConditionToken token)
        {
            if (GetConditionTree().Root != null)
            {
                return;
            }

            history.Record();
            GetConditionTree().Root = token;
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A position of -1 appends the token and any other value inserts it there. A null group or
        /// column is ignored without notice. Every caller in this class passes -1.
        /// </summary>
        private void AddTokenToGroup(Morph.CSContracts.Conditions.ConditionGroup group,
            Morph.CSContracts.Conditions.ConditionColumn column, int position)
        {
            if (group == null || column == null)
            {
                return;
            }

            if (position == -1)
            {
                group.AddToken(column);
            }
            else
            {
                group.InsertToken(position, column);
            }
        }

        /// <summary>
        /// Same rule as AddTokenToGroup, for an existing tree item.
        /// </summary>
        private void AddItemToGroup(Morph.CSContracts.Conditions.ConditionGroup group,
            Morph.CSContracts.Conditions.ConditionTreeItem item, int position)
        {
            if (group == null || item == null)
            {
                return;
            }

            if (position == -1)
            {
                group.AddItem(item);
            }
            else
            {
                group.InsertItem(position, item);
            }
        }

        public bool CanClear()
        {
            return GetConditionTree() != null && GetConditionTree().Root != null;
        }

        /// <summary>
        /// Records the old tree and swaps in an empty one. Replacing the control cache means every
        /// control is created again for later trees. ClearSelection runs before the rebuild, while
        /// the old controls are still on the canvas.
        /// </summary>
        public void Clear()
        {
            history.Record();
            SetConditionTree(new Morph.CSContracts.Conditions.ConditionTree());
            itemControls = new Dictionary<Morph.CSContracts.Conditions.ConditionTreeItem, object>();
            ClearSelection();
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// True only for a selected item that has a parent group, so the root is excluded.
        /// CanDeleteSelectedItem below also accepts the root.
        /// </summary>
        public bool CanDeleteItem()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        public bool CanDeleteGroup()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        public bool CanDeleteSelectedItem()
        {
            return GetSelectedItem() != null;
        }

        /// <summary>
        /// Removes the cache entries for the group and, recursively, for every item inside it. Any
        /// item that is not a token is cast to ConditionGroup.
        /// </summary>
        private void ForgetGroupControls(Morph.CSContracts.Conditions.ConditionGroup group)
        {
            itemControls.Remove(group);
            foreach (var conditionTreeItem in group.Items)
            {
                if (conditionTreeItem is Morph.CSContracts.Conditions.ConditionToken)
                {
                    itemControls.Remove(conditionTreeItem);
                }
                else
                {
                    ForgetGroupControls((Morph.CSContracts.Conditions.ConditionGroup) conditionTreeItem);
                }
            }
        }

        /// <summary>
        /// Handles three cases. Deleting the root empties the tree and the cache. Deleting a child
        /// of the root group may leave that group with one child, which then becomes the root.
        /// Deleting deeper may leave the parent with one child, which then takes the parent's place
        /// at the same index in the grandparent. A negated group being dissolved flips the negation
        /// of its remaining child, so NOT(A or B) with B deleted becomes NOT A.
        /// </summary>
        public void DeleteItem(Morph.CSContracts.Conditions.ConditionTreeItem item)
        {
            if (item == null)
            {
                return;
            }

            history.Record();
            if (GetConditionTree().Root == item)
            {
                GetConditionTree().Root = null;
                itemControls.Clear();
            }
            else if (item.ParentGroup == GetConditionTree().RootGroup)
            {
                GetConditionTree().RootGroup.Remove(item);
                if (GetConditionTree().RootGroup.Items.Count == 1)
                {
                    var onlyChild = GetConditionTree().RootGroup.Items[0];
                    // onlyChild still points to the root group here, so this reads the root
                    // group's negation. If the child was already negated, the two negations cancel
                    // out.
                    if (onlyChild.ParentGroup.IsNegated)
                    {
                        onlyChild.IsNegated = !onlyChild.IsNegated;
                    }

                    // A root has no parent. Other code uses a null ParentGroup to recognize the
                    // root, for example CanDeleteItem and GetDropSlot.
                    onlyChild.ParentGroup =
                        null;
                    GetConditionTree().Root = onlyChild;
                }

                if (item is Morph.CSContracts.Conditions.ConditionToken)
                {
                    itemControls.Remove(item);
                }
                else
                {
                    ForgetGroupControls((Morph.CSContracts.Conditions.ConditionGroup) item);
                }
            }
            else
            {
                var parentGroup = item.ParentGroup;
                parentGroup.Remove(item);
                if (parentGroup.Items.Count == 1)
                {
                    var grandParentGroup =
                        parentGroup.ParentGroup;
                    var onlyChild = parentGroup.Items[0];
                    if (parentGroup.IsNegated)
                    {
                        onlyChild.IsNegated = !onlyChild.IsNegated;
                    }

                    // The index is read before the parent is removed, so the child lands exactly
                    // where the parent was.
                    var index = grandParentGroup.Items.IndexOf(parentGroup);
                    grandParentGroup.Remove(parentGroup);
                    grandParentGroup.InsertItem(index,
                        onlyChild);
                }
            }

            // The selection is cleared because it may point at the deleted item or at a group that
            // was just dissolved.
            ClearSelection();
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        public void DeleteSelectedItem()
        {
            DeleteItem(GetSelectedItem());
        }

        public bool CanNegateSelectedItem()
        {
            return GetSelectedItem() != null;
        }

        /// <summary>
        /// Toggles the negation of the selected item. The renderer then adds a label and shifts the
        /// item 40 to the right.
        /// </summary>
        public void NegateSelectedItem()
        {
            if (!CanNegateSelectedItem())
            {
                return;
            }

            history.Record();
            GetSelectedItem().IsNegated = !GetSelectedItem().IsNegated;
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Uses the same target group as AddCondition. More than two items are needed because a new
        /// group needs at least two members and CreateGroup refuses to take every item of the
        /// parent. With three items, two can be grouped and one stays beside them.
        /// </summary>
        public bool CanGroupItems()
        {
            var conditionGroup = GetSelectedGroup();
            if (conditionGroup == null && GetSelectedToken() != null)
            {
                conditionGroup = GetSelectedToken().ParentGroup;
            }

            return conditionGroup != null && conditionGroup.Items.Count > 2;
        }

        public void GroupItems()
        {
            if (!CanGroupItems())
            {
                return;
            }

            // CanGroupItems has already made sure that one of these is non-null.
            var conditionGroup = GetSelectedGroup() ?? GetSelectedToken().ParentGroup;
            List<Morph.CSContracts.Conditions.ConditionTreeItem> list;
            // When a token is selected it is preselected in the dialog. When a group is selected,
            // the list starts empty.
            if (GetSelectedToken() == null)
            {
                list = new List<Morph.CSContracts.Conditions.ConditionTreeItem>();
            }
            else
            {
                list = new List<Morph.CSContracts.Conditions.ConditionTreeItem>
                {
                    GetSelectedToken()
                };
            }

            var chosenItems = list;
            Morph.CSContracts.Conditions.ConditionGroupType type;
            var confirmed = Morph.Conditions.GroupDialog.ShowGroupDialog(conditionGroup, ref chosenItems,
                out type, Window.GetWindow(this));
            if (!confirmed)
            {
                return;
            }

            try
            {
                CreateGroup(type, chosenItems);
            }
            catch (Exception e)
            {
                MessageDialogs.ShowError(e.Message, this);
            }
        }

        /// <summary>
        /// Checks run before anything changes: at least two items, all sharing the first item's
        /// parent, and not all of that parent's items. Only then is history recorded, so a refused
        /// request adds no undo step. Example: parent And(A, B, C) and items A and C with Or leave
        /// B and a new Or group over A and C under the parent. A failed check throws an exception
        /// with a StringTable message, which GroupItems shows.
        /// </summary>
        public void CreateGroup(Morph.CSContracts.Conditions.ConditionGroupType type,
            List<Morph.CSContracts.Conditions.ConditionTreeItem> groupItems)
        {
            if (groupItems == null || groupItems.Count < 2)
            {
                throw new Exception(StringTable.GetString(548577918));
            }

            var newGroup = new Morph.CSContracts.Conditions.ConditionGroup(type);
            var parentGroup = groupItems[0].ParentGroup;
            Func<Morph.CSContracts.Conditions.ConditionTreeItem, bool> predicate = item =>
                item.ParentGroup == parentGroup;
            if (!groupItems.All(predicate))
            {
                throw new Exception(StringTable.GetString(548577850));
            }

            if (groupItems.Count == parentGroup.Items.Count)
            {
                throw new Exception(StringTable.GetString(548577741));
            }

            history.Record();
            parentGroup.Remove(groupItems);
            newGroup.AddItems(groupItems);
            parentGroup.AddGroup(newGroup);
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// With a group selected, any group except the root can be dissolved. With a token
        /// selected, its parent can be dissolved if that parent is not the root.
        /// </summary>
        public bool CanUngroup()
        {
            return (GetSelectedGroup() != null)
                   ? (GetSelectedGroup() != GetConditionTree().Root)
                   : (GetSelectedToken() != null && GetSelectedToken().ParentGroup != null &&
                      GetSelectedToken().ParentGroup != GetConditionTree().Root);
        }

        /// <summary>
        /// Dissolves the selected group, or the selected token's parent, into its own parent at the
        /// same position. Example: And(A, Or(B, C), D) becomes And(A, B, C, D) when the Or group is
        /// dissolved.
        /// </summary>
        public void Ungroup()
        {
            if (!CanUngroup())
            {
                return;
            }

            history.Record();
            var conditionGroup = GetSelectedGroup() ?? GetSelectedToken().ParentGroup;
            var parentGroup = conditionGroup.ParentGroup;
            // The index is read before removal, so the items go into the gap the group leaves.
            var index = parentGroup.Items.IndexOf(conditionGroup);
            var items = conditionGroup.Items;
            parentGroup.Remove(conditionGroup);
            parentGroup.InsertItems(index, items);
            // Only a selected group is deselected, because it no longer exists. A selected token
            // stays selected.
            if (GetSelectedItem() == conditionGroup)
            {
                SetSelectedItem(null);
            }

            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The dialog picks a target group, with the selected group or the selected token's parent
        /// as its starting value. This code reads the selected item's ParentGroup, so it expects a
        /// selected item that is not the root.
        /// </summary>
        public void MoveSelectedItem()
        {
            var conditionGroup = GetSelectedGroup();
            if (conditionGroup == null && GetSelectedToken() != null)
            {
                conditionGroup = GetSelectedToken().ParentGroup;
            }

            Morph.CSContracts.Conditions.ConditionGroupType type;
            var confirmed = Morph.Conditions.MoveDialog.ShowMoveDialog(GetConditionTree(), ref conditionGroup,
                out type, Window.GetWindow(this));
            if (!confirmed)
            {
                return;
            }

            try
            {
                history.Record();
                // A null target means a new root: the selected item and the old root go together
                // under a new group of the chosen type.
                if (conditionGroup == null)
                {
                    // The root is read before the item leaves its parent. Removing the item can
                    // leave the old root group with a single child, which CoalesceGroups collapses
                    // afterwards.
                    var root = GetConditionTree().Root;
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    var newGroup = new Morph.CSContracts.Conditions.ConditionGroup(type);
                    newGroup.AddItem(GetSelectedItem());
                    newGroup.AddItem(root);
                    GetConditionTree().Root = newGroup;
                }
                else
                {
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    conditionGroup.AddItem(GetSelectedItem());
                }

                // Collapses any group that the move left with only one child.
                CoalesceGroups();
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception e)
            {
                MessageDialogs.ShowError(e.Message, this);
            }
        }

        public bool CanConvertGroup()
        {
            return GetSelectedGroup() != null;
        }

        public void ConvertSelectedGroup()
        {
            ConvertGroup(GetSelectedGroup());
        }

        /// <summary>
        /// Switches an Or group to And. Any other type becomes Or.
        /// </summary>
        public void ConvertGroup(Morph.CSContracts.Conditions.ConditionGroup group)
        {
            if (group == null)
            {
                return;
            }

            history.Record();
            group.Type = (group.Type == Morph.CSContracts.Conditions.ConditionGroupType.Or)
                ? Morph.CSContracts.Conditions.ConditionGroupType.And
                : Morph.CSContracts.Conditions.ConditionGroupType.Or;
            OnTreeChanged(EventArgs.Empty);
            RefreshTree();
        }

        /// <summary>
        /// Opens an input dialog on the current note. History is recorded and the trimmed text
        /// stored only when the dialog is confirmed and the text differs from the old note. The
        /// comparison happens before trimming, so adding only spaces still counts as a change.
        /// </summary>
        public void EditNote()
        {
            if (GetSelectedItem() == null)
            {
                return;
            }

            var note = GetSelectedItem().Note;
            var text = GetSelectedItem().Note;
            if (Morph.InputDialog.ShowDialog(ref text, StringTable.GetString(548612903), 1000, false, true, null, null,
                    Window.GetWindow(this)) && text != note)
            {
                history.Record();
                GetSelectedItem().Note = text.Trim();
                OnTreeChanged(EventArgs.Empty);
                RefreshTree();
            }
        }

        /// <summary>
        /// Builds the condition from the value. Null gives ConditionNull. For a Boolean column,
        /// bool.TryParse decides: true gives ConditionTrue, false gives ConditionFalse, and text it
        /// cannot parse gives ConditionNull. Any other column type gives ConditionEquals. For
        /// example, "True" on a Boolean column becomes ConditionTrue, because TryParse ignores
        /// case. When isInclude is false the token is negated.
        /// </summary>
        public void AddSimpleCondition(Morph.CSContracts.Conditions.ConditionColumn column, string value, bool isInclude)
        {
            history.Record();
            Morph.CSContracts.Conditions.ConditionBase condition;
            if (value != null)
            {
                if (column.Type == Morph.CSContracts.DbColumnType.Boolean)
                {
                    bool boolValue;
                    if (bool.TryParse(value, out boolValue))
                    {
                        if (boolValue)
                        {
                            condition = new Morph.CSContracts.Conditions.ConditionTrue();
                        }
                        else
                        {
                            condition = new Morph.CSContracts.Conditions.ConditionFalse();
                        }
                    }
                    else
                    {
                        condition = new Morph.CSContracts.Conditions.ConditionNull();
                    }
                }
                else
                {
                    condition = new Morph.CSContracts.Conditions.ConditionEquals(value);
                }
            }
            else
            {
                condition = new Morph.CSContracts.Conditions.ConditionNull();
            }

            var conditionToken =
                new Morph.CSContracts.Conditions.ConditionToken(column, condition);
            if (!isInclude)
            {
                conditionToken.IsNegated = true;
            }

            // An empty tree simply takes the token as its root.
            if (GetConditionTree().Root == null)
            {
                GetConditionTree().Root = conditionToken;
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
                return;
            }

            Morph.CSContracts.Conditions.ConditionGroup conditionGroup;
            // As in AppendCondition, the token always ends up in an And group. An And root is
            // reused, while an Or root or a token root is wrapped in a new And group.
            if (GetConditionTree().Root is Morph.CSContracts.Conditions.ConditionGroup)
            {
                var rootGroup = GetConditionTree().RootGroup;
                if (rootGroup.Type == Morph.CSContracts.Conditions.ConditionGroupType.And)
                {
                    conditionGroup = rootGroup;
                }
                else
                {
                    conditionGroup = new Morph.CSContracts.Conditions.ConditionGroup(
                        Morph.CSContracts.Conditions.ConditionGroupType.And);
                    conditionGroup.AddGroup(rootGroup);
                    GetConditionTree().Root = conditionGroup;
                }
            }
            else
            {
                conditionGroup = new Morph.CSContracts.Conditions.ConditionGroup(
                    Morph.CSContracts.Conditions.ConditionGroupType.And);
                conditionGroup.AddItem(GetConditionTree().Root);
                GetConditionTree().Root = conditionGroup;
            }

            conditionGroup.AddToken(conditionToken);
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        public bool CanCopyConditions()
        {
            return GetConditionTree() != null && GetConditionTree().Root != null;
        }

        /// <summary>
        /// Saves the tree as XML, using an element name taken from StringTable, and puts the text
        /// on the clipboard under a custom format name. Failures are logged and shown to the user.
        /// </summary>
        public void CopyConditions()
        {
            if (!CanCopyConditions())
            {
                return;
            }

            try
            {
                var xdocument = new XDocument();
                xdocument.Add(GetConditionTree().Save(StringTable.GetString(548577671)));
                var text = xdocument.ToString();
                Morph.Util.ClipboardHelper.Copy(StringTable.GetString(548577715), text,
                    Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Morph.CSContracts.Logging.Loggers.Ui.Error(ex,
                    StringTable.GetString(548577625));
                MessageDialogs.ShowError(StringTable.GetString(548604150) + ex.Message, this);
            }
        }

        /// <summary>
        /// Looks for the same clipboard format that CopyConditions writes.
        /// </summary>
        public bool CanPasteConditions()
        {
            return Clipboard.ContainsData(StringTable.GetString(548577715));
        }

        /// <summary>
        /// Asks for confirmation only when the current tree is not empty. The XML is parsed and
        /// read before history is recorded, so a failed paste changes neither the tree nor the
        /// history. RefreshColumns then syncs the pasted columns with the stored ones; if none were
        /// ever stored, it returns without changes.
        /// </summary>
        public void PasteConditions()
        {
            if (!CanPasteConditions())
            {
                return;
            }

            try
            {
                if (GetConditionTree() != null && GetConditionTree().Root != null &&
                    !MessageDialogs.ConfirmYesNo(StringTable.GetString(548577604), this))
                {
                    return;
                }

                var xelement = XDocument
                    .Parse(Clipboard.GetData(StringTable.GetString(548577715)).ToString()).Root;
                var conditionTree = new Morph.CSContracts.Conditions.ConditionTree();
                conditionTree.Read(xelement);
                history.Record();
                SetConditionTree(conditionTree);
                // The old selection belongs to the replaced tree, so it is dropped.
                SetSelectedItem(null);
                RefreshColumns(columns);
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Morph.CSContracts.Logging.Loggers.Ui.Error(ex,
                    StringTable.GetString(548577547));
                MessageDialogs.ShowError(StringTable.GetString(548577589) + ex.Message, this);
            }
        }

        /// <summary>
        /// Only a root group can hold single-child groups. A token root or an empty tree is left
        /// alone.
        /// </summary>
        public void CoalesceGroups()
        {
            if ((GetConditionTree().Root as Morph.CSContracts.Conditions.ConditionGroup) != null)
            {
                CoalesceGroup(GetConditionTree().RootGroup);
            }
        }

        /// <summary>
        /// Repeats until nothing changes. A group with one child is replaced by that child, either
        /// in its parent through AddItem or as the new root. A child group with one child is
        /// replaced by that grandchild. Each dissolved negated group flips its child's negation.
        /// Example: And(A, Or(B)) ends with A and B directly under the And group. When nothing
        /// changes, the method recurses into every child group.
        /// </summary>
        private void CoalesceGroup(Morph.CSContracts.Conditions.ConditionGroup group)
        {
            var changed = false;
            if (group.Items.Count == 1)
            {
                var onlyChild = group.Items[0];
                if (group.IsNegated)
                {
                    onlyChild.IsNegated = !onlyChild.IsNegated;
                }

                group.Remove(onlyChild);
                if (group.ParentGroup != null)
                {
                    var parentGroup = group.ParentGroup;
                    parentGroup.Remove(group);
                    parentGroup.AddItem(onlyChild);
                }
                else
                {
                    GetConditionTree().Root = onlyChild;
                }

                changed = true;
            }

            // The loop runs backwards so that removing and re-adding children does not shift the
            // indexes still to be visited.
            for (var i = group.Items.Count - 1;
                 i >= 0;
                 i--)
            {
                var child =
                    group.Items[i];
                var childGroup =
                    child as Morph.CSContracts.Conditions.ConditionGroup;
                if (childGroup != null &&
                    childGroup.Items.Count == 1)
                {
                    var grandChild = childGroup.Items[0];
                    if (childGroup.IsNegated)
                    {
                        grandChild.IsNegated = !grandChild.IsNegated;
                    }

                    childGroup.Remove(grandChild);
                    group.Remove(childGroup);
                    group.AddItem(grandChild);
                    changed = true;
                }
            }

            // A grandchild that was pulled up can itself be a single-child group, and the loop has
            // already passed its new place. Starting again on the same group catches it.
            if (changed)
            {
                CoalesceGroup(group);
                return;
            }

            for (var j = group.Items.Count - 1; j >= 0; j--)
            {
                var child = group.Items[j];
                var childGroup =
                    child as Morph.CSContracts.Conditions.ConditionGroup;
                if (childGroup != null)
                {
                    CoalesceGroup(childGroup);
                }
            }
        }

        /// <summary>
        /// Rebuilds the view from scratch. The canvas and slot map are cleared, and items are laid
        /// out starting at x 20 and y 15. Then the extra value areas are checked, the bottom of the
        /// content is stored, the drop zones are placed below it and the scroller is told its
        /// extent changed. Cached controls are placed again rather than recreated.
        /// </summary>
        public void RefreshTree()
        {
            canvas.Children.Clear();
            // Asks the canvas to draw again. This matters for the text OnCanvasRendering draws
            // when the tree is empty.
            canvas.InvalidateVisual();
            dropSlots.Clear();
            const double groupLeft = 20d;
            var top = 15d;
            if (GetConditionTree() != null && GetConditionTree().Root != null)
            {
                RenderItem(GetConditionTree().Root, groupLeft, ref top);
            }

            RefreshExpandedState();
            contentBottom = top;
            SetUpDropZones();
            scrollHost.InvalidateScrollInfo();
        }

        /// <summary>
        /// Lays out an item at left, with top passed by ref and moved downwards. For a group, the
        /// header thickness comes first, then each child 15 below the one before, with connector
        /// text in the gaps, then 15 plus the thickness again. The group bar, 40 wide, spans all of
        /// it. Children sit 45 to the right of the bar's left edge. Example: a plain root group at
        /// x 20 with thickness t puts its leading slot at (65, 15 + t) and its first child 15 below
        /// that.
        /// </summary>
        private void RenderItem(Morph.CSContracts.Conditions.ConditionTreeItem item, double left, ref double top)
        {
            var groupLeft = left;
            var conditionGroup = item as Morph.CSContracts.Conditions.ConditionGroup;
            if (conditionGroup != null)
            {
                if (item.IsNegated)
                {
                    // A negated group moves right by 40 to make room for the label drawn at the
                    // original left.
                    groupLeft += 40;
                }

                ConditionGroupView groupControl = null;
                // A reused group control updates its bar fill and note row, because the group's
                // type or note may have changed since the last render.
                if (itemControls.ContainsKey(conditionGroup))
                {
                    groupControl = (ConditionGroupView) itemControls[conditionGroup];
                    groupControl.UpdateBarFill();
                    groupControl.UpdateNoteRow();
                }
                else
                {
                    groupControl = new ConditionGroupView(conditionGroup)
                    {
                        ContextMenu = GroupContextMenu
                    };
                    groupControl.AddSelectionChanged(OnGroupSelected);
                    groupControl.AddDragStarted(OnGroupDragStarted);
                    groupControl.DragEnter += OnGroupDragEnter;
                    // Hides the drop line that was active while the drag was over this group.
                    groupControl.DragLeave += delegate(object sender, DragEventArgs args)
                    {
                        try
                        {
                            if (activeDropSlot != null)
                            {
                                activeDropSlot.UpdateDropLine(false);
                                activeDropSlot = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnError(ex, null);
                        }
                    };
                    groupControl.DragOver += OnGroupDragOver;
                    groupControl.Drop += OnGroupDrop;
                    itemControls.Add(conditionGroup, groupControl);
                }

                canvas.Children.Add(groupControl);
                // Drawn above the drop slots, which get z-index 0.
                Panel.SetZIndex(groupControl, 1);
                var frameLeft = groupLeft;
                var frameTop = top;
                // When the group has a note, its bar starts 6 above the current top.
                if (groupControl.HasNote())
                {
                    frameTop -= 6;
                }

                var childIndent = 25d;
                // This leading slot sits right under the group header, at the children's indent. A
                // drop there inserts the dragged item as the first child.
                AddDropSlot(conditionGroup, false, groupLeft + 20 + childIndent, top + groupControl.GetThickness());
                top += groupControl.GetThickness();
                for (var i = 0; i <= conditionGroup.Items.Count - 1; i++)
                {
                    var child = conditionGroup.Items[i];
                    top += 15;
                    var conditionToken =
                        child as Morph.CSContracts.Conditions.ConditionToken;
                    if (conditionToken != null)
                    {
                        var tokenControl = RenderToken(conditionToken, groupLeft + 20 + childIndent,
                            ref top);
                        // The control's selection comes from the tree item's own IsSelected flag.
                        tokenControl.IsSelected = child.IsSelected;
                        AddDropSlot(child, true, groupLeft + 20 + childIndent, top);
                    }
                    else
                    {
                        var childGroup =
                            child as Morph.CSContracts.Conditions.ConditionGroup;
                        if (childGroup != null)
                        {
                            RenderItem(childGroup, groupLeft + 20 + childIndent, ref top);
                        }
                    }

                    // Only the gaps between children get a connector, so n children get n minus 1
                    // labels. Each one sits in the 15-unit gap that the next pass of the loop
                    // adds.
                    if (i < conditionGroup.Items.Count - 1)
                    {
                        var connector = new TextBlock
                        {
                            Text = Morph.CSContracts.Util.EnumUtil.GetEnumDescription(conditionGroup.Type),
                            Height = 15,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Width = 25
                        };
                        canvas.Children.Add(connector);
                        // The connector starts 7 left of the bar's middle point at groupLeft + 20,
                        // so it is 25 wide and lies over the bar.
                        Canvas.SetLeft(connector, groupLeft + 20 - 7);
                        Canvas.SetTop(connector, top);
                    }
                }

                top += 15 + groupControl.GetThickness();
                Canvas.SetLeft(groupControl, frameLeft);
                Canvas.SetTop(groupControl, frameTop);
                groupControl.Width = 40.0;
                // The bar runs from frameTop down to the new top, covering header, children and
                // footer.
                groupControl.Height = top - frameTop;
                // The root group gets no trailing slot, because there is no parent group to insert
                // into after it.
                if (conditionGroup != GetConditionTree().RootGroup)
                {
                    AddDropSlot(conditionGroup, true, groupLeft, top);
                }

                if (item.IsNegated)
                {
                    var negatedLabel = new TextBlock
                    {
                        Text = StringTable.GetString(548577493),
                        Height = 15
                    };
                    canvas.Children.Add(negatedLabel);
                    // Canvas.GetLeft returns frameLeft, so the label lands 40 to its left, in the
                    // space that the negated offset opened up.
                    Canvas.SetLeft(negatedLabel, Canvas.GetLeft(groupControl) - 40);
                    var negatedTop = Canvas.GetTop(groupControl) + groupControl.Height / 2 - negatedLabel.Height / 2;
                    Canvas.SetTop(negatedLabel, negatedTop);
                }

                if (!string.IsNullOrEmpty(conditionGroup.Note))
                {
                    // A height of 16 and ellipsis trimming keep the note on one line. Occurrences
                    // of one StringTable string are replaced by another before display.
                    var noteLabel = new TextBlock
                    {
                        Text = conditionGroup.Note.Replace(StringTable.GetString(548604065),
                            StringTable.GetString(548604189)),
                        Height = 16,
                        MaxWidth = 1000,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        FontStyle = FontStyles.Italic,
                        Foreground = Brushes.Gray
                    };
                    canvas.Children.Add(noteLabel);
                    Canvas.SetLeft(noteLabel, frameLeft + groupControl.Width + 10);
                    Canvas.SetTop(noteLabel, frameTop);
                    return;
                }
            }
            else
            {
                // Any item that is not a group is cast to a token.
                RenderToken((Morph.CSContracts.Conditions.ConditionToken) item, left, ref top);
            }
        }

        /// <summary>
        /// Places the token's control at left and top and moves top past it. A null token returns
        /// null and leaves top unchanged. A new control is created and wired up only the first time
        /// a token is seen; later renders reuse it from the cache.
        /// </summary>
        private ConditionItemControl RenderToken(Morph.CSContracts.Conditions.ConditionToken token, double left, ref double top)
        {
            if (token != null)
            {
                ConditionItemControl tokenControl = null;
                if (itemControls.ContainsKey(token))
                {
                    tokenControl = (ConditionItemControl) itemControls[token];
                }
                else
                {
                    tokenControl = new ConditionItemControl(GetConditionBuilder());
                    tokenControl.SetToken(token);
                    tokenControl.ContextMenu = TokenContextMenu;
                    tokenControl.ConditionSelected += OnTokenSelected;
                    tokenControl.TypeChanged += OnTokenChangeStarting;
                    tokenControl.RequiredValueChanged += OnTokenChangeCompleted;
                    tokenControl.ValueExtraAreaShown += OnTokenEditStarting;
                    tokenControl.ValueExtraAreaHidden += OnTokenActionRequested;
                    // ConditionChanged only records history. The rebuild comes from other events
                    // such as SettingChanged or RequiredValueChanged.
                    tokenControl.ConditionChanged += delegate(object sender, EventArgs args)
                    {
                        try
                        {
                            history.Record();
                        }
                        catch (Exception ex)
                        {
                            OnError(ex, null);
                        }
                    };
                    tokenControl.SettingChanged += OnTokenValueChanged;
                    tokenControl.UnhandledExceptionHasHappened += OnTokenError;
                    tokenControl.StartingDragAndDrop += OnTokenDragStarted;
                    // GetDropSlot uses the pointer's position in the token's upper or lower half
                    // to choose the slot before or after the token.
                    tokenControl.DragOver += delegate(object sender, DragEventArgs args)
                    {
                        try
                        {
                            var target = (ConditionItemControl) sender;
                            var dropSlot = GetDropSlot(target, args);
                            HandleDragOver(dropSlot, args);
                        }
                        catch (Exception ex)
                        {
                            OnError(ex, null);
                        }
                    };
                    tokenControl.DragEnter += OnTokenDragEnter;
                    tokenControl.DragLeave += delegate(object sender, DragEventArgs args)
                    {
                        try
                        {
                            if (activeDropSlot != null)
                            {
                                activeDropSlot.UpdateDropLine(false);
                                activeDropSlot = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnError(ex, null);
                        }
                    };
                    tokenControl.Drop += delegate(object sender, DragEventArgs args)
                    {
                        try
                        {
                            var target = (ConditionItemControl) sender;
                            var dropSlot = GetDropSlot(target, args);
                            HandleDrop(dropSlot, args);
                        }
                        catch (Exception ex)
                        {
                            OnError(ex, null);
                        }
                    };
                    itemControls.Add(token, tokenControl);
                }

                // These run on every render, so reused controls also show the current options and
                // errors.
                tokenControl.OptionUpdate();
                tokenControl.ShowErrorMessage();
                // A negated token gets its label at left and the control itself moves 40 to the
                // right.
                if (token.IsNegated)
                {
                    var negatedLabel = new TextBlock
                    {
                        Text = StringTable.GetString(548577493),
                        Height = 15
                    };
                    canvas.Children.Add(negatedLabel);
                    Canvas.SetLeft(negatedLabel, left);
                    // Centres the 15-high label on the control. For a 31-high control the label
                    // sits 8 below top.
                    var negatedTop = top + (tokenControl.GetPreferredHeight() - negatedLabel.Height) / 2;
                    Canvas.SetTop(negatedLabel, negatedTop);
                }

                canvas.Children.Add(tokenControl);
                Canvas.SetLeft(tokenControl, token.IsNegated ? left + 40 : left);
                Canvas.SetTop(tokenControl, top);
                Panel.SetZIndex(tokenControl, 1);
                top += tokenControl.GetPreferredHeight();
                return tokenControl;
            }

            return null;
        }

        /// <summary>
        /// The zones fill the space under the content. Height is canvas height minus contentBottom
        /// minus 30, and each width is half of canvas width minus 60. Example: on a 500 by 400
        /// canvas with contentBottom 200, both zones are 220 wide and 170 high, starting at y 215.
        /// The And zone runs from x 20 and the Or zone from x 260. There are no zones for an empty
        /// tree or when either size is zero or less.
        /// </summary>
        private void SetUpDropZones()
        {
            andDropZone = null;
            orDropZone = null;
            if (GetConditionTree() == null || GetConditionTree().Root == null)
            {
                return;
            }

            // ActualHeight and ActualWidth are the sizes from the last layout pass.
            // OnCanvasSizeChanged recomputes the zones when they change.
            var zoneHeight = canvas.ActualHeight - contentBottom - 30d;
            if (zoneHeight <= 0d)
            {
                return;
            }

            var zoneWidth = (canvas.ActualWidth - 60d) / 2d;
            if (zoneWidth <= 0d)
            {
                return;
            }

            andDropZone =
                AddDropZone(Morph.CSContracts.Conditions.ConditionGroupType.And, 20d, zoneWidth, zoneHeight);
            orDropZone =
                AddDropZone(Morph.CSContracts.Conditions.ConditionGroupType.Or, 40d + zoneWidth, zoneWidth, zoneHeight);
        }

        /// <summary>
        /// Creates one zone for the given group type with the canvas background as its highlight
        /// brush. It is placed 15 below the content and starts in the highlight style; drags then
        /// switch it between the normal and dimmed styles.
        /// </summary>
        private ConditionGroupHeader AddDropZone(Morph.CSContracts.Conditions.ConditionGroupType type, double left, double width,
            double height)
        {
            var zone = new ConditionGroupHeader(type)
            {
                Height = height,
                Width = width
            };
            zone.SetHighlightBrush(canvas.Background);
            zone.Drop += new DragEventHandler(OnDropZoneDrop);
            zone.DragOver += new DragEventHandler(OnDropZoneDragOver);
            zone.DragEnter += new DragEventHandler(OnDropZoneDragEnter);
            zone.DragLeave += new DragEventHandler(OnDropZoneDragLeave);
            canvas.Children.Add(zone);
            Canvas.SetLeft(zone, left);
            Canvas.SetTop(zone, contentBottom + 15d);
            zone.ApplyHighlightStyle();
            return zone;
        }

        /// <summary>
        /// Creates a 205 by 15 slot with z-index 0 and the canvas background, and registers it
        /// under the item and the flag. Each key occurs once per rebuild, because every item is
        /// rendered once and dropSlots is cleared first.
        /// </summary>
        private void AddDropSlot(Morph.CSContracts.Conditions.ConditionTreeItem item, bool isMatch, double left,
            double top)
        {
            var dropSlot = new DropIndicatorCanvas(item, isMatch)
            {
                Background = canvas.Background
            };
            dropSlot.Drop += new DragEventHandler(OnDropSlotDrop);
            dropSlot.DragOver += delegate(object sender, DragEventArgs args)
            {
                try
                {
                    var target = (DropIndicatorCanvas) sender;
                    HandleDragOver(target, args);
                }
                catch (Exception ex)
                {
                    OnError(ex, null);
                }
            };
            dropSlot.DragEnter += delegate(object sender, DragEventArgs args)
            {
                scrollHost.BeginAutoScroll();
            };
            // Leaving a slot hides its line and clears activeDropSlot. The event is marked handled
            // so the parent's leave handling does not also run for it.
            dropSlot.DragLeave += delegate(object sender, DragEventArgs args)
            {
                try
                {
                    ((DropIndicatorCanvas) sender).UpdateDropLine(false);
                    activeDropSlot = null;
                    args.Handled = true;
                }
                catch (Exception ex)
                {
                    OnError(ex, null);
                }
            };
            canvas.Children.Add(dropSlot);
            Canvas.SetLeft(dropSlot, left);
            Canvas.SetTop(dropSlot, top);
            Panel.SetZIndex(dropSlot, 0);
            dropSlot.Height = 15;
            dropSlot.Width = 205;
            dropSlots.Add(new Tuple<Morph.CSContracts.Conditions.ConditionTreeItem, bool>(item,
                isMatch), dropSlot);
        }

        public void ResetSelection()
        {
            ClearSelection();
        }

        /// <summary>
        /// Selects the first condition of the tree, so that a drop from outside has a target; an
        /// empty tree leaves the selection as it is.
        /// </summary>
        public void SelectFirstItem()
        {
            var firstToken = GetConditionTree()?.GetAllTokens().FirstOrDefault();
            // The first token needs a cached control, so a token that has not been rendered yet is
            // skipped.
            if (firstToken == null || !itemControls.ContainsKey(firstToken))
            {
                return;
            }

            var tokenControl = (ConditionItemControl) itemControls[firstToken];
            tokenControl.IsSelected = true;
            // Going through OnTokenSelected sets the selection field, deselects every other
            // control and raises SelectionChanged.
            OnTokenSelected(tokenControl, EventArgs.Empty);
        }

        public void Refresh()
        {
            RefreshTree();
        }

        /// <summary>
        /// Starts a drag that carries the token object itself. WPF's DoDragDrop blocks until the
        /// drag ends, so the outside drop targets are hooked up only for the length of the drag.
        /// Afterwards, any zone not in the highlight style is put back into it.
        /// </summary>
        private void OnTokenDragStarted(object sender, MouseEventArgs args)
        {
            try
            {
                var tokenControl = (ConditionItemControl) sender;
                AttachExternalDropTargets();
                // Move and Copy are offered. The handlers decide between them by checking whether
                // Ctrl is the only modifier held.
                DragDrop.DoDragDrop(this, tokenControl.GetToken(), DragDropEffects.Move | DragDropEffects.Copy);
                DetachExternalDropTargets();
                if (andDropZone != null && !andDropZone.IsHighlighted())
                {
                    andDropZone.ApplyHighlightStyle();
                }

                if (orDropZone != null && !orDropZone.IsHighlighted())
                {
                    orDropZone.ApplyHighlightStyle();
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// The group counterpart of OnTokenDragStarted. The drag data is the ConditionGroup itself.
        /// </summary>
        private void OnGroupDragStarted(object sender, MouseEventArgs args)
        {
            try
            {
                var groupControl = (ConditionGroupView) sender;
                AttachExternalDropTargets();
                DragDrop.DoDragDrop(this, groupControl.GetConditionGroup(), DragDropEffects.Move | DragDropEffects.Copy);
                DetachExternalDropTargets();
                if (andDropZone != null && !andDropZone.IsHighlighted())
                {
                    andDropZone.ApplyHighlightStyle();
                }

                if (orDropZone != null && !orDropZone.IsHighlighted())
                {
                    orDropZone.ApplyHighlightStyle();
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnCanvasPreviewDragOver(object sender, DragEventArgs args)
        {
            try
            {
                HandlePreviewDragOver(args);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnCanvasDragEnter(object sender, DragEventArgs args)
        {
            scrollHost.BeginAutoScroll();
        }

        private void OnCanvasDragLeave(object sender, DragEventArgs args)
        {
            scrollHost.EndAutoScroll();
        }

        /// <summary>
        /// Recomputes the zone sizes from the new canvas size with the same formulas as
        /// SetUpDropZones. Existing zones are resized and moved, or removed when there is no longer
        /// room. If there are no zones, SetUpDropZones tries to create them.
        /// </summary>
        private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs args)
        {
            try
            {
                if (andDropZone != null && orDropZone != null)
                {
                    var zoneHeight = args.NewSize.Height - contentBottom - 30d;
                    var zoneWidth = (args.NewSize.Width - 60d) / 2d;
                    if (zoneHeight <= 0d || zoneWidth <= 0d)
                    {
                        canvas.Children.Remove(andDropZone);
                        canvas.Children.Remove(orDropZone);
                        andDropZone = null;
                        orDropZone = null;
                    }
                    else
                    {
                        andDropZone.Width = zoneWidth;
                        andDropZone.Height = zoneHeight;
                        orDropZone.Width = zoneWidth;
                        orDropZone.Height = zoneHeight;
                        Canvas.SetLeft(andDropZone, 20d);
                        Canvas.SetTop(andDropZone, contentBottom + 15d);
                        Canvas.SetLeft(orDropZone, 40d + zoneWidth);
                        Canvas.SetTop(orDropZone, contentBottom + 15d);
                    }
                }
                else
                {
                    SetUpDropZones();
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// When a tree exists but has no root, draws a hint text from StringTable in a resource
        /// brush. The text is centred vertically, 10 from each side. A null tree draws nothing.
        /// </summary>
        private void OnCanvasRendering(object sender, ObjectEventArgs<DrawingContext> args)
        {
            try
            {
                var drawingContext = args.Object;
                if (GetConditionTree() != null && GetConditionTree().Root == null)
                {
                    var formattedText = Morph.Wpf.Common.Utils.WpfUtil.FormatText(StringTable.GetString(548577483),
                        FontFamily.ToString(), FontSize, false, false, canvas.ActualWidth - 20,
                        canvas.ActualHeight - 20, TextAlignment.Center,
                        (Brush) FindResource(StringTable.GetString(548577505)), true);
                    drawingContext.DrawText(formattedText,
                        new Point(10, (canvas.ActualHeight - formattedText.Height) / 2));
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// The bare canvas accepts a drop only while the tree is empty. Drops onto a filled tree go
        /// through the slots, items and zones, which mark the event handled themselves.
        /// </summary>
        private void OnCanvasDragOver(object sender, DragEventArgs args)
        {
            try
            {
                args.Handled = true;
                args.Effects = DragDropEffects.None;
                if (GetConditionTree().Root == null)
                {
                    args.Effects = DragDropEffects.Move;
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnDropSlotDrop(object sender, DragEventArgs args)
        {
            try
            {
                var dropSlot = (DropIndicatorCanvas) sender;
                HandleDrop(dropSlot, args);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Switches the zone to its normal style while a condition drag is over it. Other drags are
        /// marked handled and ignored.
        /// </summary>
        private void OnDropZoneDragEnter(object sender, DragEventArgs args)
        {
            try
            {
                args.Handled = true;
                if (!IsConditionDrag(args))
                {
                    return;
                }

                ((ConditionGroupHeader) sender).ApplyNormalStyle();
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Dims the zone again when a condition drag leaves it.
        /// </summary>
        private void OnDropZoneDragLeave(object sender, DragEventArgs args)
        {
            try
            {
                args.Handled = true;
                if (!IsConditionDrag(args))
                {
                    return;
                }

                ((ConditionGroupHeader) sender).ApplyDimmedStyle();
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnTokenDragEnter(object sender, DragEventArgs args)
        {
            scrollHost.BeginAutoScroll();
        }

        private void OnGroupDragOver(object sender, DragEventArgs args)
        {
            try
            {
                var groupControl = (ConditionGroupView) sender;
                var dropSlot = GetDropSlot(groupControl, args);
                HandleDragOver(dropSlot, args);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private void OnGroupDragEnter(object sender, DragEventArgs args)
        {
            scrollHost.BeginAutoScroll();
        }

        private void OnGroupDrop(object sender, DragEventArgs args)
        {
            try
            {
                var groupControl = (ConditionGroupView) sender;
                var dropSlot = GetDropSlot(groupControl, args);
                HandleDrop(dropSlot, args);
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        private DropIndicatorCanvas LookupDropSlot(Morph.CSContracts.Conditions.ConditionTreeItem item, bool isMatch)
        {
            var key = new Tuple<Morph.CSContracts.Conditions.ConditionTreeItem, bool>(item,
                isMatch);
            if (!dropSlots.ContainsKey(key))
            {
                return null;
            }

            return dropSlots[key];
        }

        /// <summary>
        /// The lower half of a token maps to the token's own trailing slot. The upper half maps to
        /// the slot before the token: the parent group's leading slot if the token comes first,
        /// otherwise the trailing slot of the previous sibling. Example: in And(A, B), the upper
        /// half of B gives A's trailing slot. A token with no parent has no slot before it, so the
        /// result is null.
        /// </summary>
        private DropIndicatorCanvas GetDropSlot(ConditionItemControl tokenControl, DragEventArgs args)
        {
            var conditionToken = tokenControl.GetToken();
            var position = args.GetPosition(tokenControl);
            if (position.Y > tokenControl.ActualHeight / 2.0)
            {
                return LookupDropSlot(conditionToken, true);
            }

            if (conditionToken.ParentGroup == null)
            {
                return null;
            }

            if (GetConditionTree().IsFirst(conditionToken, conditionToken.ParentGroup))
            {
                return LookupDropSlot(conditionToken.ParentGroup, false);
            }

            var previousTo = GetConditionTree().GetPreviousTo(conditionToken);
            if (previousTo != null)
            {
                return LookupDropSlot(previousTo, true);
            }

            return null;
        }

        /// <summary>
        /// The lower half of a group maps to the trailing slot of its last child, the upper half to
        /// the group's own leading slot.
        /// </summary>
        private DropIndicatorCanvas GetDropSlot(ConditionGroupView groupControl, DragEventArgs args)
        {
            var conditionGroup = groupControl.GetConditionGroup();
            if (args.GetPosition(groupControl).Y > groupControl.ActualHeight / 2.0)
            {
                return LookupDropSlot(conditionGroup.Items.Last(), true);
            }

            return LookupDropSlot(conditionGroup, false);
        }

        /// <summary>
        /// A drag counts as a condition drag when it carries a dragged column under a StringTable
        /// format name, or a token or group object.
        /// </summary>
        private bool IsConditionDrag(DragEventArgs args)
        {
            return args.Data.GetDataPresent(StringTable.GetString(548577411)) ||
                   args.Data.GetDataPresent(typeof(Morph.CSContracts.Conditions.ConditionToken)) ||
                   args.Data.GetDataPresent(typeof(Morph.CSContracts.Conditions.ConditionGroup));
        }

        /// <summary>
        /// Does nothing for foreign drags or an empty tree. When the vertical scroll bar is
        /// visible, the drag only drives auto-scroll. Otherwise, with the pointer above
        /// contentBottom both zones get the highlight style, and below it any highlighted zone is
        /// dimmed.
        /// </summary>
        private void HandlePreviewDragOver(DragEventArgs args)
        {
            if (!IsConditionDrag(args))
            {
                return;
            }

            if (GetConditionTree().Root == null)
            {
                return;
            }

            if (scrollHost.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                scrollHost.AutoScroll(args);
                return;
            }

            // Less than 30 units below the content leaves no room for zones, which matches the
            // margin SetUpDropZones takes off.
            if (canvas.ActualHeight - contentBottom < 30.0 || andDropZone == null || orDropZone == null)
            {
                return;
            }

            if (args.GetPosition(canvas).Y < contentBottom)
            {
                andDropZone.ApplyHighlightStyle();
                orDropZone.ApplyHighlightStyle();
                return;
            }

            if (andDropZone.IsHighlighted())
            {
                andDropZone.ApplyDimmedStyle();
            }

            if (orDropZone.IsHighlighted())
            {
                orDropZone.ApplyDimmedStyle();
            }
        }

        /// <summary>
        /// Replaces the list and turns on AllowDrop for each control. Their handlers are attached
        /// only while a drag from this editor runs.
        /// </summary>
        public void SetExternalDropTargets(Control[] controls)
        {
            externalDropTargets.Clear();
            foreach (var control in controls)
            {
                control.AllowDrop = true;
                externalDropTargets.Add(control);
            }
        }

        private void AttachExternalDropTargets()
        {
            foreach (var control in externalDropTargets)
            {
                var uiElement = control;
                uiElement.DragOver += OnExternalDragOver;
                uiElement.Drop += OnExternalDrop;
            }
        }

        private void DetachExternalDropTargets()
        {
            foreach (var control in externalDropTargets)
            {
                var uiElement = control;
                uiElement.DragOver -= OnExternalDragOver;
                uiElement.Drop -= OnExternalDrop;
            }
        }

        /// <summary>
        /// Outside targets accept only tokens and groups, as a move. A dragged column gets no
        /// effect here.
        /// </summary>
        private void OnExternalDragOver(object sender, DragEventArgs args)
        {
            try
            {
                if (args.Data.GetDataPresent(typeof(Morph.CSContracts.Conditions.ConditionToken)) ||
                    args.Data.GetDataPresent(
                        typeof(Morph.CSContracts.Conditions.ConditionGroup)))
                {
                    args.Effects = DragDropEffects.Move;
                    args.Handled = true;
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// A token or group dropped on an outside target is removed from the tree.
        /// </summary>
        private void OnExternalDrop(object sender, DragEventArgs args)
        {
            try
            {
                var item = GetDraggedItem(args);
                if (item != null)
                {
                    // DeleteItem records history and covers the root case as well, so dragging the
                    // root out empties the tree.
                    DeleteItem(item);
                    args.Handled = true;
                }
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// The column a drag from outside carries (the builder makes the condition column of it),
        /// or null.
        /// </summary>
        private Morph.CSContracts.Conditions.ConditionColumn GetDraggedColumn(DragEventArgs args)
        {
            if (!args.Data.GetDataPresent(StringTable.GetString(548577411)))
            {
                return null;
            }

            // Data of another type gives null instead of throwing.
            var dragColumn = args.Data.GetData(StringTable.GetString(548577411)) as DragColumn;
            return dragColumn == null ? null : GetConditionBuilder().ColumnFromDragObject(dragColumn);
        }

        /// <summary>
        /// Returns a dragged token, or a dragged group if there is no token, or null.
        /// </summary>
        private Morph.CSContracts.Conditions.ConditionTreeItem GetDraggedItem(DragEventArgs args)
        {
            return (Morph.CSContracts.Conditions.ConditionTreeItem)
                (args.Data.GetData(typeof(Morph.CSContracts.Conditions.ConditionToken)) as Morph.CSContracts.Conditions.ConditionToken)
                ?? args.Data.GetData(typeof(Morph.CSContracts.Conditions.ConditionGroup)) as Morph.CSContracts.Conditions.ConditionGroup;
        }

        /// <summary>
        /// A column dropped on the empty canvas becomes the root condition.
        /// </summary>
        private void OnCanvasDrop(object sender, DragEventArgs args)
        {
            try
            {
                var column = GetDraggedColumn(args);
                if (column != null)
                {
                    // AddConditionToEmpty ignores the column when the tree already has a root.
                    AddConditionToEmpty(column);
                }

                args.Handled = true;
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// A column can always be dropped on a zone; a token or group can be moved there unless it
        /// is the root itself, and copied (Ctrl) always.
        /// </summary>
        private void OnDropZoneDragOver(object sender, DragEventArgs args)
        {
            try
            {
                args.Effects = DragDropEffects.None;
                args.Handled = true;
                // Only Ctrl on its own counts as copy. Ctrl together with Shift is treated as a
                // move.
                var isCopy = Keyboard.Modifiers == ModifierKeys.Control;
                if (GetDraggedColumn(args) != null)
                {
                    args.Effects = DragDropEffects.Move;
                    return;
                }

                var item = GetDraggedItem(args);
                if (item == null || (item == GetConditionTree().Root && !isCopy))
                {
                    return;
                }

                args.Effects = isCopy ? DragDropEffects.Copy : DragDropEffects.Move;
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Dropping on a zone puts the whole current root and the dropped column or item under a
        /// new root group of the zone's type. A move takes the item out of its group first.
        /// </summary>
        private void OnDropZoneDrop(object sender, DragEventArgs args)
        {
            try
            {
                var zone = (ConditionGroupHeader) sender;
                var isCopy = Keyboard.Modifiers == ModifierKeys.Control;
                var column = GetDraggedColumn(args);
                // A dragged column takes priority. The item is looked up only when there is no
                // column.
                var item = column == null ? GetDraggedItem(args) : null;
                if (column == null && item == null)
                {
                    return;
                }

                history.Record();
                if (item != null)
                {
                    if (isCopy)
                    {
                        // A copy is cloned, so the original stays where it is.
                        item = item.Clone();
                    }
                    else
                    {
                        // A move removes the item from its group before the root is wrapped.
                        // OnDropZoneDragOver refuses to move the root itself.
                        item.ParentGroup.Remove(item);
                    }
                }

                var newGroup = new Morph.CSContracts.Conditions.ConditionGroup(zone.GetGroupType());
                newGroup.AddItem(GetConditionTree().Root);
                if (column != null)
                {
                    AddTokenToGroup(newGroup, column, -1);
                }
                else
                {
                    AddItemToGroup(newGroup, item, -1);
                }

                GetConditionTree().Root = newGroup;
                // Collapses groups that the move left with one child. Example: root And(A, B) with
                // B moved to the Or zone first becomes Or(And(A), B), and then an Or group over A
                // and B.
                CoalesceGroups();
                RefreshTree();
                OnTreeChanged(EventArgs.Empty);
                args.Handled = true;
            }
            catch (Exception e)
            {
                OnError(e, null);
            }
        }

        /// <summary>
        /// Sets the drag effect over a slot and shows its drop line. A move is refused onto the item
        /// itself, onto the leading slot of its own group when it is already first, into its own
        /// descendants, or right after the item before it: those would change nothing or make a
        /// cycle. A copy (Ctrl) is always allowed. Only one slot shows its line at a time.
        /// </summary>
        private void HandleDragOver(DropIndicatorCanvas dropSlot, DragEventArgs args)
        {
            args.Handled = true;
            args.Effects = DragDropEffects.None;
            if (dropSlot == null)
            {
                return;
            }

            var isCopy = Keyboard.Modifiers == ModifierKeys.Control;
            var slotItem = dropSlot.GetConditionItem();
            // A dragged column can be dropped on any slot, as a move.
            if (GetDraggedColumn(args) != null)
            {
                args.Effects = DragDropEffects.Move;
            }
            else
            {
                var item = GetDraggedItem(args);
                if (item != null)
                {
                    if (isCopy)
                    {
                        args.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        var slotGroup = slotItem as Morph.CSContracts.Conditions.ConditionGroup;
                        // Each part of the refusal test matches a case in the summary. The second
                        // part catches the leading slot of a group whose first child is the
                        // dragged item.
                        var refused = slotItem == item
                                      || (slotGroup != null && !dropSlot.IsGroup() && slotGroup.Items.Count > 0 &&
                                          slotGroup.Items[0] == item)
                                      || (item is Morph.CSContracts.Conditions.ConditionGroup &&
                                          GetConditionTree().IsChildOf(slotItem, (Morph.CSContracts.Conditions.ConditionGroup) item))
                                      || GetConditionTree().IsPreviousTo(slotItem, item);
                        if (!refused)
                        {
                            args.Effects = DragDropEffects.Move;
                        }
                    }
                }
            }

            if (activeDropSlot != null && activeDropSlot != dropSlot)
            {
                activeDropSlot.UpdateDropLine(false);
                activeDropSlot = null;
            }

            // The line is shown only when some effect was allowed, and only a shown line makes the
            // slot the active one.
            dropSlot.UpdateDropLine(args.Effects != DragDropEffects.None);
            if (dropSlot.IsDropLineShown())
            {
                activeDropSlot = dropSlot;
            }
        }

        /// <summary>
        /// Drops on a slot: a trailing slot inserts right after its item in that item's group, a
        /// group's leading slot inserts as its first child. A move takes the item out first, so the
        /// index is read from the list without it; single-child groups are collapsed afterwards.
        /// </summary>
        private void HandleDrop(DropIndicatorCanvas dropSlot, DragEventArgs args)
        {
            args.Handled = true;
            scrollHost.EndAutoScroll();
            if (dropSlot == null)
            {
                return;
            }

            var isCopy = Keyboard.Modifiers == ModifierKeys.Control;
            var slotItem = dropSlot.GetConditionItem();
            var column = GetDraggedColumn(args);
            Morph.CSContracts.Conditions.ConditionTreeItem item;
            if (column != null)
            {
                history.Record();
                // A column becomes a new token. Recording here means the column path does not
                // reach the token checks below.
                item = new Morph.CSContracts.Conditions.ConditionToken(column);
            }
            else
            {
                item = GetDraggedItem(args);
                // Dropping an item onto its own slot does nothing.
                if (item == null || item == slotItem)
                {
                    return;
                }

                // The root group, which has no parent, cannot be moved, and no group can be moved
                // into its own descendants. Copies pass this check.
                if (!isCopy && item is Morph.CSContracts.Conditions.ConditionGroup &&
                    (item.ParentGroup == null || GetConditionTree().IsChildOf(slotItem, (Morph.CSContracts.Conditions.ConditionGroup) item)))
                {
                    return;
                }

                // A slot whose item is a token without a parent has no group to insert into, so
                // the drop is ignored.
                if (slotItem is Morph.CSContracts.Conditions.ConditionToken && slotItem.ParentGroup == null)
                {
                    return;
                }

                // History is recorded only after all checks pass, so a refused drop adds no undo
                // step.
                history.Record();
                if (isCopy)
                {
                    item = item.Clone();
                }
                else
                {
                    item.ParentGroup.Remove(item);
                }
            }

            var slotGroup = slotItem as Morph.CSContracts.Conditions.ConditionGroup;
            if (slotGroup != null && !dropSlot.IsGroup())
            {
                slotGroup.InsertItem(0, item);
            }
            else
            {
                // For a move, the index is read after removal. Example: moving A after B in a
                // group [A, B, C] first leaves [B, C], where B has index 0, so A goes in at 1,
                // giving [B, A, C].
                var index = slotItem.ParentGroup.Items.IndexOf(slotItem);
                slotItem.ParentGroup.InsertItem(index + 1, item);
            }

            CoalesceGroups();
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        public bool CanUndo()
        {
            return history.CanUndo();
        }

        /// <summary>
        /// After the history step, the view is rebuilt and listeners are told that the tree
        /// changed.
        /// </summary>
        public void Undo()
        {
            history.Undo();
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        public bool CanRedo()
        {
            return history.CanRedo();
        }

        public void Redo()
        {
            history.Redo();
            RefreshTree();
            OnTreeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        protected void OnSelectionChanged(EventArgs args)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, args);
            }
        }

        protected void OnTreeChanged(EventArgs args)
        {
            if (TreeChanged != null)
            {
                TreeChanged(this, args);
            }
        }

        protected void OnActionRequested(EventArgs args)
        {
            if (ActionRequested != null)
            {
                ActionRequested(this, args);
            }
        }

        protected void OnError(ExceptionEventArgs2 args)
        {
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, args);
            }
        }

        /// <summary>
        /// Every caller in this class passes a null message, so only the exception is carried.
        /// </summary>
        protected void OnError(Exception exception, string message)
        {
            OnError(new ExceptionEventArgs2(exception, message));
        }
    }
}
