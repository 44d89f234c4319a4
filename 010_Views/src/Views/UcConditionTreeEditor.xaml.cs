/*
 * Lays out a condition tree of tokens and AND/OR groups as controls on a canvas inside an
 * auto-scrolling viewer, and lets the user edit it through menus, the Delete key and drag and
 * drop. Most edits follow the same order: save an undo state, change the tree, normalize it where
 * groups may be left with one item, call RebuildLayout, then raise TreeModified. RebuildLayout
 * clears the canvas and redraws the tree recursively. It reuses the per-item controls cached in
 * _mapObjects and records a drop slot for each insertion point in _mapSlots. During a drag, the
 * pointer is mapped to a DropSlot, DrawPreview decides the allowed effect and highlights that
 * slot, and DropOnSlot performs the move, copy or column insert. Two hidden areas under the tree
 * accept drops that wrap the whole root in a new AND or OR group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    /// <summary>
    /// A sealed UserControl whose Content is the scroll viewer built in the constructor; all
    /// drawing happens on the inner canvas, never directly on the control.
    /// </summary>
    internal sealed class UcConditionTreeEditor : UserControl
    {
        #region private vars
        /// <summary>
        /// Scroll viewer that wraps the canvas; drag and left-button handlers start and stop its
        /// auto scrolling, and its scroll info is invalidated after every layout pass.
        /// </summary>
        private AutoScrollViewer _canvasUC;
        /// <summary>
        /// Holds every drawn control, label, drop slot and drop area; RebuildLayout empties it
        /// completely before each redraw.
        /// </summary>
        private ChildExtentCanvas _canvas;
        /// <summary>
        /// Null until SetTree is called. Most editing methods dereference GetTree() without a null
        /// check, so a tree has to be set before they run.
        /// </summary>
        private ConditionTree _tree;
        /// <summary>
        /// Assigned as the ContextMenu of each group control created in DrawItem.
        /// </summary>
        private ContextMenu _itemMenu;
        /// <summary>
        /// Assigned as the ContextMenu of each token selector created in DrawToken.
        /// </summary>
        private ContextMenu _groupMenu;
        /// <summary>
        /// Opened by a right-button press that reaches the canvas itself; when it is null, the
        /// press clears the selection instead.
        /// </summary>
        private ContextMenu _canvasMenu;
        /// <summary>
        /// Held for consumers through the getter and setter pair in the accessors region.
        /// </summary>
        private Func<string, Task<Dataset>> _datasetLoader;
        /// <summary>
        /// Held for consumers through the getter and setter pair in the accessors region.
        /// </summary>
        private Action _refreshAction;
        /// <summary>
        /// Same as the dataset loader above, but with a second string argument; kept only through
        /// its accessor pair.
        /// </summary>
        private Func<string, string, Task<Dataset>> _datasetLoaderWithSchema;
        /// <summary>
        /// Held for consumers through the getter and setter pair in the accessors region.
        /// </summary>
        private Action _resetAction;
        /// <summary>
        /// Last column map passed to ApplyColumns, keyed by column name plus its IsExpression flag.
        /// PasteTree hands it back to ApplyColumns so the pasted tokens get the same column
        /// metadata.
        /// </summary>
        private Dictionary<Tuple<string, bool>, ConditionColumn> _mapColumns;
        /// <summary>
        /// Built with this editor. SaveState is called before each tree change so that Undo and
        /// Redo can restore the earlier tree.
        /// </summary>
        private CanvasUndoManager _undoManagerCanvas;
        /// <summary>
        /// Currently selected token or group; it is a plain field, so the IsSelected flags on the
        /// drawn controls are updated separately by the selection handlers.
        /// </summary>
        private ConditionTreeItem _selection;
        /// <summary>
        /// Y coordinate just below the last drawn item, written by RebuildLayout. The drop areas
        /// are placed 15 px below it, and HandlePreviewDragOver uses it as the line between the
        /// tree and the empty area.
        /// </summary>
        private double _canvasBottom;
        /// <summary>
        /// The one slot that is currently highlighted during a drag, or null; DrawPreview and the
        /// leave handlers keep at most one slot lit.
        /// </summary>
        private DropSlot _highlightedSlot;
        /// <summary>
        /// Drop area that wraps the root in an AND group; null when there is no root or not enough
        /// free space below the tree.
        /// </summary>
        private TreeGroup _insertDrtGroup;
        /// <summary>
        /// Drop area that wraps the root in an OR group; it is created and removed together with
        /// _insertDrtGroup.
        /// </summary>
        private TreeGroup _insertDrtTank;
        /// <summary>
        /// Cleared and refilled on every layout. The key is (item, after): after=false on a group
        /// means its leading slot, and after=true means the slot following that item.
        /// </summary>
        private Dictionary<Tuple<ConditionTreeItem, bool>, DropSlot> _mapSlots = new Dictionary<Tuple<ConditionTreeItem, bool>, DropSlot>();
        /// <summary>
        /// Caches the control drawn for each tree item so it survives rebuilds with its state and
        /// its once-attached event handlers. RemoveItem deletes entries, ResetTree replaces the
        /// dictionary, and RemoveItem clears it when the root goes.
        /// </summary>
        private Dictionary<ConditionTreeItem, object> _mapObjects = new Dictionary<ConditionTreeItem, object>();
        /// <summary>
        /// External controls registered through RegisterDropControl as targets that delete the
        /// dropped item.
        /// </summary>
        private List<Control> _listDropHandlers = new List<Control>();
        #endregion private vars

        #region constructor
        /// <summary>
        /// Builds the canvas and wires its drag, mouse, key, size and render events. It then wraps
        /// the canvas in the scroll viewer, makes that viewer the Content, starts its timer and
        /// finally creates the undo manager.
        /// </summary>
        public UcConditionTreeEditor()
        {
            _canvas = new ChildExtentCanvas
            {
                AllowDrop = true,
                Focusable = false,
                FocusVisualStyle = null,
                Background = (Brush)FindResource(ResourceStrings.Lookup(1419673253))
            };
            // The preview handler runs before child handlers and decides whether the drop areas
            // below the tree are shown or the viewer auto-scrolls instead.
            _canvas.PreviewDragOver += canvas_PreviewDragOver;
            // On the bare canvas, a drag is accepted as a move only while the tree has no root.
            // Over a populated tree the effect stays None here, and the slot, selector and group
            // handlers decide instead.
            _canvas.DragOver += (e, v) =>
            {
                try
                {
                    v.Handled = true;
                    v.Effects = DragDropEffects.None;

                    if (GetTree().Root == null)
                    {
                        v.Effects = DragDropEffects.Move;
                    }
                }
                catch (Exception ex)
                {
                    ReportException(ex, null);
                }
            };
            _canvas.Drop += canvas_Drop;
            _canvas.PreviewKeyDown += DownKeyHandler;
            _canvas.MouseDown += canvas_MouseDown;
            _canvas.PreviewMouseDown += canvas_PreviewMouseDown;
            // Ends the auto scrolling that canvas_PreviewMouseDown starts on a left press.
            _canvas.PreviewMouseUp += (e, v) =>
            {
                try
                {
                    if (v.ChangedButton == MouseButton.Left)
                    {
                        _canvasUC.StopScrolling();
                    }
                }
                catch (Exception ex)
                {
                    ReportException(ex, null);
                }
            };
            // Any drag entering the canvas starts auto scrolling; canvas_DragLeave and DropOnSlot
            // stop it.
            _canvas.DragEnter += (e, v) =>
            {
                _canvasUC.StartScrolling();
            };
            _canvas.DragLeave += canvas_DragLeave;
            _canvas.SizeChanged += canvas_SizeChanged;
            // The canvas raises this event with its DrawingContext; canvas_Rendered uses it to
            // paint the empty-tree hint.
            _canvas.ObjectRendered += canvas_Rendered;

            // The viewer must exist before it becomes Content and before InitializeTimer is called
            // on it.
            _canvasUC = ControlFactory.CreateScrollViewer(_canvas, false, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            Content = _canvasUC;
            _canvasUC.InitializeTimer();

            // Created last, once the canvas and viewer are ready, since it receives the whole
            // editor.
            _undoManagerCanvas = new CanvasUndoManager(this);
        }
        #endregion constructor

        #region accessors
        public ConditionTree GetTree()
        {
            return _tree;
        }

        /// <summary>
        /// Only swaps the reference. It neither redraws nor clears _mapObjects; callers such as
        /// PasteTree call RebuildLayout themselves, and ResetTree also replaces the control cache.
        /// </summary>
        public void SetTree(ConditionTree tree)
        {
            _tree = tree;
        }

        public ContextMenu GetItemMenu()
        {
            return _itemMenu;
        }

        public void SetItemMenu(ContextMenu menu)
        {
            _itemMenu = menu;
        }

        public ContextMenu GetGroupMenu()
        {
            return _groupMenu;
        }

        public void SetGroupMenu(ContextMenu menu)
        {
            _groupMenu = menu;
        }

        public ContextMenu GetCanvasMenu()
        {
            return _canvasMenu;
        }

        public void SetCanvasMenu(ContextMenu menu)
        {
            _canvasMenu = menu;
        }

        public Func<string, Task<Dataset>> GetDatasetLoader()
        {
            return _datasetLoader;
        }

        public void SetDatasetLoader(Func<string, Task<Dataset>> loader)
        {
            _datasetLoader = loader;
        }

        public Action GetRefreshAction()
        {
            return _refreshAction;
        }

        public void SetRefreshAction(Action action)
        {
            _refreshAction = action;
        }

        public Func<string, string, Task<Dataset>> GetDatasetLoaderWithSchema()
        {
            return _datasetLoaderWithSchema;
        }

        public void SetDatasetLoaderWithSchema(Func<string, string, Task<Dataset>> loader)
        {
            _datasetLoaderWithSchema = loader;
        }

        public Action GetResetAction()
        {
            return _resetAction;
        }

        public void SetResetAction(Action action)
        {
            _resetAction = action;
        }
        #endregion accessors

        #region ui methods

        /// <summary>
        /// Only the selectors that the last RebuildLayout put on the canvas; tokens that are not
        /// drawn have no entry here.
        /// </summary>
        private IEnumerable<UcItemSelector> GetSelectors()
        {
            return _canvas.Children.OfType<UcItemSelector>();
        }

        /// <summary>
        /// Joins each selector's values with a looked-up delimiter before and after RefreshValues
        /// and compares the two strings. If any selector changed, the layout is rebuilt once at the
        /// end. For example, values [a, b] becoming [a] give different joined strings, so ret turns
        /// true.
        /// </summary>
        public void RefreshIfChanged()
        {
            var ret = false;
            foreach (var selector in GetSelectors())
            {
                var orig = selector.GetValues().ToDelimitedString(ResourceStrings.Lookup(1419672697));
                selector.RefreshValues();

                // Once a change is found, only the comparison is skipped; every remaining selector
                // is still refreshed.
                if (!ret)
                {
                    ret = orig != selector.GetValues().ToDelimitedString(ResourceStrings.Lookup(1419672697));
                }
            }
            if (ret)
            {
                RebuildLayout();
            }
        }

        /// <summary>
        /// Also returns true when no selectors are drawn, since All over an empty sequence is true.
        /// </summary>
        public bool AllItemsEmpty()
        {
            return GetSelectors().All(s => CollectionUtil.IsListNullOrEmpty(s.GetValues()));
        }

        /// <summary>
        /// Copies type, native type and missing flag from the map onto every token's column, and
        /// re-checks each condition and each drawn selector. A null map or a missing tree returns
        /// without storing the map.
        /// </summary>
        public void ApplyColumns(Dictionary<Tuple<string, bool>, ConditionColumn> dict)
        {
            if (dict == null || GetTree() == null)
            {
                return;
            }

            _mapColumns = dict;

            foreach (var column in GetTree().GetAllTokens())
            {
                // Built the same way as the _mapColumns key, so expression and plain columns with
                // one name stay apart.
                var key = new Tuple<string, bool>(column.Column.Name, column.Column.IsExpression);
                if (dict.ContainsKey(key))
                {
                    var cc = dict[key];
                    column.Column.Type = cc.Type;
                    column.Column.NativeType = cc.NativeType;
                    column.Column.IsMissing = cc.IsMissing;
                    // The expression text is only copied for expression columns; a plain column
                    // keeps whatever Expression it had.
                    if (cc.IsExpression)
                    {
                        column.Column.Expression = cc.Expression;
                    }
                }
                else
                {
                    // A column absent from the map is reset to default values and flagged
                    // IsMissing, so its selector can show it as unresolved.
                    column.Column.Type = default(DbColumnType);
                    column.Column.NativeType = string.Empty;
                    column.Column.IsMissing = true;
                    column.Column.Expression = string.Empty;
                }

                // Lets the condition adjust itself to the column's possibly new type.
                if (column.Condition != null)
                {
                    column.Condition.HandleColumnChange();
                }

                // A token that has already been drawn is refreshed in place; no relayout is
                // triggered here.
                if (_mapObjects.ContainsKey(column))
                {
                    var control = (UcItemSelector)_mapObjects[column];
                    control.RefreshColumn();
                    control.RefreshDisplayType();
                    control.RefreshCondition();
                }
            }
        }

        /// <summary>
        /// No-op without a tree. Otherwise the tree renames the expression and the canvas is
        /// redrawn so that the selectors show the new name.
        /// </summary>
        public void RenameColumnExpression(string oldName, string newName)
        {
            if (GetTree() != null)
            {
                GetTree().RenameExpression(oldName, newName);
                RebuildLayout();
            }
        }

        #endregion ui methods

        #region event handlers

        /// <summary>
        /// Delete removes the selected item unless a TextBox has keyboard focus, so that Delete
        /// keeps editing text inside a selector.
        /// </summary>
        private void DownKeyHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete && !(Keyboard.FocusedElement is TextBox))
                {
                    DeleteSelected();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// A right press opens the canvas menu when one is set. Any other press, or a right press
        /// with no menu, clears the selection and refreshes changed selector values. The event is
        /// marked handled in both cases.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.RightButton == MouseButtonState.Pressed && GetCanvasMenu() != null)
                {
                    GetCanvasMenu().IsOpen = true;
                }
                else
                {
                    ClearSelection();
                    RefreshIfChanged();
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Starts auto scrolling on any left press inside the canvas; the PreviewMouseUp handler in
        /// the constructor stops it.
        /// </summary>
        private void canvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _canvasUC.StartScrolling();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Enforces a single selection. The chosen token becomes _selection, every other selector
        /// and every group control is deselected, and Changed is raised rather than TreeModified
        /// because the tree itself is unchanged.
        /// </summary>
        private void selector_Selected(object sender, EventArgs e)
        {
            try
            {
                var selector = (UcItemSelector)sender;
                SetSelectedItem(selector.GetToken());
                foreach (var other in _canvas.Children.OfType<UcItemSelector>().Except(new[] { selector }))
                {
                    other.IsSelected = false;
                }
                foreach (var group in _canvas.Children.OfType<UcHighContrastCondition>())
                {
                    group.IsSelected = false;
                }
                // May rebuild the layout when a selector's values changed in the meantime.
                RefreshIfChanged();
                OnChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// A selector edited its token. The undo state was saved earlier by the column-changing
        /// handler attached in DrawToken, so this handler only redraws and reports the change.
        /// </summary>
        private void selector_Changed(object sender, EventArgs e)
        {
            try
            {
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Saves an undo state when a selector reports a copy.
        /// </summary>
        private void selector_Copied(object sender, EventArgs e)
        {
            try
            {
                _undoManagerCanvas.SaveState();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Saves an undo state when a selector reports a cut.
        /// </summary>
        private void selector_Cut(object sender, EventArgs e)
        {
            try
            {
                _undoManagerCanvas.SaveState();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Passes a selector's error on unchanged to the ErrorRaised subscribers.
        /// </summary>
        private void selector_Error(object sender, ErrorEventArgs e)
        {
            OnErrorRaised(e);
        }

        /// <summary>
        /// Mirror of selector_Selected for group controls: the group becomes _selection, and all
        /// selectors and every other group are deselected.
        /// </summary>
        private void groupGrid_Selected(object sender, EventArgs e)
        {
            try
            {
                var grid = (UcHighContrastCondition)sender;
                SetSelectedItem(grid.GetGroup());
                foreach (var selector in _canvas.Children.OfType<UcItemSelector>())
                {
                    selector.IsSelected = false;
                }
                foreach (var group in _canvas.Children.OfType<UcHighContrastCondition>().Except(new[] { grid }))
                {
                    group.IsSelected = false;
                }
                RefreshIfChanged();
                OnChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        #endregion event handlers

        #region selection

        /// <summary>
        /// Clears the field and all IsSelected flags, refreshes changed values and raises Changed.
        /// RemoveItem and ResetTree call it so that no removed item stays selected.
        /// </summary>
        public void ClearSelection()
        {
            SetSelectedItem(null);
            foreach (var selector in _canvas.Children.OfType<UcItemSelector>())
            {
                selector.IsSelected = false;
            }
            foreach (var group in _canvas.Children.OfType<UcHighContrastCondition>())
            {
                group.IsSelected = false;
            }
            RefreshIfChanged();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Null when the selection is a token or nothing.
        /// </summary>
        public ConditionGroup GetSelectedGroup()
        {
            return GetSelectedItem() as ConditionGroup;
        }

        /// <summary>
        /// Null when the selection is a group or nothing.
        /// </summary>
        public ConditionToken GetSelectedToken()
        {
            return GetSelectedItem() as ConditionToken;
        }

        public ConditionTreeItem GetSelectedItem()
        {
            return _selection;
        }

        /// <summary>
        /// Only stores the item; callers set the IsSelected flags of the controls themselves.
        /// </summary>
        public void SetSelectedItem(ConditionTreeItem item)
        {
            _selection = item;
        }
        #endregion selection

        #region tree methods

        /// <summary>
        /// Target group is the selected group, or else the parent of the selected token, which is
        /// null for a root token. The editor dialog may change the target by ref and chooses the
        /// column and the group type. Cancelling the dialog leaves the tree and the undo history
        /// untouched.
        /// </summary>
        public void AddColumns(List<ConditionColumn> columns)
        {
            ConditionGroup targetGroup = GetSelectedGroup();
            if (targetGroup == null && GetSelectedToken() != null)
            {
                targetGroup = GetSelectedToken().ParentGroup;
            }

            ConditionColumn column;
            ConditionGroupType type;
            if (!ConditionEditorDialog.ShowEditor(columns, out column, GetTree(), ref targetGroup, out type, WpfUtil.FindParentByType<Window>(this)))
            {
                return;
            }

            try
            {
                // Saved after the dialog, so a cancelled dialog adds no undo step.
                _undoManagerCanvas.SaveState();
                if (targetGroup == null)
                {
                    // Without a target group: an empty tree gets the column as its single root
                    // token, while an existing root is wrapped together with the column in a new
                    // group of the chosen type.
                    if (GetTree().Root == null)
                    {
                        GetTree().Root = new ConditionToken(column);
                    }
                    else
                    {
                        // For example, root token A with type Or becomes Or(A, new column).
                        var newRootGroup = new ConditionGroup(type);
                        newRootGroup.AddItem(GetTree().Root);
                        GetTree().Root = newRootGroup;
                        AddColumn(newRootGroup, column, -1);
                    }
                }
                else
                {
                    AddColumn(targetGroup, column, -1);
                }
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Combines an IN condition on the column with the existing filter by AND. An empty tree
        /// takes the token as root. A root token or OR root is wrapped with it in a new AND group,
        /// and an AND root just gets the token appended. For example, Or(A, B) becomes And(Or(A,
        /// B), In).
        /// </summary>
        public void AddInCondition(ConditionColumn column, CellSet values)
        {
            _undoManagerCanvas.SaveState();

            var token = new ConditionToken(column, new ConditionIn { Values = values });
            if (GetTree().Root == null)
            {
                GetTree().Root = token;
            }
            else if (GetTree().RootToken != null || GetTree().RootGroup.Type == ConditionGroupType.Or)
            {
                var groupRoot = new ConditionGroup(ConditionGroupType.And);
                groupRoot.AddItem(GetTree().Root);
                groupRoot.AddItem(token);
                GetTree().Root = groupRoot;
            }
            else
            {
                GetTree().RootGroup.AddItem(token);
            }
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing when a root exists, which is why dropping a column on the canvas only works
        /// on an empty tree.
        /// </summary>
        public void SetRootFromColumn(ConditionColumn column)
        {
            if (GetTree().Root != null) return;

            _undoManagerCanvas.SaveState();

            GetTree().Root = new ConditionToken(column);
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// Same rule as SetRootFromColumn: only an empty tree takes the token, and the token is
        /// used as given rather than copied.
        /// </summary>
        public void SetRootFromToken(ConditionToken item)
        {
            if (GetTree().Root != null) return;

            _undoManagerCanvas.SaveState();

            GetTree().Root = item;
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// An index of -1 appends the column to the group, and any other index inserts it there. A
        /// null group or column is silently ignored.
        /// </summary>
        private void AddColumn(ConditionGroup parent, ConditionColumn column, int index)
        {
            if (parent == null || column == null)
            {
                return;
            }
            if (index == -1)
            {
                parent.AddToken(column);
                return;
            }
            parent.InsertToken(index, column);
        }

        /// <summary>
        /// Same convention as AddColumn, for existing tokens or groups instead of new columns.
        /// </summary>
        private void InsertItem(ConditionGroup parent, ConditionTreeItem item, int index)
        {
            if (parent == null || item == null)
            {
                return;
            }
            if (index == -1)
            {
                parent.AddItem(item);
                return;
            }
            parent.InsertItem(index, item);
        }

        public bool HasRoot()
        {
            return GetTree() != null && GetTree().Root != null;
        }

        /// <summary>
        /// Saves first so that the reset can be undone. The control cache is replaced so that the
        /// next rebuild creates fresh controls for the new empty tree.
        /// </summary>
        public void ResetTree()
        {
            _undoManagerCanvas.SaveState();

            SetTree(new ConditionTree());

            _mapObjects = new Dictionary<ConditionTreeItem, object>();

            ClearSelection();

            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// True when something is selected and it sits inside a group, that is, it is not the root.
        /// </summary>
        public bool SelectionHasParent()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        public bool SelectionCanUngroup()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        public bool HasSelection()
        {
            return GetSelectedItem() != null;
        }

        /// <summary>
        /// Recursively drops the cached controls of a group and all its descendants; any child that
        /// is not a token is treated as a group.
        /// </summary>
        private void RemoveItemMapObjects(ConditionGroup group)
        {
            _mapObjects.Remove(group);
            foreach (var condNode in group.Items)
            {
                if (condNode is ConditionToken)
                {
                    _mapObjects.Remove(condNode);
                }
                else
                {
                    RemoveItemMapObjects((ConditionGroup)condNode);
                }
            }
        }

        /// <summary>
        /// Three cases. Removing the root empties the tree and the whole cache. Removing from the
        /// root group lifts a single survivor to root. Removing deeper replaces a parent left with
        /// one child by that child at the parent's old index. For example, And(A, Or(B, C)) minus C
        /// gives And(A, B).
        /// </summary>
        public void RemoveItem(ConditionTreeItem item)
        {
            if (item == null) return;

            _undoManagerCanvas.SaveState();

            if (GetTree().Root == item)
            {
                GetTree().Root = null;
                _mapObjects.Clear();
            }
            else if (item.ParentGroup == GetTree().RootGroup)
            {
                GetTree().RootGroup.Remove(item);
                if (GetTree().RootGroup.Items.Count == 1)
                {
                    var node = GetTree().RootGroup.Items[0];
                    // a negated root passes its negation on to the single remaining item
                    if (node.ParentGroup.IsNegated)
                    {
                        node.IsNegated = !node.IsNegated;
                    }
                    // Detaches the survivor so it can stand alone as the root.
                    node.ParentGroup = null;
                    GetTree().Root = node;
                }
                if (item is ConditionToken)
                {
                    _mapObjects.Remove(item);
                }
                else
                {
                    RemoveItemMapObjects((ConditionGroup)item);
                }
            }
            else
            {
                ConditionGroup group = item.ParentGroup;
                group.Remove(item);
                if (group.Items.Count == 1)
                {
                    var newParentGroup = group.ParentGroup;
                    var newRootGroup = group.Items.First();
                    // if group is negated and there is only one node left in it, keep the item negated
                    if (group.IsNegated)
                    {
                        newRootGroup.IsNegated = !newRootGroup.IsNegated;
                    }
                    // The index is read before removal so that the lifted item takes the group's
                    // exact place among its siblings.
                    var parentGroupIndex = newParentGroup.Items.IndexOf(group);
                    newParentGroup.Remove(group);
                    newParentGroup.InsertItem(parentGroupIndex, newRootGroup);
                }
            }
            // Runs for every branch, since the selected item may be the one just removed.
            ClearSelection();
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// A null selection does nothing because RemoveItem returns early.
        /// </summary>
        public void DeleteSelected()
        {
            RemoveItem(GetSelectedItem());
        }

        public bool IsSelectionSet()
        {
            return GetSelectedItem() != null;
        }

        /// <summary>
        /// Flips the negation of the selected token or group; the change is drawn by the rebuild as
        /// a label and an indent.
        /// </summary>
        public void ToggleNegation()
        {
            if (IsSelectionSet())
            {
                _undoManagerCanvas.SaveState();

                GetSelectedItem().IsNegated = !GetSelectedItem().IsNegated;
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The relevant group is the selected group, or the selected token's parent. It must have
        /// more than two items because CreateGroup rejects both fewer than two items and all of a
        /// group's items. With three items, grouping two of them is the only option.
        /// </summary>
        public bool CanGroupSelection()
        {
            var group = GetSelectedGroup();
            if (group == null && GetSelectedToken() != null)
            {
                group = GetSelectedToken().ParentGroup;
            }
            if (group == null)
            {
                return false;
            }
            return group.Items.Count > 2;
        }

        /// <summary>
        /// The dialog receives the group and the preselected token, if there is one. It returns the
        /// chosen items and group type, and CreateGroup validates and applies them; validation
        /// failures are shown as messages.
        /// </summary>
        public void GroupSelected()
        {
            if (!CanGroupSelection())
            {
                return;
            }

            var group = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
            List<ConditionTreeItem> items;
            if (GetSelectedToken() == null)
            {
                items = new List<ConditionTreeItem>();
            }
            else
            {
                items = new List<ConditionTreeItem> { GetSelectedToken() };
            }

            ConditionGroupType contentType;
            if (!UngroupFromCellSetEditor.EditConditionGroup(group, ref items, out contentType, WpfUtil.FindParentByType<Window>(this)))
            {
                return;
            }

            try
            {
                CreateGroup(contentType, items);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Rejects, with looked-up messages, fewer than two items, items from different parents,
        /// and all items of the parent. The chosen items are then moved into a new group appended
        /// at the end of the parent. For example, And(A, B, C) with [A, C] and Or gives And(B,
        /// Or(A, C)).
        /// </summary>
        public void CreateGroup(ConditionGroupType type, List<ConditionTreeItem> items)
        {
            if (items == null || items.Count < 2)
            {
                throw new Exception(ResourceStrings.Lookup(1419668973));
            }
            var newGroup = new ConditionGroup(type);
            var pGroup = items[0].ParentGroup;
            if (!items.All(m => m.ParentGroup == pGroup))
            {
                throw new Exception(ResourceStrings.Lookup(1419668913));
            }
            if (items.Count == pGroup.Items.Count)
            {
                throw new Exception(ResourceStrings.Lookup(1419669084));
            }

            // Saved only after every check passes, so a rejected request adds no undo step.
            _undoManagerCanvas.SaveState();

            pGroup.Remove(items);
            newGroup.AddItems(items);
            pGroup.AddGroup(newGroup);

            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// A selected group may be dissolved unless it is the root; a selected token allows it only
        /// when its parent group is not the root.
        /// </summary>
        public bool CanMoveUp()
        {
            if (GetSelectedGroup() != null)
            {
                return GetSelectedGroup() != GetTree().Root;
            }
            return GetSelectedToken() != null && GetSelectedToken().ParentGroup != null && GetSelectedToken().ParentGroup != GetTree().Root;
        }

        /// <summary>
        /// Dissolves the selected group, or the selected token's parent, into its own parent. Its
        /// items go in at the index it occupied, so And(A, Or(B, C), D) with the Or selected
        /// becomes And(A, B, C, D).
        /// </summary>
        public void MoveUp()
        {
            if (!CanMoveUp()) return;

            _undoManagerCanvas.SaveState();

            var group = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
            var pGroup = group.ParentGroup;
            var thisIndex = pGroup.Items.IndexOf(group);
            var items = group.Items;
            pGroup.Remove(group);
            pGroup.InsertItems(thisIndex, items);
            // Only a dissolved selected group is deselected; a selected token keeps its selection,
            // now under the new parent.
            if (GetSelectedItem() == group)
            {
                SetSelectedItem(null);
            }
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        /// <summary>
        /// The target is the selected group or the selected token's parent, and the dialog may
        /// change it by ref and picks a type. It reads GetSelectedItem().ParentGroup directly, so a
        /// selected item with a parent is assumed.
        /// </summary>
        public void WrapInGroup()
        {
            var group = GetSelectedGroup();
            if (group == null && GetSelectedToken() != null)
            {
                group = GetSelectedToken().ParentGroup;
            }

            ConditionGroupType type;
            if (!ChangeGroupTypeFromCellSetEditor.Apply(GetTree(), ref group, out type, WpfUtil.FindParentByType<Window>(this)))
            {
                return;
            }

            try
            {
                _undoManagerCanvas.SaveState();

                // With no target, the selection leaves its parent and forms a new root group with
                // the old root, which is captured before the removal.
                if (group == null)
                {
                    var topItem = GetTree().Root;
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    var newGroup = new ConditionGroup(type);
                    newGroup.AddItem(GetSelectedItem());
                    newGroup.AddItem(topItem);
                    GetTree().Root = newGroup;
                }
                else
                {
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    group.AddItem(GetSelectedItem());
                }

                // Collapses any group that moving the selection left with a single item.
                NormalizeTree();
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        public bool IsGroupSelected()
        {
            return GetSelectedGroup() != null;
        }

        public void ToggleGroupType()
        {
            ToggleGroupTypeOf(GetSelectedGroup());
        }

        /// <summary>
        /// And becomes Or and any other type becomes And. A null group is ignored; TreeModified is
        /// raised here before the redraw.
        /// </summary>
        public void ToggleGroupTypeOf(ConditionGroup grp)
        {
            if (grp == null)
            {
                return;
            }
            _undoManagerCanvas.SaveState();

            grp.Type = grp.Type == ConditionGroupType.And ? ConditionGroupType.Or : ConditionGroupType.And;
            OnTreeModified(EventArgs.Empty);
            RebuildLayout();
        }

        /// <summary>
        /// The dialog edits a copy of the note, with a limit of 1000 passed to it. An undo state is
        /// saved and the trimmed text stored only when the dialog is confirmed and the text differs
        /// from the original before trimming.
        /// </summary>
        public void EditNote()
        {
            if (GetSelectedItem() == null) return;

            var noteNowIfAny = GetSelectedItem().Note;
            var noteAfter = GetSelectedItem().Note;
            if (TextInputDialog.ShowTextInput(ref noteAfter, ResourceStrings.Lookup(1419669030), 1000, false, true, null, WpfUtil.FindParentByType<Window>(this)) && noteAfter != noteNowIfAny)
            {
                _undoManagerCanvas.SaveState();

                GetSelectedItem().Note = noteAfter.Trim();
                OnTreeModified(EventArgs.Empty);
                RebuildLayout();
            }
        }

        /// <summary>
        /// Adds an equals token with the given value; when and is false the token is negated
        /// instead. Merging follows the AND rule: an AND root gets the token appended, while an OR
        /// root or a single root token is first wrapped in a new AND group.
        /// </summary>
        public void AddEqualsCondition(ConditionColumn column, string value, bool and)
        {
            _undoManagerCanvas.SaveState();

            var equalNode = new ConditionEquals();
            equalNode.Value.Value = value;
            var newToken = new ConditionToken(column, equalNode);
            if (!and)
            {
                newToken.IsNegated = true;
            }
            if (GetTree().Root == null)
            {
                GetTree().Root = newToken;
            }
            else
            {
                ConditionGroup group = null;
                if (GetTree().Root is ConditionGroup)
                {
                    var root = GetTree().RootGroup;
                    if (root.Type == ConditionGroupType.And)
                    {
                        group = root;
                    }
                    else
                    {
                        group = new ConditionGroup(ConditionGroupType.And);
                        group.AddGroup(root);
                        GetTree().Root = group;
                    }
                }
                else
                {
                    group = new ConditionGroup(ConditionGroupType.And);
                    group.AddItem(GetTree().Root);
                    GetTree().Root = group;
                }
                group.AddToken(newToken);
            }
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        public bool HasTree()
        {
            return GetTree() != null && GetTree().Root != null;
        }

        /// <summary>
        /// Serializes the tree under a looked-up element name into an XML document and puts its
        /// text on the clipboard under a custom data format. Failures are reported and shown with a
        /// looked-up prefix.
        /// </summary>
        public void CopyTreeToClipboard()
        {
            if (!HasTree()) return;

            try
            {
                XDocument doc = new XDocument();
                doc.Add(GetTree().Save(ResourceStrings.Lookup(1419669047)));
                string lines = doc.ToString();
                ClipboardHelper.SetData(ResourceStrings.Lookup(1419669195), lines, null);
            }
            catch (Exception ex)
            {
                ErrorReporter.Handle(ex, ResourceStrings.Lookup(1419669217));
                MessageService.ShowError(ResourceStrings.Lookup(1419669236) + ex.Message, null);
            }
        }

        /// <summary>
        /// Checks for the same custom clipboard format that CopyTreeToClipboard writes.
        /// </summary>
        public bool HasClipboardTree()
        {
            return Clipboard.ContainsData(ResourceStrings.Lookup(1419669195));
        }

        /// <summary>
        /// Asks before replacing a non-empty tree, saves an undo state and parses the clipboard XML
        /// into a new tree. The last column map is then applied so that the pasted tokens carry
        /// column metadata. If no map was ever applied, ApplyColumns returns at once.
        /// </summary>
        public void PasteTree()
        {
            if (!HasClipboardTree()) return;

            try
            {
                if (GetTree() != null && GetTree().Root != null && !MessageService.Confirm(ResourceStrings.Lookup(1419669142), null))
                {
                    return;
                }

                _undoManagerCanvas.SaveState();

                XElement element = XDocument.Parse(Clipboard.GetData(ResourceStrings.Lookup(1419669195)).ToString()).Root;

                ConditionTree tree = new ConditionTree();
                tree.Read(element);
                SetTree(tree);
                ApplyColumns(_mapColumns);
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ErrorReporter.Handle(ex, ResourceStrings.Lookup(1419669325));
                MessageService.ShowError(ResourceStrings.Lookup(1419669351) + ex.Message, null);
            }
        }

        /// <summary>
        /// A root token needs no normalizing; only a root group is walked.
        /// </summary>
        public void NormalizeTree()
        {
            if (GetTree().Root is ConditionGroup)
            {
                NormalizeGroup(GetTree().RootGroup);
            }
        }

        /// <summary>
        /// Collapses single-item groups into their parent, and a single-item root into the root
        /// item. Like RemoveItem, it carries a group's negation over to the lifted item.
        /// </summary>
        private void NormalizeGroup(ConditionGroup grp)
        {
            // Set when an item is lifted out of a group; the group is then scanned again, because
            // a lift can leave another group with a single item.
            bool hit = false;
            // A one-item group gives up its item. The item is appended at the end of the parent
            // rather than at the group's old position, or it becomes the root when the group had
            // no parent.
            if (grp.Items.Count == 1)
            {
                ConditionTreeItem single = grp.Items[0];
                grp.Remove(single);
                if (grp.IsNegated)
                {
                    single.IsNegated = !single.IsNegated;
                }
                if (grp.ParentGroup != null)
                {
                    ConditionGroup parent = grp.ParentGroup;
                    parent.Remove(grp);
                    parent.AddItem(single);
                }
                else
                {
                    GetTree().Root = single;
                }
                hit = true;
            }
            // Runs backwards because a lifted item is appended at the end, beyond the current
            // index, so it is not visited again in the same pass. For example, And(A, Or(B))
            // becomes And(A, B).
            for (int i = grp.Items.Count - 1; i >= 0; i--)
            {
                var item = grp.Items[i];
                if (item is ConditionGroup)
                {
                    var group = (ConditionGroup)item;
                    if (group.Items.Count == 1)
                    {
                        var singleItem = group.Items[0];
                        group.Remove(singleItem);
                        if (group.IsNegated)
                        {
                            singleItem.IsNegated = !singleItem.IsNegated;
                        }
                        grp.Remove(group);
                        grp.AddItem(singleItem);
                        hit = true;
                    }
                }
            }
            // After any change, the same group is normalized again from the start, and its child
            // groups are only descended into once a pass finds nothing to collapse.
            if (hit)
            {
                NormalizeGroup(grp);
                return;
            }
            // Only after a clean pass does normalization recurse into each child group.
            for (int i = grp.Items.Count - 1; i >= 0; i--)
            {
                var item = grp.Items[i];
                if (item is ConditionGroup)
                {
                    NormalizeGroup((ConditionGroup)item);
                }
            }
        }

        /// <summary>
        /// Clears the canvas and the slot map but keeps the control cache, then draws from y = 15
        /// at x = 20. With no root, DrawItem falls through to DrawToken with null, which draws
        /// nothing. The final cursor becomes _canvasBottom, and the drop areas are rebuilt below
        /// it.
        /// </summary>
        public void RebuildLayout()
        {
            _canvas.Children.Clear();
            _canvas.InvalidateVisual();
            _mapSlots.Clear();

            double max = 15;
            DrawItem(GetTree().Root, 20, ref max);
            _canvasBottom = max;

            SetTanksBounds();
            _canvasUC.InvalidateScrollInfo();
        }

        /// <summary>
        /// height is a running y cursor passed by ref; each call advances it past everything it
        /// drew. A group draws a 40-px bar at its indent and its children 45 px further right. It
        /// also draws an And/Or label between children, a leading slot, a slot after each token,
        /// and a slot after each non-root group.
        /// </summary>
        private void DrawItem(ConditionTreeItem item, double indent, ref double height)
        {
            double groupIndent = indent;
            if (item is ConditionGroup)
            {
                // A negated group shifts right by 40 px, leaving room for the negation label drawn
                // left of its bar.
                if (item.IsNegated) groupIndent += 40;
                var grp = (ConditionGroup)item;
                UcHighContrastCondition groupGrid = null;
                // A cached group control is reused and refreshed, so its event handlers stay
                // attached only once.
                if (_mapObjects.ContainsKey(grp))
                {
                    groupGrid = (UcHighContrastCondition)_mapObjects[grp];
                    groupGrid.RefreshDisplayType();
                    groupGrid.RefreshCondition();
                }
                else
                {
                    // New group controls get their handlers here, once. A drop resolves the
                    // pointer to the group's leading slot or to its last child's after-slot.
                    var groupObj = new UcHighContrastCondition(grp) { ContextMenu = GetItemMenu() };
                    groupGrid = groupObj;
                    groupGrid.AddSelectedHandler(groupGrid_Selected);
                    groupGrid.AddDragStartedHandler(groupGrid_DragStarted);
                    groupGrid.DragEnter += (e, v) =>
                    {
                        _canvasUC.StartScrolling();
                    };
                    groupGrid.DragLeave += groupGrid_DragLeave;
                    groupGrid.DragOver += groupGrid_DragOver;
                    groupGrid.Drop += (e, v) =>
                    {
                        try
                        {
                            var ctl = (UcHighContrastCondition)e;
                            var slot = GetGroupSlot(ctl, v);
                            DropOnSlot(slot, v);
                        }
                        catch (Exception ex)
                        {
                            ReportException(ex, null);
                        }
                    };
                    _mapObjects.Add(grp, groupGrid);
                }
                _canvas.Children.Add(groupGrid);
                // The group bar gets ZIndex 1, so it draws above the drop slots, which get ZIndex
                // 0.
                Panel.SetZIndex(groupGrid, 1);

                double gridLeft = groupIndent;
                double gridTop = height;
                // A group with a note starts 6 px higher.
                if (groupGrid.HasNote)
                {
                    gridTop -= 6;
                }
                double itemWidth = 25;
                // Leading slot, keyed (group, false); a drop there inserts at index 0 of the
                // group.
                RenderDropZone(grp, false, groupIndent + 20 + itemWidth, height + groupGrid.GetNudge());

                height += groupGrid.GetNudge();

                for (int i = 0; i <= grp.Items.Count - 1; i++)
                {
                    var node = grp.Items[i];
                    // A 15-px gap before each child; the And/Or label of the previous child is
                    // drawn at the top of that gap.
                    height += 15;
                    if (node is ConditionToken)
                    {
                        // The selector's highlight follows the tree item's own IsSelected flag.
                        DrawToken((ConditionToken)node, groupIndent + 20 + itemWidth, ref height).IsSelected = node.IsSelected;
                        // After-slot at the bottom edge of the token just drawn.
                        RenderDropZone(node, true, groupIndent + 20 + itemWidth, height);
                    }
                    else if (node is ConditionGroup)
                    {
                        DrawItem((ConditionGroup)node, groupIndent + 20 + itemWidth, ref height);
                    }
                    // Labels go only between children, so n children get n - 1 labels.
                    if (i < grp.Items.Count - 1)
                    {
                        var groupTypeIndicator = new TextBlock { Text = EnumUtil.GetEnumDescription(grp.Type), Height = 15, HorizontalAlignment = HorizontalAlignment.Center, Width = itemWidth };
                        _canvas.Children.Add(groupTypeIndicator);

                        // The label sits 13 px right of the group indent; for a root group at x =
                        // 20 that is x = 33, with children at x = 65.
                        Canvas.SetLeft(groupTypeIndicator, groupIndent + 20 - 7);
                        Canvas.SetTop(groupTypeIndicator, height);
                    }
                }

                // Closing padding. The bar's height spans from gridTop down to this point, so it
                // covers all the children.
                height += 15 + groupGrid.GetNudge();
                Canvas.SetLeft(groupGrid, gridLeft);
                Canvas.SetTop(groupGrid, gridTop);
                groupGrid.Width = 40;
                groupGrid.Height = height - gridTop;

                // The root group gets no after-slot, because no sibling can follow it.
                if (grp != GetTree().RootGroup)
                {
                    RenderDropZone(grp, true, groupIndent, height);
                }
                if (item.IsNegated)
                {
                    var negateBox = new TextBlock { Text = ResourceStrings.Lookup(1419669255), Height = 15 };
                    _canvas.Children.Add(negateBox);
                    // The negation label sits 40 px left of the bar and is centred on its height.
                    Canvas.SetLeft(negateBox, Canvas.GetLeft(groupGrid) - 40);
                    double ycord = Canvas.GetTop(groupGrid) + groupGrid.Height / 2 - negateBox.Height / 2;
                    Canvas.SetTop(negateBox, ycord);
                }

                if (!string.IsNullOrEmpty(grp.Note))
                {
                    // the annotation goes to the right of the group
                    var annotationBox = new TextBlock { Text = grp.Note.Replace(ResourceStrings.Lookup(1419672697), ResourceStrings.Lookup(1419669261)), Height = 16, MaxWidth = 1000, TextTrimming = TextTrimming.CharacterEllipsis, FontStyle = FontStyles.Italic, Foreground = Brushes.Gray };
                    _canvas.Children.Add(annotationBox);

                    Canvas.SetLeft(annotationBox, gridLeft + groupGrid.Width + 10);
                    Canvas.SetTop(annotationBox, gridTop);
                }
            }
            else
            {
                // A token, including a root token, is drawn at the given indent with no slots of
                // its own.
                DrawToken((ConditionToken)item, indent, ref height);
            }
        }

        /// <summary>
        /// Returns null for a null token. Otherwise it reuses or creates the token's selector and
        /// refreshes its condition and values. It draws a negation label and indents the selector
        /// 40 px when the token is negated, and advances the cursor by the selector's rough height.
        /// </summary>
        private UcItemSelector DrawToken(ConditionToken token, double indent, ref double height)
        {
            if (token != null)
            {
                UcItemSelector selector = null;
                if (_mapObjects.ContainsKey(token))
                {
                    selector = (UcItemSelector)_mapObjects[token];
                }
                else
                {
                    // A new selector receives this editor and its token; all the handlers below
                    // are attached only at creation.
                    var selectorObj = new UcItemSelector(this);
                    selectorObj.SetToken(token);
                    selectorObj.ContextMenu = GetGroupMenu();
                    selector = selectorObj;
                    selector.AddSelectedHandler(selector_Selected);
                    // Saves the undo state before a selector changes its column, so
                    // selector_Changed can redraw without saving again.
                    selector.AddColumnChangingHandler((e, v) =>
                    {
                        try
                        {
                            _undoManagerCanvas.SaveState();
                        }
                        catch (Exception ex)
                        {
                            ReportException(ex, null);
                        }
                    });
                    selector.AddChangedHandler(selector_Changed);
                    selector.AddCopiedHandler(selector_Copied);
                    selector.AddActivatedHandler((e, v) =>
                    {
                        OnItemActivated(v);
                    });
                    selector.AddCutHandler(selector_Cut);
                    // Lets a selector ask for a full redraw, which is also reported as a tree
                    // change.
                    selector.AddRefreshRequestedHandler((e, v) =>
                    {
                        try
                        {
                            RebuildLayout();
                            OnTreeModified(EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            ReportException(ex, null);
                        }
                    });
                    selector.AddErrorHandler(selector_Error);
                    // DragDrop.DoDragDrop blocks until the drag ends, so the drop areas are hidden
                    // after the drop or cancel, whichever happened.
                    selector.AddDragStartedHandler((e, v) =>
                    {
                        try
                        {
                            var select = (UcItemSelector)e;
                            // The dragged data is the token object itself; the drop handlers read
                            // it back through the ConditionToken format.
                            DragDrop.DoDragDrop(this, select.GetToken(), DragDropEffects.Copy | DragDropEffects.Move);
                            if (_insertDrtGroup != null && !_insertDrtGroup.IsHidden())
                            {
                                _insertDrtGroup.Hide();
                            }
                            if (_insertDrtTank != null && !_insertDrtTank.IsHidden())
                            {
                                _insertDrtTank.Hide();
                            }
                        }
                        catch (Exception ex)
                        {
                            ReportException(ex, null);
                        }
                    });
                    selector.DragOver += selector_DragOver;
                    selector.DragEnter += selector_DragEnter;
                    selector.DragLeave += selector_DragLeave;
                    selector.Drop += (obj, v) =>
                    {
                        try
                        {
                            var ctl = (UcItemSelector)obj;
                            var slot = GetSelectorSlot(ctl, v);
                            DropOnSlot(slot, v);
                        }
                        catch (Exception ex)
                        {
                            ReportException(ex, null);
                        }
                    };
                    _mapObjects.Add(token, selector);
                }
                // Runs on every rebuild, cached or not, so redrawn selectors show current tree
                // data.
                selector.RefreshCondition();
                selector.RefreshValues();
                if (token.IsNegated)
                {
                    var negateBox = new TextBlock { Text = ResourceStrings.Lookup(1419669255), Height = 15 };
                    _canvas.Children.Add(negateBox);
                    Canvas.SetLeft(negateBox, indent);
                    // Centres the 15-px label against the selector's rough height.
                    double ycord = height + (selector.GetRoughHeight() - negateBox.Height) / 2;
                    Canvas.SetTop(negateBox, ycord);
                }
                _canvas.Children.Add(selector);
                // A negated token's selector moves 40 px right to make room for the label.
                Canvas.SetLeft(selector, token.IsNegated ? indent + 40 : indent);
                Canvas.SetTop(selector, height);
                Panel.SetZIndex(selector, 1);
                height += selector.GetRoughHeight();
                return selector;
            }
            return null;
        }

        /// <summary>
        /// Clears both references first, then creates the areas only with a root and positive free
        /// space. For example, a 600 x 400 canvas with a bottom of 250 gives height 400 - 250 - 30
        /// = 120 and width (600 - 60) / 2 = 270. The AND area goes at x = 20 and the OR area at x =
        /// 310, both at y = 265.
        /// </summary>
        private void SetTanksBounds()
        {
            _insertDrtGroup = null;
            _insertDrtTank = null;

            if (GetTree().Root == null) return;

            var height = _canvas.ActualHeight - _canvasBottom - 30;
            if (height <= 0)
            {
                return;
            }
            var width = (_canvas.ActualWidth - 60) / 2;
            if (width <= 0)
            {
                return;
            }
            _insertDrtGroup = MakeGroup(ConditionGroupType.And, 20, width, height);
            _insertDrtTank = MakeGroup(ConditionGroupType.Or, 40 + width, width, height);
        }

        /// <summary>
        /// Builds a hidden drop area of the given group type, painted like the canvas, with its own
        /// drag handlers, placed 15 px below the tree.
        /// </summary>
        private TreeGroup MakeGroup(ConditionGroupType type, double indent, double width, double height)
        {
            var groupObj = new TreeGroup(type)
            {
                Height = height,
                Width = width
            };
            groupObj.SetColor(_canvas.Background);
            var group = groupObj;
            group.Drop += tank_Drop;
            group.DragOver += tank_DragOver;
            group.DragEnter += tank_DragEnter;
            group.DragLeave += tank_DragLeave;

            _canvas.Children.Add(group);
            Canvas.SetLeft(group, indent);
            Canvas.SetTop(group, _canvasBottom + 15);
            group.Hide();
            return group;
        }

        /// <summary>
        /// Adds a 205 x 15 slot at ZIndex 0 and registers it under (item, after). Dictionary.Add
        /// throws on a repeated key, and DrawItem creates each pair at most once per layout.
        /// </summary>
        private void RenderDropZone(ConditionTreeItem conditionNode, bool after, double indent, double top)
        {
            var slot = new DropSlot(conditionNode, after)
            {
                Background = _canvas.Background
            };
            slot.Drop += slot_Drop;
            // Hovering a slot shows whether the dragged data may land there.
            slot.DragOver += (e, v) =>
            {
                try
                {
                    var setSlot = (DropSlot)e;
                    DrawPreview(setSlot, v);
                }
                catch (Exception ex)
                {
                    ReportException(ex, null);
                }
            };
            slot.DragEnter += slot_DragEnter;
            slot.DragLeave += slot_DragLeave;
            _canvas.Children.Add(slot);
            Canvas.SetLeft(slot, indent);
            Canvas.SetTop(slot, top);
            Panel.SetZIndex(slot, 0);
            slot.Height = 15;
            slot.Width = 205;
            _mapSlots.Add(new Tuple<ConditionTreeItem, bool>(conditionNode, after), slot);
        }

        public void DeselectAll()
        {
            ClearSelection();
        }

        public void RefreshLayout()
        {
            RebuildLayout();
        }
        #endregion tree methods

        #region UI drawing
        /// <summary>
        /// Drags the group object itself. DoDragDrop returns only after the drag ends, and the drop
        /// areas are then hidden.
        /// </summary>
        private void groupGrid_DragStarted(object sender, MouseEventArgs e)
        {
            try
            {
                var groupGrid = (UcHighContrastCondition)sender;
                DragDrop.DoDragDrop(this, groupGrid.GetGroup(), DragDropEffects.Copy | DragDropEffects.Move);
                if (_insertDrtGroup != null && !_insertDrtGroup.IsHidden())
                {
                    _insertDrtGroup.Hide();
                }
                if (_insertDrtTank != null && !_insertDrtTank.IsHidden())
                {
                    _insertDrtTank.Hide();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Exceptions from the preview logic are reported through ErrorRaised instead of escaping
        /// the drag.
        /// </summary>
        private void canvas_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                HandlePreviewDragOver(e);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Stops auto scrolling when a drag leaves the canvas.
        /// </summary>
        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            _canvasUC.StopScrolling();
        }

        /// <summary>
        /// With existing drop areas, they are resized and moved using the same formulas as
        /// SetTanksBounds, or removed once there is no room. Without them, a creation attempt is
        /// made, which helps after the canvas grows.
        /// </summary>
        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (_insertDrtGroup != null && _insertDrtTank != null)
                {
                    var height = e.NewSize.Height - _canvasBottom - 30;
                    var width = (e.NewSize.Width - 60) / 2;
                    if (height <= 0 || width <= 0)
                    {
                        _canvas.Children.Remove(_insertDrtGroup);
                        _canvas.Children.Remove(_insertDrtTank);
                        _insertDrtGroup = null;
                        _insertDrtTank = null;
                    }
                    else
                    {
                        _insertDrtGroup.Width = width;
                        _insertDrtGroup.Height = height;
                        _insertDrtTank.Width = width;
                        _insertDrtTank.Height = height;
                        Canvas.SetLeft(_insertDrtGroup, 20);
                        Canvas.SetTop(_insertDrtGroup, _canvasBottom + 15);
                        Canvas.SetLeft(_insertDrtTank, 40 + width);
                        Canvas.SetTop(_insertDrtTank, _canvasBottom + 15);
                    }
                }
                else
                {
                    SetTanksBounds();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// When a tree is set but has no root, it draws looked-up hint text centred vertically,
        /// inset 10 px from the canvas edges.
        /// </summary>
        private void canvas_Rendered(object sender, ObjectEventArgs e)
        {
            try
            {
                var context = (DrawingContext)e.Object;
                if (GetTree() != null && GetTree().Root == null)
                {
                    var text = WpfUtil.FormatText(ResourceStrings.Lookup(1419669269), FontFamily.ToString(), FontSize, false, _canvas.ActualWidth - 20, _canvas.ActualHeight - 20, TextAlignment.Center, (Brush)FindResource(ResourceStrings.Lookup(1419669443)), true);
                    context.DrawText(text, new Point(10, (_canvas.ActualHeight - text.Height) / 2));
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Only a dropped column is handled, and SetRootFromColumn ignores it unless the tree is
        /// empty. The event is marked handled either way.
        /// </summary>
        private void canvas_Drop(object sender, DragEventArgs v)
        {
            try
            {
                if (v.Data.GetDataPresent(typeof(ConditionColumn)))
                {
                    var dataObj = ItemHighlighter.GetDataObject<ConditionColumn>(v.Data);
                    SetRootFromColumn(dataObj);
                }
                v.Handled = true;
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Entering a slot keeps the viewer auto scrolling.
        /// </summary>
        private void slot_DragEnter(object sender, DragEventArgs e)
        {
            _canvasUC.StartScrolling();
        }

        /// <summary>
        /// Unlit on leave; DrawPreview lights it again if the pointer comes back.
        /// </summary>
        private void slot_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                ((DropSlot)sender).SetHighlighted(false);
                _highlightedSlot = null;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Delegates to DropOnSlot, which reads the target item and position from the slot.
        /// </summary>
        private void slot_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var slot = (DropSlot)sender;
                DropOnSlot(slot, e);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// A column is always accepted as a move. A token or group is refused when it is null, or
        /// when it is the root and Ctrl is up, because &amp;&amp; binds tighter than ||. With Ctrl
        /// held the drop is a copy.
        /// </summary>
        private void tank_DragOver(object sender, DragEventArgs v)
        {
            try
            {
                v.Effects = DragDropEffects.None;
                v.Handled = true;
                var ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
                if (v.Data.GetDataPresent(typeof(ConditionColumn)))
                {
                    v.Effects = DragDropEffects.Move;
                }
                else if (v.Data.GetDataPresent(typeof(ConditionToken)))
                {
                    var token = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                    if (token == null || token == GetTree().Root && !ctrlDown)
                    {
                        return;
                    }
                    v.Effects = ctrlDown ? DragDropEffects.Copy : DragDropEffects.Move;
                }
                else if (v.Data.GetDataPresent(typeof(ConditionGroup)))
                {
                    var group = ItemHighlighter.GetDataObject<ConditionGroup>(v.Data);
                    if (group == null || group == GetTree().Root && !ctrlDown)
                    {
                        return;
                    }
                    v.Effects = ctrlDown ? DragDropEffects.Copy : DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Highlights the area only for token, group or column data.
        /// </summary>
        private void tank_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (!IsDragSupported(e))
                {
                    return;
                }
                ((TreeGroup)sender).ShowHighlighted();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Restores the normal look only for the data kinds that tank_DragEnter highlighted.
        /// </summary>
        private void tank_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (!IsDragSupported(e))
                {
                    return;
                }
                ((TreeGroup)sender).ShowNormal();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Wraps the current root and the dropped item in a new group of the area's type, which
        /// then becomes the root. For example, dragging B out of And(A, B) to the OR area gives
        /// Or(And(A), B), which normalizing turns into Or(B, A).
        /// </summary>
        private void tank_Drop(object sender, DragEventArgs v)
        {
            try
            {
                var tank = (TreeGroup)sender;
                var ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
                if (v.Data.GetDataPresent(typeof(ConditionColumn)))
                {
                    var column = ItemHighlighter.GetDataObject<ConditionColumn>(v.Data);
                    if (column != null)
                    {
                        _undoManagerCanvas.SaveState();

                        var group = new ConditionGroup(tank.GetGroupType());
                        group.AddItem(GetTree().Root);
                        AddColumn(group, column, -1);
                        GetTree().Root = group;
                        NormalizeTree();
                        RebuildLayout();
                        OnTreeModified(EventArgs.Empty);
                        v.Handled = true;
                    }
                }
                else if (v.Data.GetDataPresent(typeof(ConditionToken)) || v.Data.GetDataPresent(typeof(ConditionGroup)))
                {
                    // The dropped object may be a token or a group, so both formats are tried.
                    ConditionTreeItem token = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                    if (token == null)
                    {
                        token = ItemHighlighter.GetDataObject<ConditionGroup>(v.Data);
                    }
                    if (token == null)
                    {
                        return;
                    }
                    _undoManagerCanvas.SaveState();

                    // Ctrl drops a clone and leaves the original in place; otherwise the item is
                    // taken out of its parent first.
                    if (ctrlDown)
                    {
                        token = token.Clone();
                    }
                    else
                    {
                        token.ParentGroup.Remove(token);
                    }

                    var group = new ConditionGroup(tank.GetGroupType());
                    group.AddItem(GetTree().Root);
                    InsertItem(group, token, -1);
                    GetTree().Root = group;
                    NormalizeTree();
                    RebuildLayout();
                    OnTreeModified(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Maps the pointer to a slot: the lower half of the selector means after it, and the upper
        /// half means before it.
        /// </summary>
        private void selector_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                var selector = (UcItemSelector)sender;
                var slot = GetSelectorSlot(selector, e);
                DrawPreview(slot, e);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        private void selector_DragEnter(object sender, DragEventArgs e)
        {
            _canvasUC.StartScrolling();
        }

        /// <summary>
        /// Unlights whatever slot was highlighted when the pointer leaves a selector.
        /// </summary>
        private void selector_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                if (_highlightedSlot != null)
                {
                    _highlightedSlot.SetHighlighted(false);
                    _highlightedSlot = null;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Maps the pointer over a group bar to a slot and previews the drop there.
        /// </summary>
        private void groupGrid_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                var groupGrid = (UcHighContrastCondition)sender;
                var slot = GetGroupSlot(groupGrid, e);
                DrawPreview(slot, e);
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Unlights whatever slot was highlighted when the pointer leaves a group bar.
        /// </summary>
        private void groupGrid_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                if (_highlightedSlot != null)
                {
                    _highlightedSlot.SetHighlighted(false);
                    _highlightedSlot = null;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Null when the item and position were not drawn in the last layout, for example the
        /// after-slot of a root item.
        /// </summary>
        private DropSlot GetObjectSlot(ConditionTreeItem item, bool after)
        {
            var key = new Tuple<ConditionTreeItem, bool>(item, after);
            if (_mapSlots.ContainsKey(key))
            {
                return _mapSlots[key];
            }
            return null;
        }

        /// <summary>
        /// The lower half gives the token's after-slot. In the upper half, the first child maps to
        /// its group's leading slot and any other token to the previous sibling's after-slot. A
        /// root token has no parent and gets null.
        /// </summary>
        private DropSlot GetSelectorSlot(UcItemSelector ctl, DragEventArgs v)
        {
            var token = ctl.GetToken();
            var loc = v.GetPosition(ctl);
            if (loc.Y > ctl.ActualHeight / 2)
            {
                return GetObjectSlot(token, true);
            }
            if (token.ParentGroup == null)
            {
                return null;
            }
            if (GetTree().IsFirst(token, token.ParentGroup))
            {
                return GetObjectSlot(token.ParentGroup, false);
            }
            var prevNode = GetTree().GetPreviousTo(token);
            if (prevNode != null)
            {
                return GetObjectSlot(prevNode, true);
            }
            return null;
        }

        /// <summary>
        /// The lower half of the bar maps to the after-slot of the group's last child, and the
        /// upper half to the group's leading slot.
        /// </summary>
        private DropSlot GetGroupSlot(UcHighContrastCondition ctl, DragEventArgs v)
        {
            var group = ctl.GetGroup();
            if (v.GetPosition(ctl).Y > ctl.ActualHeight / 2)
            {
                return GetObjectSlot(group.Items.Last(), true);
            }
            return GetObjectSlot(group, false);
        }

        /// <summary>
        /// Only columns, tokens and groups take part in drags on this editor.
        /// </summary>
        private bool IsDragSupported(DragEventArgs e)
        {
            return e.Data.GetDataPresent(typeof(ConditionColumn)) ||
                   e.Data.GetDataPresent(typeof(ConditionToken)) ||
                   e.Data.GetDataPresent(typeof(ConditionGroup));
        }

        /// <summary>
        /// Ignored for other data or an empty tree. While the vertical scrollbar is visible the
        /// viewer scrolls and the drop areas stay hidden. Otherwise, with at least 30 px free, they
        /// appear when the pointer is below the tree and hide above it.
        /// </summary>
        private void HandlePreviewDragOver(DragEventArgs e)
        {
            if (!IsDragSupported(e)) return;
            if (GetTree().Root == null) return;

            if (_canvasUC.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                _canvasUC.HandleDragOver(e);
                return;
            }

            if (_canvas.ActualHeight - _canvasBottom >= 30 && _insertDrtGroup != null && _insertDrtTank != null)
            {
                if (e.GetPosition(_canvas).Y >= _canvasBottom)
                {
                    // in the empty drop area below the tree
                    if (_insertDrtGroup.IsHidden())
                    {
                        _insertDrtGroup.ShowNormal();
                    }
                    if (_insertDrtTank.IsHidden())
                    {
                        _insertDrtTank.ShowNormal();
                    }
                }
                else
                {
                    _insertDrtGroup.Hide();
                    _insertDrtTank.Hide();
                }
            }
        }

        /// <summary>
        /// Starts from effect None and a handled event. A Ctrl drag of a token or group is always a
        /// copy, and a column is a move. A plain move is refused onto itself, into the slot it
        /// already occupies, into its own descendants, or right before itself. The slot is lit only
        /// when some effect is allowed.
        /// </summary>
        private void DrawPreview(DropSlot slot, DragEventArgs v)
        {
            bool rejected = false;
            v.Handled = true;
            v.Effects = DragDropEffects.None;
            if (!IsDragSupported(v))
            {
                return;
            }
            if (slot == null)
            {
                return;
            }

            var ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
            if (v.Data.GetDataPresent(typeof(ConditionColumn)))
            {
                var token = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                if (token != null && token == GetTree().Root)
                {
                    rejected = true;
                }
                if (!rejected)
                {
                    v.Effects = DragDropEffects.Move;
                }
            }
            else if (v.Data.GetDataPresent(typeof(ConditionToken)) || v.Data.GetDataPresent(typeof(ConditionGroup)))
            {
                ConditionTreeItem dragged = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                if (dragged == null)
                {
                    dragged = ItemHighlighter.GetDataObject<ConditionGroup>(v.Data);
                }
                if (dragged != null)
                {
                    if (ctrlDown)
                    {
                        v.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        // Dropping onto the item's own after-slot would change nothing.
                        if (slot.GetItem() == dragged)
                        {
                            rejected = true;
                        }
                        if (!rejected && slot.GetItem() is ConditionGroup)
                        {
                            var group = (ConditionGroup)slot.GetItem();
                            // The leading slot of a group whose first item is the dragged one
                            // would also leave the order unchanged.
                            if (!CollectionUtil.IsListNullOrEmpty(group.Items) && dragged == group.Items.First() && !slot.IsAfterItem())
                            {
                                rejected = true;
                            }
                        }
                        // A group cannot be moved into one of its own descendants.
                        if (!rejected && dragged is ConditionGroup && GetTree().IsChildOf(slot.GetItem(), (ConditionGroup)dragged))
                        {
                            rejected = true;
                        }
                        if (!rejected && GetTree().IsPreviousTo(slot.GetItem(), dragged))
                        {
                            rejected = true;
                        }
                        if (!rejected)
                        {
                            v.Effects = DragDropEffects.Move;
                        }
                    }
                }
            }

            // Moving to another slot first unlights the previous one, keeping a single highlight.
            if (_highlightedSlot != null && slot != _highlightedSlot)
            {
                _highlightedSlot.SetHighlighted(false);
                _highlightedSlot = null;
            }
            slot.SetHighlighted(v.Effects != DragDropEffects.None);
            if (slot.IsHighlighted())
            {
                _highlightedSlot = slot;
            }
        }

        /// <summary>
        /// Stops scrolling and ignores a missing slot. A column goes after a token, after a group,
        /// or at index 0 for a leading slot. A token or group is cloned with Ctrl, otherwise it is
        /// detached first. Every change ends with normalizing, redrawing and TreeModified.
        /// </summary>
        private void DropOnSlot(DropSlot slot, DragEventArgs v)
        {
            v.Handled = true;
            _canvasUC.StopScrolling();
            if (slot == null) return;

            var ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
            if (v.Data.GetDataPresent(typeof(ConditionColumn)))
            {
                var column = ItemHighlighter.GetDataObject<ConditionColumn>(v.Data);
                if (column == null) return;

                _undoManagerCanvas.SaveState();

                if (slot.GetItem() is ConditionToken)
                {
                    var target = (ConditionToken)slot.GetItem();
                    int index = target.ParentGroup.Items.IndexOf(target);
                    // Token slots exist only inside groups, so the target's parent is present
                    // here.
                    AddColumn(target.ParentGroup, column, index + 1);
                }
                else if (slot.GetItem() is ConditionGroup)
                {
                    var target = (ConditionGroup)slot.GetItem();
                    if (slot.IsAfterItem())
                    {
                        int index = target.ParentGroup.Items.IndexOf(target);
                        AddColumn(target.ParentGroup, column, index + 1);
                    }
                    else
                    {
                        AddColumn(target, column, 0);
                    }
                }
                // Collapses any group that the insert left with a single child.
                NormalizeTree();
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
                return;
            }
            if (v.Data.GetDataPresent(typeof(ConditionToken)) || v.Data.GetDataPresent(typeof(ConditionGroup)))
            {
                ConditionTreeItem dragged = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                if (dragged == null)
                {
                    dragged = ItemHighlighter.GetDataObject<ConditionGroup>(v.Data);
                }
                if (dragged == null)
                {
                    return;
                }
                if (ctrlDown)
                {
                    // With Ctrl held, a clone is inserted and the original keeps its place in the
                    // tree.
                    dragged = dragged.Clone();
                }
                if (slot.GetItem() is ConditionToken)
                {
                    var target = (ConditionToken)slot.GetItem();
                    if (target == dragged)
                    {
                        return;
                    }
                    if (target.ParentGroup == null)
                    {
                        return;
                    }
                    // For a move, a group is not dropped into its own subtree and a parentless
                    // root group is not moved. The undo state is saved before the item is
                    // detached.
                    if (!ctrlDown)
                    {
                        if (dragged is ConditionGroup && GetTree().IsChildOf(target, (ConditionGroup)dragged))
                        {
                            return;
                        }
                        if (dragged is ConditionGroup && dragged.ParentGroup == null)
                        {
                            return;
                        }
                        _undoManagerCanvas.SaveState();
                        dragged.ParentGroup.Remove(dragged);
                    }
                    else
                    {
                        _undoManagerCanvas.SaveState();
                    }
                    // The index is read after the dragged item was removed. For example, moving A
                    // after C in And(A, B, C) leaves [B, C], C is at 1, so A goes to 2, giving
                    // And(B, C, A).
                    int index = target.ParentGroup.Items.IndexOf(target);
                    target.ParentGroup.InsertItem(index + 1, dragged);
                }
                else if (slot.GetItem() is ConditionGroup)
                {
                    var target = (ConditionGroup)slot.GetItem();
                    if (target == dragged)
                    {
                        return;
                    }
                    // Saved before the dragged item is detached, so undo restores its original
                    // position.
                    _undoManagerCanvas.SaveState();
                    if (!ctrlDown)
                    {
                        dragged.ParentGroup.Remove(dragged);
                    }
                    // An after-slot places the item after the target group in its parent, and a
                    // leading slot puts it first inside the group.
                    if (slot.IsAfterItem())
                    {
                        int index = target.ParentGroup.Items.IndexOf(target);
                        target.ParentGroup.InsertItem(index + 1, dragged);
                    }
                    else
                    {
                        target.InsertItem(0, dragged);
                    }
                }
                NormalizeTree();
                RebuildLayout();
                OnTreeModified(EventArgs.Empty);
            }
        }
        #endregion UI drawing

        #region Drag Drop

        /// <summary>
        /// Makes an external control a delete target: a token or group dropped on it is removed
        /// through RemoveItem, which saves an undo state.
        /// </summary>
        public void RegisterDropControl(Control obj)
        {
            _listDropHandlers.Add(obj);

            obj.AllowDrop = true;
            obj.DragOver += dropHandler_DragOver;
            obj.Drop += dropHandler_Drop;
        }

        /// <summary>
        /// Accepts only tokens and groups, always as a move; other data is left for the control's
        /// own handlers.
        /// </summary>
        private void dropHandler_DragOver(object sender, DragEventArgs v)
        {
            try
            {
                if (v.Data.GetDataPresent(typeof(ConditionToken)) || v.Data.GetDataPresent(typeof(ConditionGroup)))
                {
                    v.Effects = DragDropEffects.Move;
                    v.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        /// <summary>
        /// Tokens are checked before groups, and each removal is a normal undoable RemoveItem.
        /// </summary>
        private void dropHandler_Drop(object sender, DragEventArgs v)
        {
            try
            {
                if (v.Data.GetDataPresent(typeof(ConditionToken)))
                {
                    var conditionToken = ItemHighlighter.GetDataObject<ConditionToken>(v.Data);
                    RemoveItem(conditionToken);
                    v.Handled = true;
                }
                else if (v.Data.GetDataPresent(typeof(ConditionGroup)))
                {
                    var conditionGroup = ItemHighlighter.GetDataObject<ConditionGroup>(v.Data);
                    RemoveItem(conditionGroup);
                    v.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        #endregion Drag Drop

        #region Undo Manager

        public bool CanUndo()
        {
            return _undoManagerCanvas.CanUndo();
        }

        /// <summary>
        /// Restores the previous saved tree, then redraws and reports it as a tree change.
        /// </summary>
        public void Undo()
        {
            _undoManagerCanvas.Undo();
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        public bool CanRedo()
        {
            return _undoManagerCanvas.CanRedo();
        }

        /// <summary>
        /// Reapplies the undone state, then redraws and reports it as a tree change.
        /// </summary>
        public void Redo()
        {
            _undoManagerCanvas.Redo();
            RebuildLayout();
            OnTreeModified(EventArgs.Empty);
        }

        #endregion Undo Manager

        #region events

        /// <summary>
        /// Raised on selection changes only; the tree is unchanged.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised after changes to the tree's structure or content, including undo, redo and paste.
        /// </summary>
        public event EventHandler TreeModified;

        /// <summary>
        /// Forwarded from a selector's activation with the selector's event arguments.
        /// </summary>
        public event EventHandler ItemActivated;

        /// <summary>
        /// Receives the exceptions caught in UI handlers, plus errors passed on by selectors.
        /// </summary>
        public event ErrorEventHandler2 ErrorRaised;

        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        protected void OnTreeModified(EventArgs e)
        {
            TreeModified?.Invoke(this, e);
        }

        protected void OnItemActivated(EventArgs e)
        {
            ItemActivated?.Invoke(this, e);
        }

        protected void OnErrorRaised(ErrorEventArgs e)
        {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps an exception and optional text into ErrorEventArgs, so handler failures reach
        /// ErrorRaised instead of propagating.
        /// </summary>
        protected void ReportException(Exception ex, string text)
        {
            OnErrorRaised(new ErrorEventArgs(ex, text));
        }

        #endregion events
    }
}
