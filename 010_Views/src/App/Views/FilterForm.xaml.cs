/*
 * Shows a filter condition tree of tokens and And/Or groups on a scrollable canvas and lets the
 * user edit it through dialogs, context menus, the Delete key, drag and drop, and undo/redo. Most
 * editing methods follow the same order: save a snapshot to the edit tracker, change the
 * ConditionTree, call Redraw, then raise ConditionsChanged. Redraw clears the canvas and walks the
 * tree recursively. It reuses controls cached per tree item in usercontrols and records each
 * insertion marker in links so drag handlers can find the drop point under the pointer. Two drop
 * zones, one for And and one for Or, fill the free space below the drawn tree, and their size
 * comes from the bottomheight that Redraw computes. Event handlers catch their exceptions and
 * report them through ErrorOccurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class FilterForm : UserControl
    {
        /// <summary>
        /// Scroll host that wraps the canvas; auto-scrolling is started on left mouse presses and
        /// drag entries and stopped on left mouse release and canvas drag leave.
        /// </summary>
        private CollapsiblePanel scroll;
        private ConditionCanvas canvas;
        private MorphToolbox toolbox;
        private ConditionTree tree;
        private ContextMenu menu;
        private ContextMenu menu2;
        private ContextMenu menu3;
        /// <summary>
        /// Column definitions from the last ApplyColumnDefinitions call, keyed by (column name,
        /// is-expression); PasteTree applies them again so pasted tokens pick up current column
        /// types.
        /// </summary>
        private Dictionary<Tuple<string, bool>, ConditionColumn> columns;
        /// <summary>
        /// Undo/redo history; SaveState is called before a change so Undo can return to the tree as
        /// it was before that change.
        /// </summary>
        private EditTracker editTracker;
        private ConditionTreeItem selecteditem;
        /// <summary>
        /// Y coordinate just below the last drawn item, set by Redraw; the drop zones are placed 15
        /// below it and the canvas drag checks compare the pointer against it.
        /// </summary>
        private double bottomheight;
        /// <summary>
        /// Insertion marker that is currently highlighted; the drag-leave handlers turn its
        /// highlight off and reset this to null.
        /// </summary>
        private InsertionMarker lastarrow;
        /// <summary>
        /// And drop zone on the left; it and arrowright are null when the tree is empty or the
        /// canvas has no room below the tree.
        /// </summary>
        private GroupDropZone arrowleft;
        private GroupDropZone arrowright;
        /// <summary>
        /// Insertion markers from the last Redraw, keyed by (item, onitem): onitem true means the
        /// marker just after that item, and false with a group means the marker at the top of that
        /// group's interior.
        /// </summary>
        private Dictionary<Tuple<ConditionTreeItem, bool>, InsertionMarker> links = new Dictionary<Tuple<ConditionTreeItem, bool>, InsertionMarker>();
        /// <summary>
        /// Control cache per tree item (GroupControl or TokenControl) that survives Redraw, so each
        /// control keeps its state and is wired to handlers only once; entries are dropped when
        /// items are removed and the whole cache is replaced by ClearTree.
        /// </summary>
        private Dictionary<ConditionTreeItem, object> usercontrols = new Dictionary<ConditionTreeItem, object>();
        /// <summary>
        /// External controls registered as drop targets for tokens and groups; their drag handlers
        /// are attached only while a drag started here is running.
        /// </summary>
        private List<Control> drags = new List<Control>();

        public event EventHandler SelectionChanged;
        public event EventHandler ConditionsChanged;
        public event EventHandler DragCompleted;
        public event ErrorHandler ErrorOccurred;

        /// <summary>
        /// Builds the canvas, wires all of its mouse, key, drag, size and paint handlers, and wraps
        /// it in the scroll host that becomes this control's content.
        /// </summary>
        public FilterForm()
        {
            // AllowDrop is needed for the canvas drag events to fire; Focusable false with no
            // focus visual keeps the canvas from drawing a focus rectangle.
            this.canvas = new ConditionCanvas { AllowDrop = true, Focusable = false, FocusVisualStyle = null, Background = (Brush)FindResource("Brush46") };
            this.canvas.PreviewDragOver += OnCanvasPreviewDragOver;
            this.canvas.DragOver += OnCanvasDragOver;
            this.canvas.Drop += OnCanvasDrop;
            this.canvas.PreviewKeyDown += OnCanvasPreviewKeyDown;
            this.canvas.MouseDown += OnCanvasMouseDown;
            // A left press begins auto-scrolling, which OnCanvasMouseUp stops when the left button
            // is released.
            this.canvas.PreviewMouseDown += (object sender, MouseButtonEventArgs args) =>
            {
                try
                {
                    if (args.LeftButton == MouseButtonState.Pressed)
                    {
                        this.scroll.StartScrolling();
                    }
                } catch (Exception ex) { RaiseError(ex, null); }
            };
            this.canvas.PreviewMouseUp += OnCanvasMouseUp;
            this.canvas.DragEnter += OnCanvasDragEnter;
            this.canvas.DragLeave += OnCanvasDragLeave;
            // When both drop zones exist, they are resized in place; when the tree has no zones
            // yet, RedrawArrowAreas is asked to create them for the new size.
            this.canvas.SizeChanged += (object sender, SizeChangedEventArgs args) =>
            {
                try
                {
                    if (arrowleft != null && arrowright != null)
                    {
                        // Example: a 560×400 canvas with bottomheight 200 gives height 400-200-30
                        // = 170 and width (560-60)/2 = 250, so the zones go at x 20 and x 290,
                        // both at y 215.
                        double height = args.NewSize.Height - bottomheight - 30;
                        double width = (args.NewSize.Width - 60) / 2;
                        // With no room left, both zones are taken off the canvas and the fields
                        // are set to null, so later drag checks skip them.
                        if (height <= 0 || width <= 0)
                        {
                            this.canvas.Children.Remove(arrowleft);
                            this.canvas.Children.Remove(arrowright);
                            this.arrowleft = null;
                            this.arrowright = null;
                            return;
                        }
                        this.arrowleft.Width = width;
                        this.arrowleft.Height = height;
                        this.arrowright.Width = width;
                        this.arrowright.Height = height;
                        Canvas.SetLeft(this.arrowleft, 20);
                        Canvas.SetTop(this.arrowleft, this.bottomheight + 15);
                        // Same spacing as RedrawArrowAreas: 20 left margin plus 20 gap plus the
                        // left zone's width.
                        Canvas.SetLeft(this.arrowright, 20 + 20 + width);
                        Canvas.SetTop(this.arrowright, this.bottomheight + 15);
                    } else
                    {
                        RedrawArrowAreas();
                    }
                } catch (Exception ex) { RaiseError(ex, null); }
            };
            this.canvas.Paint += OnPaint;
            this.scroll = ScrollHostFactory.CreateScrollHost(canvas, false, default(Thickness?), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            this.Content = scroll;
            this.scroll.AutomaticScroll();
            // Created after the canvas and scroll host exist, with this control handed to the
            // tracker.
            this.editTracker = new EditTracker(this);
        }

        public MorphToolbox GetColumnSource()
        {
            return toolbox;
        }

        public void SetColumnSource(MorphToolbox value)
        {
            toolbox = value;
        }

        public ConditionTree GetConditionTree()
        {
            return tree;
        }

        public void SetConditionTree(ConditionTree value)
        {
            tree = value;
        }

        public ContextMenu GroupContextMenu
        {
            get
            {
                return this.menu;
            }
            set
            {
                this.menu = value;
            }
        }

        public ContextMenu TokenContextMenu
        {
            get
            {
                return this.menu2;
            }
            set
            {
                this.menu2 = value;
            }
        }

        public ContextMenu CanvasContextMenu
        {
            get
            {
                return this.menu3;
            }
            set
            {
                this.menu3 = value;
            }
        }

        /// <summary>
        /// Asks every drawn token control to reload its values and redraws once if any value list
        /// changed; values are compared as CRLF-joined strings taken before and after the refresh.
        /// </summary>
        public void RefreshIfTokensChanged()
        {
            bool changed = false;
            foreach (TokenControl usercontrol in GetConditionUcs())
            {
                string originalvalues = usercontrol.GetValues().ToDelimitedString("\r\n");
                usercontrol.RefreshValues();
                // After the first change is found, comparing stops but the remaining controls are
                // still refreshed.
                if (!changed)
                {
                    changed = originalvalues != usercontrol.GetValues().ToDelimitedString("\r\n");
                }
            }
            if (changed)
            {
                Redraw();
            }
        }

        /// <summary>
        /// Only controls that the last Redraw put on the canvas, not every cached control.
        /// </summary>
        private IEnumerable<TokenControl> GetConditionUcs()
        {
            return canvas.Children.OfType<TokenControl>();
        }

        private IEnumerable<GroupControl> GetGroupUcs()
        {
            return canvas.Children.OfType<GroupControl>();
        }

        /// <summary>
        /// Also returns true when no token controls are drawn, because All over an empty sequence
        /// is true.
        /// </summary>
        public bool AreAllTokensEmpty()
        {
            return GetConditionUcs().All((TokenControl s) => { return CollectionUtil.IsListNullOrEmpty(s.GetValues()); });
        }

        /// <summary>
        /// Copies current metadata into each token's column by matching (Name, IsExpression), marks
        /// unmatched columns as missing, lets each condition react, and refreshes the matching
        /// cached controls; null columns or a missing tree make it a no-op.
        /// </summary>
        public void ApplyColumnDefinitions(Dictionary<Tuple<string, bool>, ConditionColumn> newcolumns)
        {
            if (newcolumns == null || GetConditionTree() == null)
            {
                return;
            }
            this.columns = newcolumns;

            foreach (ConditionToken state in GetConditionTree().GetAllTokens())
            {
                ConditionColumn column = state.Column;
                if (column != null)
                {
                    Tuple<string, bool> tuple = new Tuple<string, bool>(column.Name, column.IsExpression);
                    // A column that is found takes the new type, native type, flags, display name
                    // and unavailable message; its expression is replaced only when the new
                    // definition is an expression.
                    if (newcolumns.ContainsKey(tuple))
                    {
                        ConditionColumn columnwithnewvalues = newcolumns[tuple];
                        column.Type = columnwithnewvalues.Type;
                        column.NativeType = columnwithnewvalues.NativeType;
                        column.IsMissing = columnwithnewvalues.IsMissing;
                        column.DisplayName = columnwithnewvalues.DisplayName;
                        column.IsUnavailable = columnwithnewvalues.IsUnavailable;
                        column.UnavailableMessage = columnwithnewvalues.UnavailableMessage;
                        if (columnwithnewvalues.IsExpression)
                        {
                            column.Expression = columnwithnewvalues.Expression;
                        }
                    } else
                    {
                        // An unmatched column becomes Unknown and missing, shows its raw Name, and
                        // loses its expression.
                        column.Type = DbColumnType.Unknown;
                        column.NativeType = string.Empty;
                        column.IsMissing = true;
                        column.DisplayName = column.Name;
                        column.Expression = string.Empty;
                    }
                    // Runs after the column fields change so the condition sees the updated type.
                    if (state.Condition != null)
                    {
                        state.Condition.HandleColumnChange();
                    }
                }
                // Tokens with no cached control, such as those not yet drawn, keep only the model
                // update.
                if (this.usercontrols.ContainsKey(state))
                {
                    TokenControl usercontrol = (TokenControl)this.usercontrols[state];
                    usercontrol.RefreshColumnLabel();
                    usercontrol.RefreshToolTip();
                    usercontrol.RefreshValidation();
                }
            }
            // Values can depend on the column, so a final value check redraws if any of them
            // changed.
            RefreshIfTokensChanged();
        }

        /// <summary>
        /// Calls RefreshState on the cached control of each token in the tree; tokens with no
        /// cached control are skipped.
        /// </summary>
        public void RefreshTokenStates()
        {
            if (GetConditionTree() != null)
            {
                foreach (ConditionToken token in GetConditionTree().GetAllTokens())
                {
                    if (this.usercontrols.ContainsKey(token))
                    {
                        TokenControl usercontrol = (TokenControl)this.usercontrols[token];
                        usercontrol.RefreshState();
                    }
                }
            }
        }

        /// <summary>
        /// Renames the expression throughout the tree through ConditionTree and redraws; nothing
        /// happens without a tree.
        /// </summary>
        public void RenameExpressionInTree(string oldname, string newname)
        {
            if (GetConditionTree() != null)
            {
                GetConditionTree().RenameExpression(oldname, newname);
                Redraw();
            }
        }

        private void OnCanvasPreviewKeyDown(object sender, KeyEventArgs args)
        {
            try
            {
                // The TextBox check lets Delete still edit text inside a token's editor instead of
                // removing the selected item.
                if (args.Key == Key.Delete && !(Keyboard.FocusedElement is TextBox))
                {
                    RemoveSelected();
                    args.Handled = true;
                }
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// A right click opens the canvas context menu when one is set; any other press on empty
        /// canvas clears the selection. The event is marked handled in both cases.
        /// </summary>
        private void OnCanvasMouseDown(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (args.RightButton == MouseButtonState.Pressed && CanvasContextMenu != null)
                {
                    CanvasContextMenu.IsOpen = true;
                } else
                {
                    ClearSelection();
                    RefreshIfTokensChanged();
                }
                args.Handled = true;
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnCanvasMouseUp(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    // Ends the auto-scroll that the preview left press started.
                    this.scroll.StopScrolling();
                }
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Makes the clicked token the selection: stores its token, deselects every other token and
        /// every group, checks token values, and raises SelectionChanged.
        /// </summary>
        private void OnUserControlMouseDown(object sender, EventArgs args)
        {
            try
            {
                TokenControl uc = (TokenControl)sender;
                SetSelectedItem(uc.GetToken());
                foreach (TokenControl uc2 in GetConditionUcs().Except(new TokenControl[] { uc }))
                {
                    uc2.IsSelected = false;
                }
                foreach (GroupControl uc1 in GetGroupUcs())
                {
                    uc1.IsSelected = false;
                }
                RefreshIfTokensChanged();
                RaiseSelectionChanged(EventArgs.Empty);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// The value-, operator- and column-changing handlers all snapshot the tree before the
        /// token control applies its edit, so Undo restores the value from before the edit.
        /// </summary>
        private void OnUserControlValueChanging(object sender, EventArgs args)
        {
            try
            {
                editTracker.SaveState();
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Changed handlers run after the edit: the canvas is rebuilt for any new size, then
        /// listeners are told the conditions changed.
        /// </summary>
        private void OnUserControlValueChanged(object sender, EventArgs args)
        {
            try
            {
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnUserControlOperatorChanging(object sender, EventArgs args)
        {
            try
            {
                editTracker.SaveState();
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnUserControlColumnChanging(object sender, EventArgs args)
        {
            try
            {
                editTracker.SaveState();
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnUserControlColumnChanged(object sender, EventArgs args)
        {
            try
            {
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Passes the token control's drag-completed notification on to this control's listeners
        /// without change.
        /// </summary>
        private void OnUserControlDragCompleted(object sender, EventArgs args)
        {
            RaiseDragCompleted(args);
        }

        private void OnUserControlError(object sender, ErrorEventArgs args)
        {
            RaiseError(args);
        }

        /// <summary>
        /// Mirror of OnUserControlMouseDown for groups: the clicked group becomes the selection and
        /// all tokens and other groups are deselected.
        /// </summary>
        private void OnGroupMouseDown(object sender, EventArgs args)
        {
            try
            {
                GroupControl uc = (GroupControl)sender;
                SetSelectedItem(uc.GetGroup());
                foreach (TokenControl uc2 in GetConditionUcs())
                {
                    uc2.IsSelected = false;
                }
                foreach (GroupControl uc1 in GetGroupUcs().Except(new GroupControl[] { uc }))
                {
                    uc1.IsSelected = false;
                }
                RefreshIfTokensChanged();
                RaiseSelectionChanged(EventArgs.Empty);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Always raises SelectionChanged, even when nothing was selected, and also runs the token
        /// value check.
        /// </summary>
        public void ClearSelection()
        {
            SetSelectedItem(null);
            foreach (TokenControl uc in GetConditionUcs())
            {
                uc.IsSelected = false;
            }
            foreach (GroupControl groupUc in GetGroupUcs())
            {
                groupUc.IsSelected = false;
            }
            RefreshIfTokensChanged();
            RaiseSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selection is a token.
        /// </summary>
        public ConditionGroup GetSelectedGroup()
        {
            return GetSelectedItem() as ConditionGroup;
        }

        public ConditionToken GetSelectedToken()
        {
            return GetSelectedItem() as ConditionToken;
        }

        public ConditionTreeItem GetSelectedItem()
        {
            return this.selecteditem;
        }

        public void SetSelectedItem(ConditionTreeItem uc)
        {
            this.selecteditem = uc;
        }

        /// <summary>
        /// Adds a column chosen in a dialog. The default target group is the selected group, or
        /// else the selected token's parent, and the dialog may change it or pick the type for a
        /// new root group.
        /// </summary>
        public void AddColumns(List<ConditionColumn> columns)
        {
            ConditionGroup parentGroup = GetSelectedGroup();
            if (parentGroup == null && GetSelectedToken() != null)
            {
                parentGroup = GetSelectedToken().ParentGroup;
            }
            ConditionColumn column;
            ConditionGroupType newtype;
            // A cancelled dialog returns before SaveState, so no undo entry is recorded.
            if (!ConditionDialogs.SelectColumnAndGroupType(columns, out column, GetConditionTree(), ref parentGroup, out newtype, Window.GetWindow(this)))
            {
                return;
            }
            try
            {
                editTracker.SaveState();
                // With no target group, an empty tree takes the new token as its root; otherwise
                // the old root is wrapped in a new group of the chosen type and the token is
                // appended beside it.
                if (parentGroup == null)
                {
                    if (GetConditionTree().Root == null)
                    {
                        GetConditionTree().Root = new ConditionToken(column);
                    } else
                    {
                        ConditionGroup newroot = new ConditionGroup(newtype);
                        newroot.AddItem(GetConditionTree().Root);
                        GetConditionTree().Root = newroot;
                        AddColumnToGroup(newroot, column, -1);
                    }
                } else
                {
                    AddColumnToGroup(parentGroup, column, -1);
                }
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex)
            {
                // Failures here are shown to the user in a message box instead of being raised
                // through ErrorOccurred.
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// Same flow as AddColumns, but it inserts an existing token, so the dialog picks only the
        /// target group and type.
        /// </summary>
        public void AddToken(ConditionToken token)
        {
            ConditionGroup parentGroup = GetSelectedGroup();
            if (parentGroup == null && GetSelectedToken() != null)
            {
                parentGroup = GetSelectedToken().ParentGroup;
            }
            ConditionGroupType newtype;
            if (!ConditionDialogs.SelectColumnAndGroupType(GetConditionTree(), ref parentGroup, out newtype, Window.GetWindow(this)))
            {
                return;
            }
            try
            {
                editTracker.SaveState();
                if (parentGroup == null)
                {
                    if (GetConditionTree().Root == null)
                    {
                        GetConditionTree().Root = token;
                    } else
                    {
                        ConditionGroup newroot = new ConditionGroup(newtype);
                        newroot.AddItem(GetConditionTree().Root);
                        GetConditionTree().Root = newroot;
                        AddItemToGroup(newroot, token, -1);
                    }
                } else
                {
                    AddItemToGroup(parentGroup, token, -1);
                }
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// ANDs a token onto the tree with no dialog. An empty tree takes it as root, an And root
        /// group gets it appended, and a token root or an Or root is wrapped. Example: root (a OR
        /// b) becomes ((a OR b) AND t).
        /// </summary>
        public void AppendToken(ConditionToken token)
        {
            editTracker.SaveState();
            if (GetConditionTree().Root == null)
            {
                GetConditionTree().Root = token;
            } else if (GetConditionTree().RootToken != null || GetConditionTree().RootGroup.Type == ConditionGroupType.Or)
            {
                ConditionGroup newgroup = new ConditionGroup(ConditionGroupType.And);
                newgroup.AddItem(GetConditionTree().Root);
                newgroup.AddItem(token);
                GetConditionTree().Root = newgroup;
            } else
            {
                GetConditionTree().RootGroup.AddItem(token);
            }
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Works only on an empty tree; when a root exists, the call returns before saving any undo
        /// state.
        /// </summary>
        public void SetRootColumn(ConditionColumn column)
        {
            if (GetConditionTree().Root != null)
            {
                return;
            }
            editTracker.SaveState();
            GetConditionTree().Root = new ConditionToken(column);
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        public void SetRootToken(ConditionToken token)
        {
            if (GetConditionTree().Root != null)
            {
                return;
            }
            editTracker.SaveState();
            GetConditionTree().Root = token;
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// An index of -1 appends; any other value inserts at that position. A null parent or
        /// column is ignored.
        /// </summary>
        private void AddColumnToGroup(ConditionGroup parent, ConditionColumn column, int index)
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
        /// Same contract as AddColumnToGroup, for an existing item.
        /// </summary>
        private void AddItemToGroup(ConditionGroup parent, ConditionTreeItem item, int index)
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
            return GetConditionTree() != null && GetConditionTree().Root != null;
        }

        /// <summary>
        /// Replaces the tree object with a new empty one and drops the control cache so no stale
        /// controls are reused; the selection is cleared before the redraw.
        /// </summary>
        public void ClearTree()
        {
            editTracker.SaveState();
            SetConditionTree(new ConditionTree());
            this.usercontrols = new Dictionary<ConditionTreeItem, object>();
            ClearSelection();
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        public bool SelectedHasParent()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        /// <summary>
        /// Same test as SelectedHasParent: an item is selected and it sits inside a group.
        /// </summary>
        public bool SelectedIsNested()
        {
            return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
        }

        public bool HasSelectedItem()
        {
            return GetSelectedItem() != null;
        }

        /// <summary>
        /// Removes the cached controls of a group and, through recursion, of all its descendants.
        /// </summary>
        private void RemoveGroupControls(ConditionGroup parentgroup)
        {
            this.usercontrols.Remove(parentgroup);
            foreach (ConditionTreeItem t in parentgroup.Items)
            {
                if (t is ConditionToken)
                {
                    this.usercontrols.Remove(t);
                } else
                {
                    RemoveGroupControls((ConditionGroup)t);
                }
            }
        }

        /// <summary>
        /// Removes an item from the tree and collapses any group that is left with one item. A null
        /// item does nothing.
        /// </summary>
        public void RemoveItem(ConditionTreeItem item)
        {
            if (item == null)
            {
                return;
            }
            editTracker.SaveState();
            // Removing the root empties the tree, so the whole control cache goes with it.
            if (GetConditionTree().Root == item)
            {
                GetConditionTree().Root = null;
                this.usercontrols.Clear();
            } else if (item.ParentGroup == GetConditionTree().RootGroup)
            {
                GetConditionTree().RootGroup.Remove(item);
                // A root group with one item left is dissolved and that item becomes the root. A
                // negated root folds into it by flipping its negation. Example: NOT(a AND b) minus
                // b becomes NOT a.
                if (GetConditionTree().RootGroup.Items.Count == 1)
                {
                    ConditionTreeItem remainingitem = GetConditionTree().RootGroup.Items[0];
                    if (remainingitem.ParentGroup.IsNegated)
                    {
                        remainingitem.IsNegated = !remainingitem.IsNegated;
                    }
                    remainingitem.ParentGroup = null;
                    GetConditionTree().Root = remainingitem;
                }
                if (item is ConditionToken)
                {
                    this.usercontrols.Remove(item);
                } else
                {
                    RemoveGroupControls((ConditionGroup)item);
                }
            } else
            {
                // Deeper case: if the parent group is left with one item, that item takes the
                // group's place at the same index in the grandparent, and the group's negation is
                // folded in the same way.
                ConditionGroup g = item.ParentGroup;
                g.Remove(item);
                if (g.Items.Count == 1)
                {
                    ConditionGroup parentofparent = g.ParentGroup;
                    ConditionTreeItem remainingitem = g.Items[0];
                    if (g.IsNegated)
                    {
                        remainingitem.IsNegated = !remainingitem.IsNegated;
                    }
                    int index = parentofparent.Items.IndexOf(g);
                    parentofparent.Remove(g);
                    parentofparent.InsertItem(index, remainingitem);
                }
            }
            // The removed item may have been the selection, so the selection is cleared before the
            // redraw.
            ClearSelection();
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        public void RemoveSelected()
        {
            RemoveItem(GetSelectedItem());
        }

        public bool CanToggleNegation()
        {
            return GetSelectedItem() != null;
        }

        public void ToggleNegateSelected()
        {
            if (CanToggleNegation())
            {
                editTracker.SaveState();
                GetSelectedItem().IsNegated = !GetSelectedItem().IsNegated;
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The relevant group is the selected group, or else the selected token's parent. It needs
        /// more than two items because a new group takes at least two of them and may not take all
        /// of them. Example: a group of 3 allows grouping 2.
        /// </summary>
        public bool CanGroupSelection()
        {
            ConditionGroup parentGroup = GetSelectedGroup();
            if (parentGroup == null && GetSelectedToken() != null)
            {
                parentGroup = GetSelectedToken().ParentGroup;
            }
            if (parentGroup == null)
            {
                return false;
            }
            return parentGroup.Items.Count > 2;
        }

        /// <summary>
        /// Lets a dialog choose which siblings to group and the new group's type, then hands the
        /// list to CreateGroup; validation errors from CreateGroup are shown in a message box.
        /// </summary>
        public void GroupSelected()
        {
            if (!CanGroupSelection())
            {
                return;
            }
            // CanGroupSelection has already ensured that one of these is non-null.
            ConditionGroup selectedGroup = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
            List<ConditionTreeItem> origItemsForGroup;
            // The selected token is checked in the dialog's list from the start; when a group is
            // selected, the list starts empty.
            if (GetSelectedToken() == null)
            {
                origItemsForGroup = new List<ConditionTreeItem>();
            } else
            {
                origItemsForGroup = new List<ConditionTreeItem>();
                origItemsForGroup.Add(GetSelectedToken());
            }
            List<ConditionTreeItem> itemsForNewGroup = origItemsForGroup;
            ConditionGroupType newType;
            if (!GroupDialogs.CreateNewGroup(selectedGroup, ref itemsForNewGroup, out newType, Window.GetWindow(this)))
            {
                return;
            }
            try
            {
                CreateGroup(newType, itemsForNewGroup);
            } catch (Exception e)
            {
                MessageDialogs.ShowError(e.Message, this);
            }
        }

        /// <summary>
        /// Moves the given siblings out of their shared parent into a new group of the given type,
        /// which is then added to that parent. Fewer than two items, items from different groups,
        /// or taking every item of the parent all throw.
        /// </summary>
        public void CreateGroup(ConditionGroupType type, List<ConditionTreeItem> items)
        {
            if (items == null || items.Count < 2)
            {
                throw new Exception("Must select at least two nodes in the tree to group.");
            }
            ConditionGroup newgroup = new ConditionGroup(type);
            ConditionGroup parent = items[0].ParentGroup;
            if (!items.All((ConditionTreeItem item) => { return item.ParentGroup == parent; }))
            {
                throw new Exception("Nodes in the tree must all be from the same group to group them.");
            }
            if (items.Count == parent.Items.Count)
            {
                throw new Exception("Cannot group all the items in a group without creating a duplicate of that group");
            }
            // The snapshot is taken only after validation passes, so a rejected grouping leaves no
            // undo entry.
            editTracker.SaveState();
            // Example: grouping a and b out of (a OR b OR c) leaves the parent holding c and the
            // new (a AND b) group.
            parent.Remove(items);
            newgroup.AddItems(items);
            parent.AddGroup(newgroup);
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A selected group can be ungrouped unless it is the root. A selected token counts as
        /// asking to dissolve its parent group, which must exist and must not be the root.
        /// </summary>
        public bool CanUngroupSelected()
        {
            if (GetSelectedGroup() != null)
            {
                return GetSelectedGroup() != GetConditionTree().Root;
            }
            return GetSelectedToken() != null && GetSelectedToken().ParentGroup != null && GetSelectedToken().ParentGroup != GetConditionTree().Root;
        }

        /// <summary>
        /// Dissolves the group by splicing its items into its parent at the group's old position,
        /// keeping their order. Example: (x, G(a, b), y) becomes (x, a, b, y).
        /// </summary>
        public void UngroupSelected()
        {
            if (!CanUngroupSelected())
            {
                return;
            }
            editTracker.SaveState();
            ConditionGroup selectedGroup = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
            ConditionGroup parent = selectedGroup.ParentGroup;
            int index = parent.Items.IndexOf(selectedGroup);
            List<ConditionTreeItem> items = selectedGroup.Items;
            parent.Remove(selectedGroup);
            parent.InsertItems(index, items);
            // Only a dissolved selected group is deselected; a selected token stays selected
            // because it still exists.
            if (GetSelectedItem() == selectedGroup)
            {
                SetSelectedItem(null);
            }
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Moves the selected item into a group chosen in a dialog. If the dialog returns no group,
        /// the item is detached and a new root group of the chosen type is built from it and the
        /// old root.
        /// </summary>
        public void WrapSelectedInGroup()
        {
            ConditionGroup parentGroup = GetSelectedGroup();
            if (parentGroup == null && GetSelectedToken() != null)
            {
                parentGroup = GetSelectedToken().ParentGroup;
            }
            ConditionGroupType newtype;
            if (!ConditionGroupWindow.Edit(GetConditionTree(), ref parentGroup, out newtype, Window.GetWindow(this)))
            {
                return;
            }
            try
            {
                editTracker.SaveState();
                if (parentGroup == null)
                {
                    ConditionTreeItem oldroot = GetConditionTree().Root;
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    ConditionGroup newroot = new ConditionGroup(newtype);
                    newroot.AddItem(GetSelectedItem());
                    newroot.AddItem(oldroot);
                    GetConditionTree().Root = newroot;
                } else
                {
                    GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
                    parentGroup.AddItem(GetSelectedItem());
                }
                // Moving the item can leave its old group with a single item; NormalizeRoot
                // collapses such groups.
                NormalizeRoot();
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        public bool IsGroupSelected()
        {
            return GetSelectedGroup() != null;
        }

        public void ToggleSelectedGroupType()
        {
            ToggleGroupType(GetSelectedGroup());
        }

        /// <summary>
        /// Flips And to Or or Or to And; a null group is ignored.
        /// </summary>
        public void ToggleGroupType(ConditionGroup group)
        {
            if (group == null)
            {
                return;
            }
            editTracker.SaveState();
            group.Type = group.Type == ConditionGroupType.And ? ConditionGroupType.Or : ConditionGroupType.And;
            RaiseConditionsChanged(EventArgs.Empty);
            Redraw();
        }

        /// <summary>
        /// Edits a copy of the selected item's note in a dialog; a change is saved, trimmed, only
        /// when the dialog reports an update and the text differs from the original.
        /// </summary>
        public void EditNote()
        {
            if (GetSelectedItem() == null)
            {
                return;
            }
            string originalnote = GetSelectedItem().Note;
            string note = GetSelectedItem().Note;
            bool updated = InputDialog.OfferEdit(ref note, "Enter a note for this condition or group.", 1000, false, true, null, null, Window.GetWindow(this));
            // The comparison uses the untrimmed text, so a change made only of whitespace still
            // records an undo snapshot.
            if (updated && note != originalnote)
            {
                editTracker.SaveState();
                GetSelectedItem().Note = note.Trim();
                RaiseConditionsChanged(EventArgs.Empty);
                Redraw();
            }
        }

        /// <summary>
        /// Builds a token for column = value, or column &lt;&gt; value when isequals is false, and
        /// ANDs it into the tree.
        /// </summary>
        public void AddEqualityCondition(ConditionColumn column, string value, bool isequals)
        {
            editTracker.SaveState();
            ConditionBase condition = null;
            if (value != null)
            {
                // A null value becomes a null test. A Boolean column parses the value with
                // bool.TryParse (case-insensitive), where "True" gives ConditionTrue, "false"
                // gives ConditionFalse, and unparseable text gives a null test. Other columns get
                // ConditionEquals.
                if (column.Type == DbColumnType.Boolean)
                {
                    bool boolvalue;
                    if (bool.TryParse(value, out boolvalue))
                    {
                        if (boolvalue)
                        {
                            condition = new ConditionTrue();
                        } else
                        {
                            condition = new ConditionFalse();
                        }
                    } else
                    {
                        condition = new ConditionNull();
                    }
                } else
                {
                    condition = new ConditionEquals(value);
                }
            } else
            {
                condition = new ConditionNull();
            }
            ConditionToken token = new ConditionToken(column, condition);
            // Not-equals is the same condition on a negated token.
            if (!isequals)
            {
                token.IsNegated = true;
            }
            if (GetConditionTree().Root == null)
            {
                GetConditionTree().Root = token;
            } else
            {
                ConditionGroup group = null;
                // An And root takes the token directly; an Or root or a token root is first
                // wrapped in a new And root.
                if (GetConditionTree().Root is ConditionGroup)
                {
                    ConditionGroup root = GetConditionTree().RootGroup;
                    if (root.Type == ConditionGroupType.And)
                    {
                        group = root;
                    } else
                    {
                        group = new ConditionGroup(ConditionGroupType.And);
                        group.AddGroup(root);
                        GetConditionTree().Root = group;
                    }
                } else
                {
                    group = new ConditionGroup(ConditionGroupType.And);
                    group.AddItem(GetConditionTree().Root);
                    GetConditionTree().Root = group;
                }
                group.AddToken(token);
            }
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        public bool HasTree()
        {
            return GetConditionTree() != null && GetConditionTree().Root != null;
        }

        /// <summary>
        /// Serializes the tree under a "filter" element and places it on the clipboard in the
        /// "filter" format that CanPasteTree and PasteTree read; failures are logged and shown.
        /// </summary>
        public void CopyTreeToClipboard()
        {
            if (!HasTree())
            {
                return;
            }
            try
            {
                XDocument doc = new XDocument();
                doc.Add(GetConditionTree().Save("filter"));
                string treexml = doc.ToString();
                TextExporter.SetClipboardData("filter", treexml, null);
            } catch (Exception ex)
            {
                ErrorLogger.Log(ex, "An error occurred copying the conditions to the clipboard.");
                MessageDialogs.ShowError("There was an error copying the conditions to the clipboard: " + ex.Message, this);
            }
        }

        public bool CanPasteTree()
        {
            return Clipboard.ContainsData("filter");
        }

        /// <summary>
        /// Replaces the tree with one read from the clipboard, after the user confirms overwriting
        /// a non-empty tree.
        /// </summary>
        public void PasteTree()
        {
            if (!CanPasteTree())
            {
                return;
            }
            try
            {
                if (GetConditionTree() != null && GetConditionTree().Root != null && !MessageDialogs.ConfirmWarning("Pasting would delete your existing filter conditions. Do you wish to continue?", this))
                {
                    return;
                }
                // The clipboard XML is parsed and read into a new tree before SaveState, so a
                // parse failure leaves both the current tree and the undo history untouched.
                XElement root = XDocument.Parse(Clipboard.GetData("filter").ToString()).Root;
                ConditionTree tree = new ConditionTree();
                tree.Read(root);
                editTracker.SaveState();
                SetConditionTree(tree);
                SetSelectedItem(null);
                // Applies the stored column definitions to the pasted tokens; if none were ever
                // set, ApplyColumnDefinitions returns at once.
                ApplyColumnDefinitions(this.columns);
                Redraw();
                RaiseConditionsChanged(EventArgs.Empty);
            } catch (Exception ex)
            {
                ErrorLogger.Log(ex, "An error occurred pasting the conditions from the clipboard");
                MessageDialogs.ShowError("There was an error pasting the conditions from the clipboard: " + ex.Message, this);
            }
        }

        /// <summary>
        /// Only a group root can hold single-item groups; a token root is left as it is.
        /// </summary>
        public void NormalizeRoot()
        {
            if (GetConditionTree().Root is ConditionGroup)
            {
                NormalizeGroup(GetConditionTree().RootGroup);
            }
        }

        /// <summary>
        /// Collapses every group that holds exactly one item into that item, flipping the item's
        /// negation when the group was negated. Example: (a AND NOT(OR(b))) becomes (a AND NOT b).
        /// </summary>
        private void NormalizeGroup(ConditionGroup group)
        {
            int index;
            ConditionGroup childgroup;
            int index2;
            bool normalized = false;
            // The group itself is replaced, either inside its parent (appended at the end) or as
            // the tree root.
            if (group.Items.Count == 1)
            {
                ConditionTreeItem lastitem = group.Items[0];
                group.Remove(lastitem);
                if (group.IsNegated)
                {
                    lastitem.IsNegated = !lastitem.IsNegated;
                }
                if (((ConditionTreeItem)group).ParentGroup != null)
                {
                    ConditionGroup parent = ((ConditionTreeItem)group).ParentGroup;
                    parent.Remove(group);
                    parent.AddItem(lastitem);
                } else
                {
                    GetConditionTree().Root = lastitem;
                }
                normalized = true;
            }
            // Scans backwards so that each replacement item appended to the end lands above the
            // current index and is not visited again in this pass.
            for (index = group.Items.Count - 1; index >= 0; --index)
            {
                ConditionTreeItem item = group.Items[index];
                if (item is ConditionGroup)
                {
                    childgroup = (ConditionGroup)item;
                    if (childgroup.Items.Count == 1)
                    {
                        ConditionTreeItem lastitem = childgroup.Items[0];
                        childgroup.Remove(lastitem);
                        if (childgroup.IsNegated)
                        {
                            lastitem.IsNegated = !lastitem.IsNegated;
                        }
                        group.Remove(childgroup);
                        group.AddItem(lastitem);
                        normalized = true;
                    }
                }
            }
            // After any change, the pass restarts on the same group to catch groups reduced by the
            // collapse; only a pass with no change goes on to the children.
            if (normalized)
            {
                NormalizeGroup(group);
                return;
            }
            for (index2 = group.Items.Count - 1; index2 >= 0; --index2)
            {
                ConditionTreeItem item = group.Items[index2];
                if (item is ConditionGroup)
                {
                    NormalizeGroup((ConditionGroup)item);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole canvas from the tree: children and markers are cleared, cached
        /// controls are added again, new labels and markers are created, and the drop zones are
        /// rebuilt below the content.
        /// </summary>
        public void Redraw()
        {
            this.canvas.Children.Clear();
            this.canvas.InvalidateVisual();
            this.links.Clear();
            // Layout starts 20 from the left and 15 from the top; DrawItem moves the local top
            // down as it places items.
            double mark = 20;
            double bottomheight = 15;
            if (GetConditionTree() != null && GetConditionTree().Root != null)
            {
                DrawItem(GetConditionTree().Root, mark, ref bottomheight);
            }
            RefreshTokenStates();
            // Stored before RedrawArrowAreas because the drop zones are sized and placed from it.
            this.bottomheight = bottomheight;
            RedrawArrowAreas();
            this.scroll.InvalidateScrollInfo();
        }

        /// <summary>
        /// Places an item at (left, top) and moves top past it. A token gets a single row. A group
        /// gets a 40-wide bar on the left with its children indented 45 to the right, plus
        /// insertion markers, operator labels, NOT and note labels.
        /// </summary>
        private void DrawItem(ConditionTreeItem item, double left, ref double top)
        {
            ConditionGroup group = item as ConditionGroup;
            if (group != null)
            {
                if (item.IsNegated)
                {
                    // A negated group is shifted 40 right to leave room for its NOT label on the
                    // left.
                    left = left + 40;
                }
                GroupControl groupUc = null;
                if (this.usercontrols.ContainsKey(group))
                {
                    groupUc = (GroupControl)this.usercontrols[group];
                    groupUc.RefreshValidation();
                    groupUc.RefreshToolTip();
                } else
                {
                    // Handlers are attached only when the control is first created; cached
                    // controls keep their subscriptions across redraws.
                    groupUc = new GroupControl(group) { ContextMenu = GroupContextMenu };
                    groupUc.AddSelectedHandler(OnGroupMouseDown);
                    groupUc.AddDragStartHandler(delegate (object uc, MouseEventArgs drag)
                    {
                        try
                        {
                            GroupControl groupuc = (GroupControl)uc;
                            // DoDragDrop blocks until the drop or cancel, so the external targets
                            // are wired only for the duration of this drag, and the zones are then
                            // reset to their normal look.
                            SetDrags();
                            DragDrop.DoDragDrop(this, groupuc.GetGroup(), DragDropEffects.Move | DragDropEffects.Copy);
                            RemoveDrags();
                            if (arrowleft != null && !arrowleft.IsNormal())
                            {
                                arrowleft.MarkAsNormal();
                            }
                            if (arrowright != null && !arrowright.IsNormal())
                            {
                                arrowright.MarkAsNormal();
                            }
                        } catch (Exception ex) { RaiseError(ex, null); }
                    });
                    groupUc.DragEnter += OnGroupDragEnter;
                    groupUc.DragLeave += (object uc, DragEventArgs drag) =>
                    {
                        try
                        {
                            if (lastarrow != null)
                            {
                                lastarrow.SetHighlight(false);
                                lastarrow = null;
                            }
                        } catch (Exception ex) { RaiseError(ex, null); }
                    };
                    // Chooses the marker from the pointer's half of the group control and runs the
                    // shared marker check.
                    groupUc.DragOver += (object uc, DragEventArgs drag) =>
                    {
                        try
                        {
                            GroupControl groupuc = (GroupControl)uc;
                            InsertionMarker arrow = GetSplitAreaForGroup(groupuc, drag);
                            RunSplitAreaDragOverCheck(arrow, drag);
                        } catch (Exception ex) { RaiseError(ex, null); }
                    };
                    groupUc.Drop += OnGroupDrop;
                    this.usercontrols.Add(group, groupUc);
                }
                this.canvas.Children.Add(groupUc);
                // Z-index 1 keeps item controls above insertion markers, which sit at 0.
                Canvas.SetZIndex(groupUc, 1);
                double originalleft = left;
                double topwork = top;
                // A group with a header starts its bar 6 higher than the content top.
                if (groupUc.HasHeader())
                {
                    topwork = topwork - 6;
                }
                double middleheight = 25;
                // Marker at the top of the group's interior, keyed (group, false); dropping there
                // inserts before the first child.
                AddMiddleArrow(group, false, left + 20 + middleheight, top + groupUc.GetBorderHeight());
                top = top + groupUc.GetBorderHeight();

                for (int i = 0; i <= group.Items.Count - 1; i++)
                {
                    ConditionTreeItem childnode = group.Items[i];
                    // Each child is preceded by a 15-unit gap, and each token is followed by a
                    // marker keyed (token, true).
                    top = top + 15;
                    ConditionToken childtoken = childnode as ConditionToken;
                    if (childtoken != null)
                    {
                        TokenControl conditionUc = AddConditionUserControl(childtoken, left + 20 + middleheight, ref top);
                        conditionUc.IsSelected = childnode.IsSelected;
                        AddMiddleArrow(childnode, true, left + 20 + middleheight, top);
                    }
                    else
                    {
                        ConditionGroup childgroup = childnode as ConditionGroup;
                        if (childgroup != null)
                        {
                            DrawItem(childgroup, left + 20 + middleheight, ref top);
                        }
                    }
                    // The And/Or label sits between children at left + 13, at the top of the next
                    // child's gap.
                    if (i < group.Items.Count - 1)
                    {
                        TextBlock operatorlabel = new TextBlock
                        {
                            Text = EnumUtil.GetEnumDescription(group.Type),
                            Height = 15,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Width = middleheight
                        };
                        this.canvas.Children.Add(operatorlabel);
                        Canvas.SetLeft(operatorlabel, left + 20 - 7);
                        Canvas.SetTop(operatorlabel, top);
                    }
                }
                // Example: a root group with two tokens, border height B and row height R,
                // starting at top 15: the children end at 45+B+2R, the final top is 60+2B+2R, and
                // the bar height is 45+B+2R.
                top = top + (15 + groupUc.GetBorderHeight());
                Canvas.SetLeft(groupUc, originalleft);
                Canvas.SetTop(groupUc, topwork);
                groupUc.Width = 40;
                groupUc.Height = top - topwork;
                // Non-root groups also get a marker just after them, at the bar's left, for
                // dropping after the whole group.
                if (group != GetConditionTree().RootGroup)
                {
                    AddMiddleArrow(group, true, left, top);
                }
                if (item.IsNegated)
                {
                    TextBlock t = new TextBlock();
                    t.Text = "NOT";
                    t.Height = 15;
                    this.canvas.Children.Add(t);
                    Canvas.SetLeft(t, Canvas.GetLeft((UIElement)groupUc) - 40);
                    // The NOT label sits 40 left of the bar and is centred on its height.
                    double notmark = Canvas.GetTop((UIElement)groupUc) + groupUc.Height / 2 - t.Height / 2;
                    Canvas.SetTop(t, notmark);
                }
                if (!string.IsNullOrEmpty(((ConditionTreeItem)group).Note))
                {
                    TextBlock tb = new TextBlock();
                    // The note is shown on one line: CRLFs become spaces, and text past MaxWidth
                    // is cut with an ellipsis to the right of the bar.
                    tb.Text = ((ConditionTreeItem)group).Note.Replace("\r\n", " ");
                    tb.Height = 16;
                    tb.MaxWidth = 1000;
                    tb.TextTrimming = TextTrimming.CharacterEllipsis;
                    tb.FontStyle = FontStyles.Italic;
                    tb.Foreground = Brushes.Gray;
                    this.canvas.Children.Add(tb);
                    double notelleft = originalleft + groupUc.Width + 10;
                    Canvas.SetLeft(tb, notelleft);
                    Canvas.SetTop(tb, topwork);
                }
            } else
            {
                // A token root is drawn as a plain row with no markers, so drags over it find no
                // insertion point and only the drop zones remain.
                AddConditionUserControl((ConditionToken)item, left, ref top);
                return;
            }
        }

        /// <summary>
        /// Gets the cached control for a token or creates and wires a new one, refreshes its
        /// validation and values, places it at (left, top) with a NOT label when negated, and moves
        /// top down by the row height.
        /// </summary>
        private TokenControl AddConditionUserControl(ConditionToken item, double left, ref double top)
        {
            if (item == null)
            {
                return null;
            }
            TokenControl conditionUc = null;
            if (this.usercontrols.ContainsKey(item))
            {
                conditionUc = (TokenControl)this.usercontrols[item];
            } else
            {
                TokenControl conditionUc2 = new TokenControl(GetColumnSource());
                conditionUc2.SetToken(item);
                conditionUc2.ContextMenu = TokenContextMenu;
                conditionUc = conditionUc2;
                conditionUc.AddSelectedHandler(OnUserControlMouseDown);
                conditionUc.AddValueChangingHandler(OnUserControlValueChanging);
                conditionUc.AddValueChangedHandler(OnUserControlValueChanged);
                conditionUc.AddOperatorChangingHandler(OnUserControlOperatorChanging);
                conditionUc.AddDragCompletedHandler(OnUserControlDragCompleted);
                conditionUc.AddColumnChangingHandler(OnUserControlColumnChanging);
                conditionUc.AddColumnChangedHandler(OnUserControlColumnChanged);
                conditionUc.AddErrorHandler(OnUserControlError);
                conditionUc.AddDragStartHandler(OnUserControlControlMouseDown);
                conditionUc.DragOver += OnUserControlDragOver;
                conditionUc.DragEnter += OnUserControlDragEnter;
                conditionUc.DragLeave += OnUserControlDragLeave;
                conditionUc.Drop += OnUserControlDrop;
                this.usercontrols.Add(item, conditionUc);
            }
            conditionUc.RefreshValidation();
            conditionUc.RefreshValues();
            if (item.IsNegated)
            {
                TextBlock t = new TextBlock();
                t.Text = "NOT";
                t.Height = 15;
                this.canvas.Children.Add(t);
                Canvas.SetLeft(t, left);
                // NOT label centred on the row: top + (row height − 15)/2; the control itself
                // moves 40 to the right.
                double notmark = top + (conditionUc.GetRowHeight() - t.Height) / 2;
                Canvas.SetTop(t, notmark);
            }
            this.canvas.Children.Add(conditionUc);
            Canvas.SetLeft(conditionUc, item.IsNegated ? (left + 40) : left);
            Canvas.SetTop(conditionUc, top);
            Canvas.SetZIndex(conditionUc, 1);
            top = top + conditionUc.GetRowHeight();
            return conditionUc;
        }

        /// <summary>
        /// Rebuilds the And and Or drop zones in the space below the tree. The fields are cleared
        /// first, so they stay null when the tree is empty or the canvas has no room; the old zone
        /// controls are gone already because Redraw cleared the canvas.
        /// </summary>
        private void RedrawArrowAreas()
        {
            this.arrowleft = null;
            this.arrowright = null;
            if (GetConditionTree() == null || GetConditionTree().Root == null)
            {
                return;
            }
            double height = this.canvas.ActualHeight - this.bottomheight - 30;
            if (height <= 0)
            {
                return;
            }
            double width = (this.canvas.ActualWidth - 60) / 2;
            if (width <= 0)
            {
                return;
            }
            this.arrowleft = MakeArrow(ConditionGroupType.And, 20, width, height);
            // The right zone starts at 20 margin + width + 20 gap; SizeChanged places it at the
            // same position.
            this.arrowright = MakeArrow(ConditionGroupType.Or, 40 + width, width, height);
        }

        /// <summary>
        /// Creates a drop zone of one group type, wires its drop and drag handlers, adds it at
        /// bottomheight + 15, and starts it in the normal state.
        /// </summary>
        private GroupDropZone MakeArrow(ConditionGroupType type, double left, double width, double height)
        {
            GroupDropZone arrow = new GroupDropZone(type);
            arrow.Height = height;
            arrow.Width = width;
            arrow.SetArrowBrush(this.canvas.Background);
            GroupDropZone template = arrow;
            template.Drop += OnArrowDrop;
            template.DragOver += OnArrowDragOver;
            // Entering a zone marks it as the target only for recognized filter data; the event is
            // handled in every case.
            template.DragEnter += (object uc, DragEventArgs drag) =>
            {
                try
                {
                    drag.Handled = true;
                    if (!IsRecognizedFilterDataType(drag))
                    {
                        return;
                    }
                    ((GroupDropZone)uc).MarkAsTarget();
                } catch (Exception ex) { RaiseError(ex, null); }
            };
            template.DragLeave += OnArrowDragLeave;
            this.canvas.Children.Add(template);
            Canvas.SetLeft(template, left);
            Canvas.SetTop(template, this.bottomheight + 15);
            template.MarkAsNormal();
            return template;
        }

        /// <summary>
        /// Creates a 205×15 insertion marker under item controls and registers it in links. Each
        /// key occurs once per Redraw because links is cleared first; a second Add with the same
        /// key would throw.
        /// </summary>
        private void AddMiddleArrow(ConditionTreeItem item, bool onitem, double left, double top)
        {
            InsertionMarker arrow = new InsertionMarker(item, onitem);
            arrow.Background = this.canvas.Background;
            InsertionMarker template = arrow;
            template.Drop += OnMiddleArrowDrop;
            template.DragOver += OnMiddleArrowDragOver;
            template.DragEnter += OnMiddleArrowDragEnter;
            template.DragLeave += OnMiddleArrowDragLeave;
            this.canvas.Children.Add(template);
            Canvas.SetLeft(template, left);
            Canvas.SetTop(template, top);
            Canvas.SetZIndex(template, 0);
            template.Height = 15;
            template.Width = 205;
            this.links.Add(new Tuple<ConditionTreeItem, bool>(item, onitem), template);
        }

        public void ResetSelection()
        {
            ClearSelection();
        }

        public void Refresh()
        {
            Redraw();
        }

        /// <summary>
        /// Drag start for tokens, with the same flow as the group drag start: external targets are
        /// wired for the blocking DoDragDrop and the zones are reset afterwards.
        /// </summary>
        private void OnUserControlControlMouseDown(object sender, MouseEventArgs args)
        {
            try
            {
                TokenControl uc = (TokenControl)sender;
                SetDrags();
                DragDrop.DoDragDrop(this, uc.GetToken(), DragDropEffects.Move | DragDropEffects.Copy);
                RemoveDrags();
                if (arrowleft != null)
                {
                    if (!arrowleft.IsNormal())
                    {
                        arrowleft.MarkAsNormal();
                    }
                }
                if (arrowright != null)
                {
                    if (!arrowright.IsNormal())
                    {
                        arrowright.MarkAsNormal();
                    }
                }
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Uses the preview event so the zone highlighting and scroll-for-drag run even while the
        /// pointer is over child controls.
        /// </summary>
        private void OnCanvasPreviewDragOver(object sender, DragEventArgs args)
        {
            try
            {
                RunCanvasDragOverCheck(args);
            } catch (Exception e) { RaiseError(e, null); }
        }

        private void OnCanvasDragEnter(object sender, DragEventArgs args)
        {
            this.scroll.StartScrolling();
        }

        private void OnCanvasDragLeave(object sender, DragEventArgs args)
        {
            this.scroll.StopScrolling();
        }

        /// <summary>
        /// When a tree exists but is empty, draws centred hint text, wrapped to the canvas width
        /// less 20.
        /// </summary>
        private void OnPaint(object sender, ObjectEventArgs<DrawingContext> args)
        {
            try
            {
                DrawingContext context = args.Object;
                if (GetConditionTree() != null && GetConditionTree().Root == null)
                {
                    FormattedText text = WpfUtil.FormatText("Drag a field from the left panel into this area to start your filter conditions\r\nDouble-click a field to add it", FontFamily.ToString(), this.FontSize, false, this.canvas.ActualWidth - 20, this.canvas.ActualHeight - 20, TextAlignment.Center, (Brush)FindResource(93), true);
                    context.DrawText(text, new Point(10, (this.canvas.ActualHeight - text.Height) / 2));
                }
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// The canvas accepts a drop itself only when the tree is empty, so the first item can land
        /// anywhere; otherwise this handler shows no effect.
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
            } catch (Exception e) { RaiseError(e, null); }
        }

        private void OnMiddleArrowDragOver(object sender, DragEventArgs args)
        {
            try
            {
                InsertionMarker arrow = (InsertionMarker)sender;
                RunSplitAreaDragOverCheck(arrow, args);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnMiddleArrowDragEnter(object sender, DragEventArgs args)
        {
            this.scroll.StartScrolling();
        }

        /// <summary>
        /// Turns off the marker's highlight and clears lastarrow so no stale marker stays lit.
        /// </summary>
        private void OnMiddleArrowDragLeave(object sender, DragEventArgs args)
        {
            try
            {
                ((InsertionMarker)sender).SetHighlight(false);
                lastarrow = null;
                args.Handled = true;
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnMiddleArrowDrop(object sender, DragEventArgs args)
        {
            try
            {
                InsertionMarker arrow = (InsertionMarker)sender;
                RunSplitAreaDropCheck(arrow, args);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// When a drag leaves a zone, the zone drops back to available rather than normal because
        /// the drag may still be over the canvas; the normal state returns after DoDragDrop ends or
        /// when the pointer moves above the content.
        /// </summary>
        private void OnArrowDragLeave(object sender, DragEventArgs args)
        {
            try
            {
                args.Handled = true;
                if (!IsRecognizedFilterDataType(args))
                {
                    return;
                }
                ((GroupDropZone)sender).MarkAsAvailable();
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Maps the pointer over a token control to a marker and runs the shared marker check.
        /// </summary>
        private void OnUserControlDragOver(object sender, DragEventArgs args)
        {
            try
            {
                TokenControl uc = (TokenControl)sender;
                InsertionMarker arrow = GetSplitAreaForConditionItem(uc, args);
                RunSplitAreaDragOverCheck(arrow, args);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnUserControlDragEnter(object sender, DragEventArgs args)
        {
            this.scroll.StartScrolling();
        }

        private void OnUserControlDragLeave(object sender, DragEventArgs args)
        {
            try
            {
                if (lastarrow != null)
                {
                    lastarrow.SetHighlight(false);
                    lastarrow = null;
                }
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// A drop on a token control is resolved to the same marker the drag-over highlighted and
        /// handled as a drop on it.
        /// </summary>
        private void OnUserControlDrop(object sender, DragEventArgs args)
        {
            try
            {
                TokenControl uc = (TokenControl)sender;
                InsertionMarker arrow = GetSplitAreaForConditionItem(uc, args);
                RunSplitAreaDropCheck(arrow, args);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        private void OnGroupDragEnter(object sender, DragEventArgs args)
        {
            this.scroll.StartScrolling();
        }

        /// <summary>
        /// A drop on a group bar is resolved through the group's halves, like its drag-over.
        /// </summary>
        private void OnGroupDrop(object sender, DragEventArgs args)
        {
            try
            {
                GroupControl uc = (GroupControl)sender;
                InsertionMarker arrow = GetSplitAreaForGroup(uc, args);
                RunSplitAreaDropCheck(arrow, args);
            } catch (Exception ex) { RaiseError(ex, null); }
        }

        /// <summary>
        /// Looks up the marker for (item, onitem), returning null when none was drawn, for example
        /// for a token root.
        /// </summary>
        private InsertionMarker GetSplitAreaForToken(ConditionTreeItem item, bool onitem)
        {
            Tuple<ConditionTreeItem, bool> tuple = new Tuple<ConditionTreeItem, bool>(item, onitem);
            if (this.links.ContainsKey(tuple))
            {
                return this.links[tuple];
            }
            return null;
        }

        /// <summary>
        /// Lower half of a token: the marker just after it. Upper half: the marker just before it,
        /// which is the group's top marker for the first child and otherwise the marker after the
        /// previous sibling. Example: in (a, b), the upper half of b gives the marker after a.
        /// </summary>
        private InsertionMarker GetSplitAreaForConditionItem(TokenControl sender, DragEventArgs args)
        {
            ConditionToken token = sender.GetToken();
            Point pos = args.GetPosition(sender);
            if (pos.Y > sender.ActualHeight / 2)
            {
                return GetSplitAreaForToken(token, true);
            }
            if (token.ParentGroup == null)
            {
                return null;
            }
            if (GetConditionTree().IsFirst(token, token.ParentGroup))
            {
                return GetSplitAreaForToken(token.ParentGroup, false);
            }
            ConditionTreeItem previousItemInGroup = GetConditionTree().GetPreviousTo(token);
            if (previousItemInGroup != null)
            {
                return GetSplitAreaForToken(previousItemInGroup, true);
            }
            return null;
        }

        /// <summary>
        /// Lower half of a group bar: the marker after its last item, at the bottom of its
        /// interior. Upper half: the group's top marker.
        /// </summary>
        private InsertionMarker GetSplitAreaForGroup(GroupControl sender, DragEventArgs args)
        {
            ConditionGroup group = sender.GetGroup();
            Point pos = args.GetPosition(sender);
            if (pos.Y > sender.ActualHeight / 2)
            {
                ConditionTreeItem i = group.Items.Last();
                return GetSplitAreaForToken(i, true);
            }
            return GetSplitAreaForToken(group, false);
        }

        /// <summary>
        /// Accepts columns dragged in the "fieldColumns" format, or tokens and groups dragged
        /// inside this control.
        /// </summary>
        private bool IsRecognizedFilterDataType(DragEventArgs args)
        {
            return args.Data.GetDataPresent("fieldColumns") || args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup));
        }

        /// <summary>
        /// Highlights the drop zones while a recognized drag moves over a non-empty tree. While the
        /// vertical scroll bar is shown, it only scrolls for the drag.
        /// </summary>
        private void RunCanvasDragOverCheck(DragEventArgs args)
        {
            if (!IsRecognizedFilterDataType(args))
            {
                return;
            }
            if (GetConditionTree().Root == null)
            {
                return;
            }
            if (this.scroll.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                this.scroll.ScrollForDrag(args);
                return;
            }
            // Zones react only when at least 30 units are free below the content: above
            // bottomheight both return to normal, and below it any normal zone becomes available
            // while a target zone keeps its state.
            if (this.canvas.ActualHeight - bottomheight >= 30 && this.arrowleft != null && this.arrowright != null)
            {
                if (!(args.GetPosition(this.canvas).Y >= bottomheight))
                {
                    this.arrowleft.MarkAsNormal();
                    this.arrowright.MarkAsNormal();
                    return;
                }
                if (this.arrowleft.IsNormal())
                {
                    this.arrowleft.MarkAsAvailable();
                }
                if (this.arrowright.IsNormal())
                {
                    this.arrowright.MarkAsAvailable();
                }
            }
        }

        /// <summary>
        /// Replaces the list of external drop targets and enables AllowDrop on each one; their
        /// handlers are attached later by SetDrags.
        /// </summary>
        public void RegisterDragTargets(Control[] controls)
        {
            this.drags.Clear();
            foreach (Control control in controls)
            {
                control.AllowDrop = true;
                this.drags.Add(control);
            }
        }

        /// <summary>
        /// SetDrags and RemoveDrags are paired around each DoDragDrop; they use the same method
        /// references, so -= detaches exactly what += attached.
        /// </summary>
        private void SetDrags()
        {
            foreach (Control control in this.drags)
            {
                control.DragOver += OnDragOverCallback;
                control.Drop += OnDropCallback;
            }
        }

        private void RemoveDrags()
        {
            foreach (Control control in this.drags)
            {
                control.DragOver -= OnDragOverCallback;
                control.Drop -= OnDropCallback;
            }
        }

        /// <summary>
        /// External targets accept only tokens and groups dragged from this control, as a move;
        /// column drags get no effect here.
        /// </summary>
        private void OnDragOverCallback(object sender, DragEventArgs args)
        {
            try
            {
                if (args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup)))
                {
                    args.Effects = DragDropEffects.Move;
                    args.Handled = true;
                }
            } catch (Exception e) { RaiseError(e, null); }
        }

        public bool CanUndo()
        {
            return this.editTracker.CanUndo();
        }

        /// <summary>
        /// Restores the previous snapshot, then redraws and notifies listeners just like a normal
        /// edit.
        /// </summary>
        public void Undo()
        {
            this.editTracker.Undo();
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        public bool CanRedo()
        {
            return this.editTracker.CanRedo();
        }

        public void Redo()
        {
            this.editTracker.Redo();
            Redraw();
            RaiseConditionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The null-conditional invoke makes raising safe when nothing is subscribed; the other
        /// Raise methods work the same way.
        /// </summary>
        protected void RaiseSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected void RaiseConditionsChanged(EventArgs e)
        {
            ConditionsChanged?.Invoke(this, e);
        }

        protected void RaiseDragCompleted(EventArgs e)
        {
            DragCompleted?.Invoke(this, e);
        }

        protected void RaiseError(ErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the exception and optional message into ErrorEventArgs for the ErrorOccurred
        /// listeners.
        /// </summary>
        protected void RaiseError(Exception e, string message)
        {
            RaiseError(new ErrorEventArgs(e, message));
        }
    }
}
