/*
 * Provides a WPF canvas editor for a tree of conditions, where tokens and AND/OR groups are laid
 * out top to bottom and can be added, removed, grouped, negated, annotated and rearranged by drag
 * and drop. Each edit follows one path: the ConditionTree model is changed, history.fhb is usually
 * called first, then RebuildCanvas clears the canvas and lays the tree out again, and OnModified
 * notifies listeners. Layout reuses item controls cached in itemControls, so their event handlers
 * are attached only once. It also rebuilds the insertion slots and the two AND/OR drop zones,
 * which the drag handlers use to decide where a dropped column, token or group goes. The host
 * supplies the tree, the context menus and the loader and action delegates through the Get/Set
 * pairs.
 */
namespace Views {
	using Morph.CSContracts;
	using Morph.CSContracts.Conditions;
	using Morph.CSContracts.Util;
	using Morph.DataDrivers;
	using Morph.FSContracts;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.Xml.Linq;

    internal sealed class ConditionTreeEditor : System.Windows.Controls.UserControl
    {
		/// <summary>
		/// Holds the canvas; kvp, kvq and kvr are called on it around drags and mouse presses, and
		/// its scroll info is invalidated after each rebuild.
		/// </summary>
		private ScrollContainer scrollContainer;
		private PositionedCanvas canvas;
		/// <summary>
		/// Drop targets built by the last layout, keyed by item and an isBeneath flag. False marks
		/// the slot at the top inside a group; true marks the slot below a token or below a
		/// non-root group. The map is cleared and refilled by RebuildCanvas.
		/// </summary>
		private Dictionary<Tuple<ConditionTreeItem, bool>, InsertionSlot> slots = new Dictionary<Tuple<ConditionTreeItem, bool>, InsertionSlot>();
		private ConditionTree tree;
		/// <summary>
		/// Maps each tree item to its TokenControl or GroupControl, so a rebuild reuses controls
		/// instead of creating them again. Entries are removed when items are deleted, and the
		/// whole map is reset when the tree is reset.
		/// </summary>
		private Dictionary<ConditionTreeItem, object> itemControls = new Dictionary<ConditionTreeItem, object>();
		private ContextMenu groupContextMenu;
		private ContextMenu tokenContextMenu;
		private ContextMenu canvasContextMenu;
		private Func<string, Task<Dataset>> datasetLoader;
		private Action refreshAction;
		private Func<string, string, Task<Dataset>> scopedDatasetLoader;
		private Action commitAction;
		/// <summary>
		/// Last column definitions passed to ApplyColumnDefinitions, kept so that a pasted tree can
		/// have the same definitions applied to it.
		/// </summary>
		private Dictionary<Tuple<string, bool>, ConditionColumn> columnDefinitions;
		private List<Control> dropTargets = new List<Control>();
		private EditHistory history;
		private ConditionTreeItem selectedItem;
		/// <summary>
		/// Bottom y of the laid-out tree from the last RebuildCanvas. Drop zones are placed 15
		/// below it, and drag code uses it to tell the tree area from the zone area.
		/// </summary>
		private double treeHeight;
		/// <summary>
		/// The slot currently lit during a drag, so that it can be unlit when the pointer moves to
		/// another slot or leaves a token or group.
		/// </summary>
		private InsertionSlot highlightedSlot;
		private GroupDropZone andDropZone;
		private GroupDropZone orDropZone;

		/// <summary>
		/// Builds the canvas inside a scroll container and wires the canvas drag, key, mouse and
		/// size handlers. Its Rendered handler draws a centred message when a tree is set but has
		/// no root. The canvas background brush comes from a resource, and that brush is later
		/// given to slots and drop zones so they blend in.
		/// </summary>
		public ConditionTreeEditor()
		{
			canvas = new PositionedCanvas() {
				AllowDrop = true,
				Focusable = false,
				FocusVisualStyle = null,
				Background = (Brush)FindResource(StringTable.fsk(-891080082))
			};
			canvas.PreviewDragOver += new DragEventHandler(OnCanvasPreviewDragOver);
			canvas.DragOver += new DragEventHandler(OnCanvasDragOver);
			canvas.Drop += new DragEventHandler(OnCanvasDrop);
			canvas.PreviewKeyDown += new KeyEventHandler(OnCanvasKeyDown);
			canvas.MouseDown += new MouseButtonEventHandler(OnCanvasMouseDown);
			canvas.PreviewMouseDown += new MouseButtonEventHandler(OnCanvasPreviewMouseDown);
			canvas.PreviewMouseUp += new MouseButtonEventHandler(OnCanvasPreviewMouseUp);
			canvas.DragEnter += (sender, args) => {
				scrollContainer.kvp();
			};
			canvas.DragLeave += new DragEventHandler(OnCanvasDragLeave);
			canvas.SizeChanged += new SizeChangedEventHandler(OnCanvasSizeChanged);
			canvas.Rendered += (sender, args) => {
				try
				{
					DrawingContext dc = (DrawingContext) args.eah();
					// The message is drawn only for an existing tree with a null root. It is
					// wrapped to the canvas size minus a 10-unit margin on each side and centred
					// vertically, at y = (ActualHeight - text height) / 2.
					if (GetTree() != null && GetTree().Root == null)
					{
						FormattedText ft = ItemNavigator.ehw(StringTable.fsk(-891083882), FontFamily.ToString(), FontSize, false, canvas.ActualWidth - 20, canvas.ActualHeight - 20, TextAlignment.Center, (Brush)FindResource(StringTable.fsk(-891084216)));
						dc.DrawText(ft, new Point(10, (canvas.ActualHeight - ft.Height) / 2));
					}
				}
				catch (Exception ex)
				{
					RaiseError(ex, null);
				}
			};

			scrollContainer = new ScrollContainer() {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Focusable = false,
				Content = canvas
			};
			Content = scrollContainer;
			scrollContainer.kvo();
			history = new EditHistory(this);
		}

		public ConditionTree GetTree()
		{
			return tree;
		}

		public void SetTree(ConditionTree value)
		{
			tree = value;
		}

		public ContextMenu GetGroupContextMenu()
		{
			return groupContextMenu;
		}

		public void SetGroupContextMenu(ContextMenu value)
		{
			groupContextMenu = value;
		}

		public ContextMenu GetTokenContextMenu()
		{
			return tokenContextMenu;
		}

		public void SetTokenContextMenu(ContextMenu value)
		{
			tokenContextMenu = value;
		}

		public ContextMenu GetCanvasContextMenu()
		{
			return canvasContextMenu;
		}

		public void SetCanvasContextMenu(ContextMenu value)
		{
			canvasContextMenu = value;
		}

		public Func<string, Task<Dataset>> GetDatasetLoader()
		{
			return datasetLoader;
		}

		public void SetDatasetLoader(Func<string, Task<Dataset>> value)
		{
			datasetLoader = value;
		}

		public Action GetRefreshAction()
		{
			return refreshAction;
		}

		public void SetRefreshAction(Action value)
		{
			refreshAction = value;
		}

		public Func<string, string, Task<Dataset>> GetScopedDatasetLoader()
		{
			return scopedDatasetLoader;
		}

		public void SetScopedDatasetLoader(Func<string, string, Task<Dataset>> value)
		{
			scopedDatasetLoader = value;
		}

		public Action GetCommitAction()
		{
			return commitAction;
		}

		public void SetCommitAction(Action value)
		{
			commitAction = value;
		}

		/// <summary>
		/// Only token controls are returned; group controls, labels, slots and drop zones on the
		/// canvas are skipped.
		/// </summary>
		private IEnumerable<TokenControl> GetTokenControls()
		{
			return canvas.Children.OfType<TokenControl>();
		}

		/// <summary>
		/// Calls fnq on every token control and compares the fmu list joined with the same
		/// delimiter before and after the call. Once one control differs, the comparison is skipped
		/// but fnq is still called for the rest. A single full rebuild follows only if at least one
		/// list changed.
		/// </summary>
		public void RebuildIfLayoutChanged()
		{
			bool flag = false;
			foreach (TokenControl tokenControl in GetTokenControls())
			{
				string old = tokenControl.fmu().ToDelimitedString(StringTable.fsk(-891079366));
				tokenControl.fnq();
				if (!flag)
				{
					flag = (old != tokenControl.fmu().ToDelimitedString(StringTable.fsk(-891079366)));
				}
			}
			if (flag)
			{
				RebuildCanvas();
			}
		}

		/// <summary>
		/// True for an empty canvas too, because All over no token controls returns true.
		/// </summary>
		public bool AllTokenListsEmpty()
		{
			return GetTokenControls().All((TokenControl control) => control.fmu().IsListNullOrEmpty());
		}

		/// <summary>
		/// Copies the type, native type and missing flag from the matching definition into each
		/// token's column, with the key built from column name plus expression flag. A token
		/// without a match is marked missing with Unknown type and empty strings. Nothing happens
		/// and nothing is stored when either the columns or the tree is null.
		/// </summary>
		public void ApplyColumnDefinitions(Dictionary<Tuple<string, bool>, ConditionColumn> columns)
		{
			if (columns == null || GetTree() == null)
			{
				return;
			}
			columnDefinitions = columns;
			foreach (ConditionToken token in GetTree().GetAllTokens())
			{
				Tuple<string, bool> key = new Tuple<string, bool>(token.Column.Name, token.Column.IsExpression);
				if (columns.ContainsKey(key))
				{
					ConditionColumn definition = columns[key];
					token.Column.Type = definition.Type;
					token.Column.NativeType = definition.NativeType;
					token.Column.IsMissing = definition.IsMissing;
					// The expression text is copied only when the definition is an expression;
					// other matched columns keep whatever expression they had.
					if (definition.IsExpression)
					{
						token.Column.Expression = definition.Expression;
					}
				}
				else
				{
					token.Column.Type = DbColumnType.Unknown;
					token.Column.NativeType = string.Empty;
					token.Column.IsMissing = true;
					token.Column.Expression = string.Empty;
				}
				// Lets the token's condition react to the new column type before its control is
				// refreshed.
				if (token.Condition != null)
				{
					token.Condition.HandleColumnChange();
				}
				// Only tokens that already have a control are refreshed here; tokens laid out
				// later get fresh controls during the next rebuild.
				if (itemControls.ContainsKey(token))
				{
					TokenControl tokenControl = (TokenControl) itemControls[token];
					tokenControl.fnl();
					tokenControl.fnm();
					tokenControl.fnp();
				}
			}
		}

		/// <summary>
		/// Renames the expression in the model and rebuilds at once, without a history.fhb call or
		/// a Modified event.
		/// </summary>
		public void RenameColumnExpression(string oldName, string newName)
		{
			if (GetTree() != null)
			{
				GetTree().RenameExpression(oldName, newName);
				RebuildCanvas();
			}
		}

		private void OnCanvasKeyDown(object sender, KeyEventArgs args)
		{
			try
			{
				// Delete is ignored while a TextBox has keyboard focus, so pressing Delete while
				// editing text inside a token does not remove the selected item.
				if (args.Key == Key.Delete && !(Keyboard.FocusedElement is TextBox))
				{
					DeleteSelected();
					args.Handled = true;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCanvasMouseDown(object sender, MouseButtonEventArgs args)
		{
			try
			{
				// A right press opens the canvas menu when one is set; any other press on empty
				// canvas clears the selection. The event is marked handled in both cases.
				if (args.RightButton == MouseButtonState.Pressed && GetCanvasContextMenu() != null)
				{
					GetCanvasContextMenu().IsOpen = true;
				}
				else
				{
					ClearSelection();
					RebuildIfLayoutChanged();
				}
				args.Handled = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCanvasPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			try
			{
				if (args.LeftButton == MouseButtonState.Pressed)
				{
					scrollContainer.kvp();
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCanvasPreviewMouseUp(object sender, MouseButtonEventArgs args)
		{
			try
			{
				if (args.ChangedButton == MouseButton.Left)
				{
					scrollContainer.kvq();
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// Makes the token the only selected item by clearing IsSelected on every other token and
		/// on all groups, then raises SelectionChanged.
		/// </summary>
		private void OnTokenSelected(object sender, EventArgs args)
		{
			try
			{
				TokenControl control = (TokenControl)sender;
				SetSelectedItem(control.fnj());
				foreach (TokenControl tokenControl in canvas.Children.OfType<TokenControl>().Except(new TokenControl[]{control}))
				{
					tokenControl.IsSelected = false;
				}
				foreach (GroupControl groupControl in canvas.Children.OfType<GroupControl>())
				{
					groupControl.IsSelected = false;
				}
				RebuildIfLayoutChanged();
				OnSelectionChanged(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnTokenEditing(object sender, EventArgs args)
		{
			try
			{
				history.fhb();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnTokenDismissed(object sender, EventArgs args)
		{
			OnDismissed(args);
		}

		private void OnGroupSelected(object sender, EventArgs args)
		{
			try
			{
				GroupControl control = (GroupControl)sender;
				SetSelectedItem(control.aze());
				foreach (TokenControl tokenControl in canvas.Children.OfType<TokenControl>())
				{
					tokenControl.IsSelected = false;
				}
				foreach (GroupControl groupControl in canvas.Children.OfType<GroupControl>().Except(new GroupControl[]{control}))
				{
					groupControl.IsSelected = false;
				}
				RebuildIfLayoutChanged();
				OnSelectionChanged(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// Clears the selected item and the IsSelected flag on all token and group controls, then
		/// checks for layout changes and raises SelectionChanged.
		/// </summary>
		public void ClearSelection()
		{
			SetSelectedItem(null);
			foreach (TokenControl tokenControl in canvas.Children.OfType<TokenControl>())
			{
				tokenControl.IsSelected = false;
			}
			foreach (GroupControl groupControl in canvas.Children.OfType<GroupControl>())
			{
				groupControl.IsSelected = false;
			}
			RebuildIfLayoutChanged();
			OnSelectionChanged(EventArgs.Empty);
		}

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
			return selectedItem;
		}

		public void SetSelectedItem(ConditionTreeItem item)
		{
			selectedItem = item;
		}

		/// <summary>
		/// The target group is the selected group or, failing that, the selected token's parent.
		/// The dialog may replace it through ref and also returns the column and a group type.
		/// </summary>
		public void AddColumns(List<ConditionColumn> columns)
		{
			ConditionGroup cg = GetSelectedGroup();
			if (cg == null && GetSelectedToken() != null)
			{
				cg = GetSelectedToken().ParentGroup;
			}
			ConditionColumn column;
			ConditionGroupType groupType;
			if (ColumnInsertDialog.gqu(columns, out column, GetTree(), ref cg, out groupType, this.FindParentByType<Window>()))
			{
				try
				{
					history.fhb();
					// With no target group, an empty tree gets the column as its root token.
					// Otherwise the old root is wrapped in a new group of the chosen type and the
					// token is appended after it.
					if (cg == null)
					{
						if (GetTree().Root == null)
						{
							GetTree().Root = new ConditionToken(column);
						}
						else
						{
							ConditionGroup cg2 = new ConditionGroup(groupType);
							cg2.AddItem(GetTree().Root);
							GetTree().Root = cg2;
							AddColumnToken(cg2, column, -1);
						}
					}
					else
					{
						AddColumnToken(cg, column, -1);
					}
					RebuildCanvas();
					OnModified(EventArgs.Empty);
				}
				catch (Exception ex)
				{
					// Errors from the edit are shown in a dialog rather than raised through
					// ErrorRaised.
					DialogService.ShowError(ex.Message, null);
				}
			}
		}

		/// <summary>
		/// Appends a token with an IN condition over the given values. An empty tree takes it as
		/// root. A root token or OR root is wrapped with the token in a new AND group, and an AND
		/// root gets the token appended. For example, root (A OR B) becomes ((A OR B) AND new).
		/// </summary>
		public void AddInCondition(ConditionColumn column, CellSet values)
		{
			history.fhb();
			ConditionToken ct = new ConditionToken(column, new ConditionIn() {
				Values = values
			});
			if (GetTree().Root == null)
			{
				GetTree().Root = ct;
			}
			else if (GetTree().RootToken != null || GetTree().RootGroup.Type == ConditionGroupType.OR)
			{
				ConditionGroup cg = new ConditionGroup(ConditionGroupType.AND);
				cg.AddItem(GetTree().Root);
				cg.AddItem(ct);
				GetTree().Root = cg;
			}
			else
			{
				GetTree().RootGroup.AddItem(ct);
			}
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		/// <summary>
		/// Does nothing when a root already exists, so a column dropped on the canvas only starts a
		/// new tree.
		/// </summary>
		public void SetRootFromColumn(ConditionColumn column)
		{
			if (GetTree().Root != null)
			{
				return;
			}
			history.fhb();
			GetTree().Root = new ConditionToken(column);
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public void SetRootToken(ConditionToken token)
		{
			if (GetTree().Root != null)
			{
				return;
			}
			history.fhb();
			GetTree().Root = token;
            RebuildCanvas();
            OnModified(EventArgs.Empty);
        }

		/// <summary>
		/// A loc of -1 appends; any other value inserts at that index. A null group or column is
		/// ignored.
		/// </summary>
		private void AddColumnToken(ConditionGroup group, ConditionColumn column, int loc)
		{
			if (group == null || column == null)
			{
				return;
			}
			if (loc == -1)
			{
				group.AddToken(column);
			}
			else
			{
				group.InsertToken(loc, column);
			}
		}

		private void AddTreeItem(ConditionGroup group, ConditionTreeItem item, int loc)
		{
			if (group == null || item == null)
			{
				return;
			}
			if (loc == -1)
			{
				group.AddItem(item);
			}
			else
			{
				group.InsertItem(loc, item);
			}
		}

		public bool HasConditions()
		{
			return GetTree() != null && GetTree().Root != null;
		}

		/// <summary>
		/// Replaces the tree with an empty one and drops all cached controls, so none from the old
		/// tree are reused.
		/// </summary>
		public void ResetTree()
		{
			history.fhb();
			SetTree(new ConditionTree());
			itemControls = new Dictionary<ConditionTreeItem, object>();
			ClearSelection();
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public bool HasParentGroup()
		{
			return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
		}

		public bool IsInGroup()
		{
			return GetSelectedItem() != null && GetSelectedItem().ParentGroup != null;
		}

		public bool HasSelection()
		{
			return GetSelectedItem() != null;
		}

		/// <summary>
		/// Removes the cached controls of a group and, recursively, of every token and subgroup
		/// beneath it.
		/// </summary>
		private void ForgetGroupControls(ConditionGroup group)
		{
			itemControls.Remove(group);
			foreach (ConditionTreeItem child in group.Items)
			{
				if (child is ConditionToken)
				{
					itemControls.Remove(child);
				}
				else
				{
					ForgetGroupControls((ConditionGroup)child);
				}
			}
		}

		/// <summary>
		/// Removes an item and collapses any group left with a single child, folding the group's
		/// negation into that child. Removing the root empties the tree. Selection is cleared, and
		/// the canvas is rebuilt, in every case that reaches the end.
		/// </summary>
		public void RemoveTreeItem(ConditionTreeItem item)
		{
			if (item == null)
			{
				return;
			}
			history.fhb();
			if (GetTree().Root == item)
			{
				GetTree().Root = null;
				itemControls.Clear();
			}
			else if (item.ParentGroup == GetTree().RootGroup)
			{
				// Child of the root group: once one item is left, it becomes the root itself. For
				// example, NOT(A AND B) minus B gives A with its negation toggled, so the root is
				// NOT A.
				GetTree().RootGroup.Remove(item);
				if (GetTree().RootGroup.Items.Count == 1)
				{
					ConditionTreeItem cond = GetTree().RootGroup.Items.First();
					if (cond.ParentGroup.IsNegated)
					{
						cond.IsNegated = !cond.IsNegated;
					}
					cond.ParentGroup = null;
					GetTree().Root = cond;
				}
				if (item is ConditionToken)
				{
					itemControls.Remove(item);
				}
				else
				{
					ForgetGroupControls((ConditionGroup)item);
				}
			}
			else
			{
				// Deeper item: if its parent group is left with one item, that item takes the
				// group's place at the same index in the grandparent, again with the group's
				// negation folded in.
				ConditionGroup cg = item.ParentGroup;
				cg.Remove(item);
				if (cg.Items.Count == 1)
				{
					ConditionGroup cg2 = cg.ParentGroup;
					ConditionTreeItem newItem = cg.Items.First();
					if (cg.IsNegated)
					{
						newItem.IsNegated = !newItem.IsNegated;
					}
					int loc = cg2.Items.IndexOf(cg);
					cg2.Remove(cg);
					cg2.InsertItem(loc, newItem);
				}
			}
			ClearSelection();
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public void DeleteSelected()
		{
			RemoveTreeItem(GetSelectedItem());
		}

		public bool HasSelectedItem()
		{
			return GetSelectedItem() != null;
		}

		public void ToggleNegation()
		{
			if (HasSelectedItem())
			{
				history.fhb();
				GetSelectedItem().IsNegated = !GetSelectedItem().IsNegated;
				RebuildCanvas();
				OnModified(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Needs a group, or a selected token's parent group, with more than two items, because
		/// WrapItemsInGroup rejects fewer than two items and rejects wrapping all of a group's
		/// items.
		/// </summary>
		public bool CanGroupSelected()
		{
			ConditionGroup cg = GetSelectedGroup();
			if (cg == null && GetSelectedToken() != null)
			{
				cg = GetSelectedToken().ParentGroup;
			}
			if (cg == null)
			{
				return false;
			}
			return cg.Items.Count > 2;
		}

		public void GroupSelectedItems()
		{
			if (!CanGroupSelected())
			{
				return;
			}
			ConditionGroup g = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
			// A selected token is pre-chosen in the dialog; a selected group starts with an empty
			// choice. The dialog fills itemsToGroup and the group type.
			List<ConditionTreeItem> itemsToGroup = GetSelectedToken() == null ? new List<ConditionTreeItem>() : new List<ConditionTreeItem>() { GetSelectedToken() };
			ConditionGroupType groupType;
			if (ConditionGroupDialog2.SelectConditions(g, ref itemsToGroup, out groupType, this.FindParentByType<Window>()))
			{
				try
				{
					WrapItemsInGroup(groupType, itemsToGroup);
				}
				catch (Exception ex)
				{
					DialogService.ShowError(ex.Message, null);
				}
			}
		}

		/// <summary>
		/// Moves the given items out of their common parent into a new group of the given type,
		/// then appends that group to the parent. It throws when there are fewer than two items,
		/// when the items have different parents, or when they make up the whole parent.
		/// history.fhb runs only after these checks pass.
		/// </summary>
		public void WrapItemsInGroup(ConditionGroupType groupType, List<ConditionTreeItem> items)
		{
			if (items == null || items.Count < 2)
			{
				throw new Exception(StringTable.fsk(-891083714));
			}
			ConditionGroup g = new ConditionGroup(groupType);
			ConditionGroup pg = items[0].ParentGroup;
			if (!items.All((item) => item.ParentGroup == pg))
			{
				throw new Exception(StringTable.fsk(-891083526));
			}
			if (items.Count == pg.Items.Count)
			{
				throw new Exception(StringTable.fsk(-891083601));
			}
			history.fhb();
			pg.Remove(items);
			g.AddItems(items);
			// The new group is appended, so it ends up at the end of the parent's items rather
			// than where the wrapped items were.
			pg.AddGroup(g);
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public bool CanUngroupSelected()
		{
			if (GetSelectedGroup() != null)
			{
				return GetSelectedGroup() != GetTree().Root;
			}
			return GetSelectedToken() != null && GetSelectedToken().ParentGroup != null && GetSelectedToken().ParentGroup != GetTree().Root;
		}

		/// <summary>
		/// Puts the group's children back into its parent at the group's old index, keeping their
		/// order. A selected token means its parent group is the one dissolved.
		/// </summary>
		public void UngroupSelected()
		{
			if (!CanUngroupSelected())
			{
				return;
			}
			history.fhb();
			ConditionGroup g = GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedToken().ParentGroup;
			ConditionGroup pg = g.ParentGroup;
			int loc = pg.Items.IndexOf(g);
			// The list reference is taken before the group is removed from its parent and is then
			// inserted in its place.
			List<ConditionTreeItem> items = g.Items;
			pg.Remove(g);
			pg.InsertItems(loc, items);
			if (GetSelectedItem() == g)
			{
				SetSelectedItem(null);
			}
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		/// <summary>
		/// Moves the selected item into the group chosen by the dialog. When the dialog leaves the
		/// group null, a new group of the chosen type holding the item and the old root becomes the
		/// root. FlattenRoot then collapses any group left with one child.
		/// </summary>
		public void WrapSelectedInNewGroup()
		{
			ConditionGroup pg = GetSelectedGroup();
			if (pg == null && GetSelectedToken() != null)
			{
				pg = GetSelectedToken().ParentGroup;
			}
			ConditionGroupType groupType;
			if (ConditionGroupDialog.ShowGroupDialog(GetTree(), ref pg, out groupType, this.FindParentByType<Window>()))
			{
				try
				{
					history.fhb();
					if (pg == null)
					{
						ConditionTreeItem oldRoot = GetTree().Root;
						GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
						ConditionGroup g = new ConditionGroup(groupType);
						g.AddItem(GetSelectedItem());
						g.AddItem(oldRoot);
						GetTree().Root = g;
					}
					else
					{
						GetSelectedItem().ParentGroup.Remove(GetSelectedItem());
						pg.AddItem(GetSelectedItem());
					}
					FlattenRoot();
					RebuildCanvas();
					OnModified(EventArgs.Empty);
				}
				catch (Exception ex)
				{
					DialogService.ShowError(ex.Message, null);
				}
			}
		}

		public bool HasSelectedGroup()
		{
			return GetSelectedGroup() != null;
		}

		public void ToggleSelectedGroupType()
		{
			ToggleGroupType(GetSelectedGroup());
		}

		/// <summary>
		/// Flips the group type between AND and OR; a null group is ignored.
		/// </summary>
		public void ToggleGroupType(ConditionGroup group)
		{
			if (group == null)
			{
				return;
			}
			history.fhb();
			group.Type = group.Type == ConditionGroupType.AND ? ConditionGroupType.OR : ConditionGroupType.AND;
			OnModified(EventArgs.Empty);
			RebuildCanvas();
		}

		/// <summary>
		/// The dialog edits a copy of the note. Nothing is recorded or raised unless the text
		/// differs from the old note, and the stored value is trimmed.
		/// </summary>
		public void EditNote()
		{
			if (GetSelectedItem() == null)
			{
				return;
			}
			string old = GetSelectedItem().Note;
			string note = GetSelectedItem().Note;
			if (InputDialog.jyl(ref note, StringTable.fsk(-891083931), 1000, false, true, null, this.FindParentByType<Window>()))
			{
				if (note != old)
				{
					history.fhb();
					GetSelectedItem().Note = note.Trim();
					OnModified(EventArgs.Empty);
					RebuildCanvas();
				}
			}
		}

		/// <summary>
		/// Adds an equals token for the value, negated when add is false. The token is always
		/// joined with AND: an AND root gets it appended, an OR root is wrapped in a new AND group,
		/// and a root token is paired with it in a new AND group.
		/// </summary>
		public void AddEqualsCondition(ConditionColumn column, string value, bool add)
		{
			history.fhb();
			ConditionEquals ce = new ConditionEquals();
			ce.Value.Value = value;
			ConditionToken ct = new ConditionToken(column, ce);
			if (!add)
			{
				ct.IsNegated = true;
			}
			if (GetTree().Root == null)
			{
				GetTree().Root = ct;
			}
			else
			{
				ConditionGroup cond = null;
				if (GetTree().Root is ConditionGroup)
				{
					ConditionGroup cond2 = GetTree().RootGroup;
					if (cond2.Type == ConditionGroupType.AND)
					{
						cond = cond2;
					}
					else
					{
						cond = new ConditionGroup(ConditionGroupType.AND);
						cond.AddGroup(cond2);
						GetTree().Root = cond;
					}
				}
				else
				{
					cond = new ConditionGroup(ConditionGroupType.AND);
					cond.AddItem(GetTree().Root);
					GetTree().Root = cond;
				}
				cond.AddToken(ct);
			}
			RebuildCanvas();
			OnModified(EventArgs.Empty);

		}

		public bool HasRootItem()
		{
			return GetTree() != null && GetTree().Root != null;
		}

		/// <summary>
		/// Saves the tree to XML and puts the text on the clipboard under the same StringTable
		/// format entry that ClipboardHasTree and PasteTreeFromClipboard look for. Failures are
		/// logged and shown in a dialog.
		/// </summary>
		public void CopyTreeToClipboard()
		{
			if (!HasRootItem())
			{
				return;
			}
			try
			{
				XDocument doc = new XDocument();
				doc.Add(GetTree().Save(StringTable.fsk(-891083916)));
				string output = doc.ToString();
				CellFormatter.byx(StringTable.fsk(-891083968), output);
			}
			catch (Exception ex)
			{
				ActionLogger.abf(ex, StringTable.fsk(-891083990));
				DialogService.ShowError(StringTable.fsk(-891083977) + ex.Message, null);
			}
		}

		public bool ClipboardHasTree()
		{
			return Clipboard.ContainsData(StringTable.fsk(-891083968));
		}

		public void PasteTreeFromClipboard()
		{
			if (!ClipboardHasTree())
			{
				return;
			}
			try
			{
				// When the tree already has a root, the user must confirm in a dialog before it is
				// replaced.
				if (GetTree() != null && GetTree().Root != null)
				{
					if (!DialogService.yd(StringTable.fsk(-891084011), null))
					{
						return;
					}
				}
				history.fhb();
				// The XML root element is read into a fresh tree, which replaces the current one
				// entirely.
				XElement elem = XDocument.Parse(Clipboard.GetData(StringTable.fsk(-891083968)).ToString()).Root;
				ConditionTree newTree = new ConditionTree();
				newTree.Read(elem);
				SetTree(newTree);
				ClearSelection();
				// Reapplies the stored column definitions so the pasted tokens get current types
				// and missing flags; nothing is applied if no definitions were ever stored.
				ApplyColumnDefinitions(columnDefinitions);
				RebuildCanvas();
				OnModified(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				ActionLogger.abf(ex, StringTable.fsk(-891083810));
				DialogService.ShowError(StringTable.fsk(-891083868) + ex.Message, null);
			}
		}

		/// <summary>
		/// Collapses every group in the tree that has exactly one child. Only runs when the root is
		/// a group.
		/// </summary>
		public void FlattenRoot()
		{
			if (GetTree().Root is ConditionGroup)
			{
				FlattenGroup(GetTree().RootGroup);
			}
		}

		/// <summary>
		/// A single-child group is replaced by its child, with its negation folded in, either in
		/// its parent or as the tree root. Single-child direct subgroups are lifted into this group
		/// in the same way. Any change restarts the pass on this group; otherwise each subgroup is
		/// flattened recursively.
		/// </summary>
		private void FlattenGroup(ConditionGroup group)
		{
			bool changed = false;
			if (group.Items.Count == 1)
			{
				ConditionTreeItem toRemove = group.Items.First();
				group.Remove(toRemove);
				if (group.IsNegated)
				{
					toRemove.IsNegated = !toRemove.IsNegated;
				}
				if (group.ParentGroup != null)
				{
					ConditionGroup g = group.ParentGroup;
					g.Remove(group);
					// The lifted child is appended, so it moves to the end of the parent's items.
					g.AddItem(toRemove);
				}
				else
				{
					GetTree().Root = toRemove;
				}
				changed = true;
			}
			// Walks backwards so that removing a subgroup does not shift the indexes still to be
			// visited.
			for (int i = group.Items.Count - 1; i >= 0; i--)
			{
				ConditionTreeItem item = group.Items[i];
				if (item is ConditionGroup)
				{
					ConditionGroup cg = (ConditionGroup)item;
					if (cg.Items.Count == 1)
					{
						ConditionTreeItem toRemove = cg.Items.First();
						cg.Remove(toRemove);
						if (cg.IsNegated)
						{
							toRemove.IsNegated = !toRemove.IsNegated;
						}
						group.Remove(cg);
						group.AddItem(toRemove);
						changed = true;
					}
				}
			}
			if (changed)
			{
				FlattenGroup(group);
				return;
			}
			for (int i = group.Items.Count - 1; i >= 0; i--)
			{
				ConditionTreeItem item = group.Items[i];
				if (item is ConditionGroup)
				{
					FlattenGroup((ConditionGroup)item);
				}
			}
		}

		/// <summary>
		/// Clears the canvas and slots, lays out the tree from x = 20 and y = 15, records the final
		/// y as treeHeight, and then places the drop zones below it. Cached controls in
		/// itemControls are added back rather than recreated.
		/// </summary>
		public void RebuildCanvas()
		{
			canvas.Children.Clear();
			canvas.InvalidateVisual();
			slots.Clear();
			double workingHeight = 15;
			LayoutItem(GetTree().Root, 20, ref workingHeight);
			treeHeight = workingHeight;
			CreateDropZones();
			scrollContainer.InvalidateScrollInfo();
		}

		/// <summary>
		/// Lays out a group as a 40-wide bar whose height spans its children, with children
		/// indented 45 to the right of the bar and 15 apart. The group type is printed between
		/// consecutive children. workingTop advances past everything drawn. For a root group at x
		/// 20 starting at y 15, the children and their slots sit at x 65, and the type labels sit
		/// at x 33.
		/// </summary>
		private void LayoutItem(ConditionTreeItem item, double x, ref double workingTop)
		{
			double left = x;
			if (item is ConditionGroup)
			{
				// A negated group moves 40 right to leave room for the negation label drawn to its
				// left.
				if (item.IsNegated)
				{
					left = left + 40;
				}
				ConditionGroup g = (ConditionGroup)item;
				GroupControl groupControl = null;
				// A reused control only has azh and azg called; a new one gets its context menu
				// and drag handlers attached once, here.
				if (itemControls.ContainsKey(g))
				{
					groupControl = (GroupControl)itemControls[g];
					groupControl.azh();
					groupControl.azg();
				}
				else
				{
					groupControl = new GroupControl(g) {
						ContextMenu = GetGroupContextMenu()
					};
					groupControl.azs(new EventHandler(OnGroupSelected));
					groupControl.azq(new MouseEventHandler(OnGroupDragStart));
					groupControl.DragEnter += (sender, args) => {
						scrollContainer.kvp();
					};
					groupControl.DragLeave += new DragEventHandler(OnGroupDragLeave);
					groupControl.DragOver += (sender, args) => {
						try
						{
							GroupControl control = (GroupControl)sender;
							InsertionSlot slot = FindSlotForGroup(control, args);
							UpdateDropTarget(slot, args);
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					};
					groupControl.Drop += new DragEventHandler(OnGroupDrop);
					itemControls.Add(g, groupControl);
				}
				canvas.Children.Add(groupControl);
				Panel.SetZIndex(groupControl, 1);
				// The bar's x is kept here while workingTop moves on; top2 is the bar's y, raised
				// 6 when the group has a note.
				double top = left;
				double top2 = workingTop;
				if (groupControl.HasNote)
				{
					top2 = top2 - 6;
				}
				double indent = 25;
				// The slot at the top inside the group, used to insert before the first child.
				AddInsertionSlot(g, false, left + 20 + indent, workingTop + groupControl.aza());
				workingTop = workingTop + groupControl.aza();
				for (int i = 0; i <= g.Items.Count - 1; i++)
				{
					ConditionTreeItem child = g.Items[i];
					// Each child is preceded by a 15-unit gap, which is also the height of the
					// type label placed in the gap after it.
					workingTop = workingTop + 15;
					if (child is ConditionToken)
					{
						LayoutToken((ConditionToken)child, left + 20 + indent, ref workingTop).IsSelected = child.IsSelected;
						AddInsertionSlot(child, true, left + 20 + indent, workingTop);
					}
					else if (child is ConditionGroup)
					{
						LayoutItem((ConditionGroup)child, left + 20 + indent, ref workingTop);
					}
					if (i < g.Items.Count - 1)
					{
						TextBlock tb = new TextBlock() {
							Text = g.Type.GetEnumDescription(),
							Height = 15,
							HorizontalAlignment = HorizontalAlignment.Center,
							Width = 25
						};
						canvas.Children.Add(tb);
						Canvas.SetLeft(tb, left + 20 - 7);
						Canvas.SetTop(tb, workingTop);
					}
				}
				// The bottom margin matches the top one: another 15 plus aza.
				workingTop = workingTop + (15 + groupControl.aza());
				Canvas.SetLeft(groupControl, top);
				Canvas.SetTop(groupControl, top2);
				groupControl.Width = 40;
				groupControl.Height = workingTop - top2;
				// The root group gets no slot beneath it, since nothing can be a sibling of the
				// root.
				if (g != GetTree().RootGroup)
				{
					AddInsertionSlot(g, true, left, workingTop);
				}
				if (item.IsNegated)
				{
					TextBlock tb = new TextBlock() {
						Text = StringTable.fsk(-891083900),
						Height = 15
					};
					canvas.Children.Add(tb);
					Canvas.SetLeft(tb, Canvas.GetLeft(groupControl) - 40);
					// Centres the negation label vertically on the group bar.
					double left2 = Canvas.GetTop(groupControl) + groupControl.Height / 2 - tb.Height / 2;
					Canvas.SetTop(tb, left2);
				}
				// Line breaks in the note are replaced before it is shown as a single trimmed grey
				// line to the right of the bar.
				if (!string.IsNullOrEmpty(g.Note))
				{
					TextBlock tb = new TextBlock() {
						Text = g.Note.Replace(StringTable.fsk(-891079366), StringTable.fsk(-891083874)),
						Height = 16,
						MaxWidth = 1000,
						TextTrimming = TextTrimming.CharacterEllipsis,
						FontStyle = FontStyles.Italic,
						Foreground = Brushes.Gray
					};
					canvas.Children.Add(tb);
					Canvas.SetLeft(tb, top + groupControl.Width + 10);
					Canvas.SetTop(tb, top2);
				}
			}
			else
			{
				LayoutToken((ConditionToken)item, x, ref workingTop);
			}
		}

		/// <summary>
		/// Places a token control at the given x and current y, reusing its cached control when
		/// there is one, and advances workingTop by the control's fnr height. A null token adds
		/// nothing and returns null.
		/// </summary>
		private TokenControl LayoutToken(ConditionToken token, double left, ref double workingTop)
		{
			if (token != null)
			{
				TokenControl tokenControl = null;
				if (itemControls.ContainsKey(token))
				{
					tokenControl = (TokenControl)itemControls[token];
				}
				else
				{
					tokenControl = new TokenControl(this);
					tokenControl.fnk(token);
					tokenControl.ContextMenu = GetTokenContextMenu();
					tokenControl.fnv(new EventHandler(OnTokenSelected));
					tokenControl.fnx((sender, args) => {
						try
						{
							history.fhb();
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					});
					tokenControl.fnz((sender, args) => {
						try
						{
							RebuildCanvas();
							OnModified(EventArgs.Empty);
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					});
					tokenControl.fob(new EventHandler(OnTokenEditing));
					tokenControl.foh(new EventHandler(OnTokenDismissed));
					tokenControl.fod((sender, args) => {
						try
						{
							history.fhb();
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					});
					tokenControl.fof((sender, args) => {
						try
						{
							RebuildCanvas();
							OnModified(EventArgs.Empty);
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					});
					tokenControl.foj((sender, args) => {
						OnErrorRaised(args);
					});
					tokenControl.fnt((sender, args) => {
						try
						{
							TokenControl control = (TokenControl)sender;
							// DoDragDrop blocks until the drag ends, so the drop zone calls below
							// run after the drop or cancel.
							DragDrop.DoDragDrop(this, control.fnj(), DragDropEffects.Copy | DragDropEffects.Move);
							if (andDropZone != null && !andDropZone.ckv())
							{
								andDropZone.cla();
							}
							if (orDropZone != null && !orDropZone.ckv())
							{
								orDropZone.cla();
							}
						}
						catch (Exception ex)
						{
							RaiseError(ex, null);
						}
					});
					
					tokenControl.DragOver += new DragEventHandler(OnTokenDragOver);
					tokenControl.DragEnter += new DragEventHandler(OnTokenDragEnter);
					tokenControl.DragLeave += new DragEventHandler(OnTokenDragLeave);
					tokenControl.Drop += new DragEventHandler(OnTokenDrop);
					itemControls.Add(token, tokenControl);
				}
				// fnp and fnq are called on every layout, for reused controls as well as new ones.
				tokenControl.fnp();
				tokenControl.fnq();
				// A negated token gets the label at the given x, centred on the token's height,
				// and the token itself is shifted 40 to the right.
				if (token.IsNegated)
				{
					TextBlock tb = new TextBlock() {
						Text = StringTable.fsk(-891083900),
						Height = 15
					};
					canvas.Children.Add(tb);
					Canvas.SetLeft(tb, left);
					double top = workingTop + (tokenControl.fnr() - tb.Height) / 2;
					Canvas.SetTop(tb, top);
				}
				canvas.Children.Add(tokenControl);
				Canvas.SetLeft(tokenControl, token.IsNegated ? left + 40 : left);
				Canvas.SetTop(tokenControl, workingTop);
				Panel.SetZIndex(tokenControl, 1);
				workingTop = workingTop + tokenControl.fnr();
				return tokenControl;
			}
			return null;
		}

		/// <summary>
		/// Both zones are discarded first, so they stay null when the tree is empty or the canvas
		/// has no room below the tree.
		/// </summary>
		private void CreateDropZones()
		{
			andDropZone = null;
			orDropZone = null;
			if (GetTree().Root == null)
			{
				return;
			}
			// Height is what remains under the tree minus 30. Width splits the canvas minus 60 in
			// two: with a 500-wide canvas, w is 220, AND sits at x 20 and OR at x 260, leaving
			// 20-unit margins at both sides and between the zones.
			double h = canvas.ActualHeight - treeHeight - 30;
			if (h <= 0)
			{
				return;
			}
			double w = (canvas.ActualWidth - 60) / 2;
			if (w <= 0)
			{
				return;
			}
			andDropZone = CreateDropZone(ConditionGroupType.AND, 20, w, h);
			orDropZone = CreateDropZone(ConditionGroupType.OR, 40 + w, w, h);
		}

		/// <summary>
		/// Builds one zone whose drop joins the current root and the dropped item in a new group of
		/// the zone's type, which becomes the root. The zone is placed 15 below the tree and ends
		/// with a cla call.
		/// </summary>
		private GroupDropZone CreateDropZone(ConditionGroupType groupType, double left, double width, double h)
		{
			GroupDropZone zone = new GroupDropZone(groupType) {
				Height = h,
				Width = width
			};
			zone.cku(canvas.Background);
			zone.Drop += (sender, args) => {
				try
				{
					GroupDropZone target = (GroupDropZone)sender;
					ConditionColumn column;
					// Holding only Control means copy; with no modifier, or with any other
					// modifier combination, the item is moved.
					bool isCopy = Keyboard.Modifiers == ModifierKeys.Control;
					if (args.Data.GetDataPresent(typeof(ConditionColumn)))
					{
						column = CellFormatter.bzd<ConditionColumn>(args.Data);
						if (column != null)
						{
							history.fhb();
							ConditionGroup cg = new ConditionGroup(target.ckr());
							cg.AddItem(GetTree().Root);
							AddColumnToken(cg, column, -1);
							GetTree().Root = cg;
							FlattenRoot();
							RebuildCanvas();
							OnModified(EventArgs.Empty);
							args.Handled = true;
						}
					}
					else if (args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup)))
					{
						ConditionTreeItem item = CellFormatter.bzd<ConditionToken>(args.Data);
						if (item == null)
						{
							item = CellFormatter.bzd<ConditionGroup>(args.Data);
						}
						if (item == null)
						{
							return;
						}
						history.fhb();
						// A copy drops a clone and leaves the original in place; a move detaches
						// the item from its parent first.
						if (isCopy)
						{
							item = item.Clone();
						}
						else
						{
							item.ParentGroup.Remove(item);
						}
						ConditionGroup cg = new ConditionGroup(target.ckr());
						cg.AddItem(GetTree().Root);
						AddTreeItem(cg, item, -1);
						GetTree().Root = cg;
						FlattenRoot();
						RebuildCanvas();
						OnModified(EventArgs.Empty);
					}
				}
				catch (Exception ex)
				{
					RaiseError(ex, null);
				}
			};
			zone.DragOver += new DragEventHandler(OnDropZoneDragOver);
			zone.DragEnter += (sender, args) => {
				try
				{
					GroupDropZone target = (GroupDropZone)sender;
					target.cky();
					args.Handled = true;
				}
				catch (Exception ex)
				{
					RaiseError(ex, null);
				}
			};
			zone.DragLeave += new DragEventHandler(OnDropZoneDragLeave);
			canvas.Children.Add(zone);
			Canvas.SetLeft(zone, left);
			Canvas.SetTop(zone, treeHeight + 15);
			zone.cla();
			return zone;
		}

		/// <summary>
		/// Creates a 205 by 15 slot at the given point, beneath items so that item controls take
		/// the pointer first, and records it under its item and position. Dictionary.Add throws if
		/// the same key is added twice in one layout.
		/// </summary>
		private void AddInsertionSlot(ConditionTreeItem item, bool isBeneath, double left, double top)
		{
			InsertionSlot slot = new InsertionSlot(item, isBeneath) {
				Background = canvas.Background
			};
			slot.Drop += new DragEventHandler(OnSlotDrop);
			slot.DragOver += (sender, args) => {
				try
				{
					InsertionSlot target = (InsertionSlot)sender;
					UpdateDropTarget(target, args);
				}
				catch (Exception ex)
				{
					RaiseError(ex, null);
				}
			};
			slot.DragEnter += (sender, args) => {
				scrollContainer.kvp();
			};
			slot.DragLeave += new DragEventHandler(OnSlotDragLeave);
			canvas.Children.Add(slot);
			Canvas.SetLeft(slot, left);
			Canvas.SetTop(slot, top);
			Panel.SetZIndex(slot, 0);
			slot.Height = 15;
			slot.Width = 205;
			slots.Add(new Tuple<ConditionTreeItem, bool>(item, isBeneath), slot);
		}

		public void Deselect()
		{
			ClearSelection();
		}

		public void Redraw()
		{
			RebuildCanvas();
		}

		/// <summary>
		/// Starts a drag with the group as data. When the drag ends, any zone for which ckv is
		/// false gets cla.
		/// </summary>
		private void OnGroupDragStart(object sender, MouseEventArgs args)
		{
			try
			{
				GroupControl groupControl = (GroupControl)sender;
				DragDrop.DoDragDrop(this, groupControl.aze(), DragDropEffects.Copy | DragDropEffects.Move);
				if (andDropZone != null && !andDropZone.ckv())
				{
					andDropZone.cla();
				}
				if (orDropZone != null && !orDropZone.ckv())
				{
					orDropZone.cla();
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCanvasPreviewDragOver(object sender, DragEventArgs args)
		{
			try
			{
				UpdateDragScroll(args);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnCanvasDragLeave(object sender, DragEventArgs args)
		{
			scrollContainer.kvq();
		}

		private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs args)
		{
			try
			{
				// Existing zones are resized and moved with the same formulas as CreateDropZones,
				// or removed when there is no room. With no zones yet, creation is tried again, so
				// growing the canvas can bring them back.
				if (andDropZone != null && orDropZone != null)
				{
					double h = args.NewSize.Height - treeHeight - 30;
					double w = (args.NewSize.Width - 60) / 2;
					if (h <= 0 || w <= 0)
					{
						canvas.Children.Remove(andDropZone);
						canvas.Children.Remove(orDropZone);
						andDropZone = null;
						orDropZone = null;
					}
					else
					{
						andDropZone.Width = w;
						andDropZone.Height = h;
						orDropZone.Width = w;
						orDropZone.Height = h;
						Canvas.SetLeft(andDropZone, 20);
						Canvas.SetTop(andDropZone, treeHeight + 15);
						Canvas.SetLeft(orDropZone, 40 + w);
						Canvas.SetTop(orDropZone, treeHeight + 15);
					}
				}
				else
				{
					CreateDropZones();
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// The canvas itself accepts a drop only while the tree is empty; other drops are handled
		/// by slots, items and zones.
		/// </summary>
		private void OnCanvasDragOver(object sender, DragEventArgs args)
		{
			try
			{
				args.Handled = true;
				args.Effects = DragDropEffects.None;
				if (GetTree().Root == null)
				{
					args.Effects = DragDropEffects.Move;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// Only a dropped column is used, and only as a new root; the event is marked handled
		/// either way.
		/// </summary>
		private void OnCanvasDrop(object sender, DragEventArgs args)
		{
			try
			{
				if (args.Data.GetDataPresent(typeof(ConditionColumn)))
				{
					ConditionColumn column = CellFormatter.bzd<ConditionColumn>(args.Data);
					SetRootFromColumn(column);
				}
				args.Handled = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnSlotDragLeave(object sender, DragEventArgs args)
		{
			try
			{
				InsertionSlot slot = (InsertionSlot)sender;
				slot.fdd(false);
				highlightedSlot = null;
				args.Handled = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnSlotDrop(object sender, DragEventArgs args)
		{
			try
			{
				InsertionSlot slot = (InsertionSlot)sender;
				DropOnSlot(slot, args);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// A column can always be dropped on a zone. A token or group can be copied, or moved
		/// unless it is the root itself, because moving the root has no parent to take it from.
		/// </summary>
		private void OnDropZoneDragOver(object sender, DragEventArgs args)
		{
			try
			{
				args.Effects = DragDropEffects.None;
				args.Handled = true;
				bool isCopy = Keyboard.Modifiers == ModifierKeys.Control;
				if (args.Data.GetDataPresent(typeof(ConditionColumn)))
				{
					args.Effects = DragDropEffects.Move;
				}
				else if (args.Data.GetDataPresent(typeof(ConditionToken)))
				{
					ConditionToken cond = CellFormatter.bzd<ConditionToken>(args.Data);
					if (cond == null || (cond == GetTree().Root && !isCopy))
					{
						return;
					}
					args.Effects = isCopy ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				else if (args.Data.GetDataPresent(typeof(ConditionGroup)))
				{
					ConditionGroup cond = CellFormatter.bzd<ConditionGroup>(args.Data);
					if (cond == null || (cond == GetTree().Root && !isCopy))
					{
						return;
					}
					args.Effects = isCopy ? DragDropEffects.Copy : DragDropEffects.Move;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnDropZoneDragLeave(object sender, DragEventArgs args)
		{
			try
			{
				GroupDropZone zone = (GroupDropZone)sender;
				zone.ckz();
				args.Handled = true;
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// Uses the pointer position on the token to pick a slot, then lets UpdateDropTarget set
		/// the effect and highlight.
		/// </summary>
		private void OnTokenDragOver(object sender, DragEventArgs args)
		{
			try
			{
				TokenControl control = (TokenControl)sender;
				InsertionSlot slot = FindSlotForToken(control, args);
				UpdateDropTarget(slot, args);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnTokenDragEnter(object sender, DragEventArgs args)
		{
			scrollContainer.kvp();
		}

		private void OnTokenDragLeave(object sender, DragEventArgs args)
		{
			try
			{
				if (highlightedSlot != null)
				{
					highlightedSlot.fdd(false);
					highlightedSlot = null;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnTokenDrop(object sender, DragEventArgs args)
		{
			try
			{
				TokenControl control = (TokenControl)sender;
				InsertionSlot slot = FindSlotForToken(control, args);
				DropOnSlot(slot, args);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnGroupDragLeave(object sender, DragEventArgs args)
		{
			try
			{
				if (highlightedSlot != null)
				{
					highlightedSlot.fdd(false);
					highlightedSlot = null;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		private void OnGroupDrop(object sender, DragEventArgs args)
		{
			try
			{
				GroupControl control = (GroupControl)sender;
				InsertionSlot slot = FindSlotForGroup(control, args);
				DropOnSlot(slot, args);
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		/// <summary>
		/// Returns null when the last layout made no slot for this item and position.
		/// </summary>
		private InsertionSlot FindSlot(ConditionTreeItem item, bool isBeneath)
		{
			Tuple<ConditionTreeItem, bool> key = new Tuple<ConditionTreeItem, bool>(item, isBeneath);
			if (slots.ContainsKey(key))
			{
				return slots[key];
			}
			return null;
		}

		/// <summary>
		/// The lower half of a token maps to the slot beneath it. The upper half maps to the top
		/// slot of its group when it is first, or to the slot beneath the previous item otherwise.
		/// A token without a parent gets a slot only in its lower half.
		/// </summary>
		private InsertionSlot FindSlotForToken(TokenControl control, DragEventArgs args)
		{
			ConditionToken cond = control.fnj();
			Point p = args.GetPosition(control);
			if (p.Y > control.ActualHeight / 2)
			{
				return FindSlot(cond, true);
			}
			if (cond.ParentGroup == null)
			{
				return null;
			}
			if (GetTree().IsFirst(cond, cond.ParentGroup))
			{
				return FindSlot(cond.ParentGroup, false);
			}
			ConditionTreeItem prev = GetTree().GetPreviousTo(cond);
			if (prev != null)
			{
				return FindSlot(prev, true);
			}
			return null;
		}

		private InsertionSlot FindSlotForGroup(GroupControl control, DragEventArgs args)
		{
			ConditionGroup cg = control.aze();
			Point p = args.GetPosition(control);
			if (p.Y > control.ActualHeight / 2)
			{
				// The lower half of a group maps to the slot beneath its last item, which is the
				// group's own bottom slot when that item is a subgroup; the upper half maps to the
				// group's top slot.
				return FindSlot(cg.Items.Last(), true);
			}
			return FindSlot(cg, false);
		}

		/// <summary>
		/// Acts only while dragging a column, token or group over a non-empty tree. When the
		/// vertical scroll bar is visible, the event goes to kvr and the zones are left alone.
		/// Otherwise the zones get cla while the pointer is over the tree, and ckz when ckv holds
		/// below it.
		/// </summary>
		public void UpdateDragScroll(DragEventArgs args)
		{
			if (!(args.Data.GetDataPresent(typeof(ConditionColumn)) || args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup))))
			{
				return;
			}
			if (GetTree().Root == null)
			{
				return;
			}
			if (scrollContainer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
			{
				scrollContainer.kvr(args);
				return;
			}
			// Less than 30 units below the tree leaves no room for zones, matching the minus 30 in
			// CreateDropZones.
			if (canvas.ActualHeight - treeHeight < 30)
			{
				return;
			}
			if (andDropZone == null || orDropZone == null)
			{
				return;
			}
			Point p = args.GetPosition(canvas);
			if (p.Y < treeHeight)
			{
				andDropZone.cla();
				orDropZone.cla();
				return;
			}
			if (andDropZone.ckv())
			{
				andDropZone.ckz();
			}
			if (orDropZone.ckv())
			{
				orDropZone.ckz();
			}
		}

		/// <summary>
		/// Sets the drag effect for a slot and lights only that slot. A null slot refuses the drop.
		/// A copy is always allowed. A move is refused when the target is the dragged item itself,
		/// the top slot of the group whose first child is being dragged, a slot inside the dragged
		/// group, or when IsPreviousTo holds for the slot's item and the dragged item.
		/// </summary>
		private void UpdateDropTarget(InsertionSlot slot, DragEventArgs args)
		{
			bool isBad = false;
			args.Handled = true;
			args.Effects = DragDropEffects.None;
			if (slot == null)
			{
				return;
			}
			bool isCopy = Keyboard.Modifiers == ModifierKeys.Control;
			ConditionToken token;
			ConditionGroup cg;
			// For column data, a Move is allowed unless the data also holds a token that is the
			// current root.
			if (args.Data.GetDataPresent(typeof(ConditionColumn)))
			{
				token = CellFormatter.bzd<ConditionToken>(args.Data);
				if (token != null)
				{
					if (token == GetTree().Root)
					{
						isBad = true;
					}
				}
				if (!isBad)
				{
					args.Effects = DragDropEffects.Move;
				}
			}
			else if (args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup)))
			{
				ConditionTreeItem item = CellFormatter.bzd<ConditionToken>(args.Data);
				if (item == null)
				{
					item = CellFormatter.bzd<ConditionGroup>(args.Data);
				}
				if (item != null)
				{
					if (isCopy)
					{
						args.Effects = DragDropEffects.Copy;
					}
					else
					{
						if (slot.fcx() == item)
						{
							isBad = true;
						}
						if (!isBad && slot.fcx() is ConditionGroup)
						{
							cg = (ConditionGroup)slot.fcx();
							// Dropping an item into the top slot of its own group, while it is
							// already that group's first child, would leave it where it is.
							if (!cg.Items.IsListNullOrEmpty() && item == cg.Items.First() && !slot.fcz())
							{
								isBad = true;
							}
						}
						if (!isBad && item is ConditionGroup)
						{
							// Moving a group into a slot inside itself would detach it from the
							// tree.
							if (GetTree().IsChildOf(slot.fcx(), (ConditionGroup)item))
							{
								isBad = true;
							}
						}
						if (!isBad && GetTree().IsPreviousTo(slot.fcx(), item))
						{
							isBad = true;
						}
						if (!isBad)
						{
							args.Effects = DragDropEffects.Move;
						}
					}
				}
			}
			// The previous slot is unlit before the new one is lit, so at most one slot stays
			// highlighted.
			if (highlightedSlot != null && slot != highlightedSlot)
			{
				highlightedSlot.fdd(false);
				highlightedSlot = null;
			}
			slot.fdd(args.Effects != DragDropEffects.None);
			if (slot.fdb())
			{
				highlightedSlot = slot;
			}
		}

		/// <summary>
		/// Carries out a drop on a slot, with the same rules as UpdateDropTarget. The slot beneath
		/// a token inserts right after it. The slot beneath a group inserts after the group in its
		/// parent. The top slot of a group inserts at index 0 of that group. Each change ends with
		/// FlattenRoot, a rebuild and Modified.
		/// </summary>
		private void DropOnSlot(InsertionSlot slot, DragEventArgs args)
		{
			args.Handled = true;
			scrollContainer.kvq();
			if (slot == null)
			{
				return;
			}
			bool isCopy = Keyboard.Modifiers == ModifierKeys.Control;
			ConditionColumn column;
			ConditionToken cond;
			ConditionGroup cg;
			if (args.Data.GetDataPresent(typeof(ConditionColumn)))
			{
				column = CellFormatter.bzd<ConditionColumn>(args.Data);
				if (column == null)
				{
					return;
				}
				history.fhb();
				if (slot.fcx() is ConditionToken)
				{
					cond = (ConditionToken)slot.fcx();
					// The index is taken at drop time, so loc + 1 places the new token immediately
					// after the target token.
					int loc = cond.ParentGroup.Items.IndexOf(cond);
					AddColumnToken(cond.ParentGroup, column, loc + 1);
				}
				else if (slot.fcx() is ConditionGroup)
				{
					cg = (ConditionGroup)slot.fcx();
					if (slot.fcz())
					{
						int itemLoc = cg.ParentGroup.Items.IndexOf(cg);
						AddColumnToken(cg.ParentGroup, column, itemLoc + 1);
					}
					else
					{
						AddColumnToken(cg, column, 0);
					}
				}
				FlattenRoot();
				RebuildCanvas();
				OnModified(EventArgs.Empty);
				return;
			}
			if (args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup)))
			{
				ConditionTreeItem item = CellFormatter.bzd<ConditionToken>(args.Data);
				if (item == null)
				{
					item = CellFormatter.bzd<ConditionGroup>(args.Data);
				}
				if (item == null)
				{
					return;
				}
				// The clone is what gets inserted, so the checks below compare the target against
				// the clone rather than the dragged item.
				if (isCopy)
				{
					item = item.Clone();
				}
				if (slot.fcx() is ConditionToken)
				{
					cond = (ConditionToken)slot.fcx();
					if (cond == item)
					{
						return;
					}
					if (cond.ParentGroup == null)
					{
						return;
					}
					if (!isCopy)
					{
						if (item is ConditionGroup && GetTree().IsChildOf(cond, (ConditionGroup)item))
						{
							return;
						}
						// A group without a parent is the root and cannot be moved into a slot.
						if (item is ConditionGroup && item.ParentGroup == null)
						{
							return;
						}
						history.fhb();
						item.ParentGroup.Remove(item);
					}
					else
					{
						history.fhb();
					}
					// The index is read only after the moved item is removed, so a removal earlier
					// in the same parent does not leave the insertion one place too far.
					int locy = cond.ParentGroup.Items.IndexOf(cond);
					cond.ParentGroup.InsertItem(locy + 1, item);
				}
				else if (slot.fcx() is ConditionGroup)
				{
					cg = (ConditionGroup)slot.fcx();
					if (cg == item)
					{
						return;
					}
					history.fhb();
					if (!isCopy)
					{
						item.ParentGroup.Remove(item);
					}
					if (slot.fcz())
					{
						int itemLoc = cg.ParentGroup.Items.IndexOf(cg);
						cg.ParentGroup.InsertItem(itemLoc + 1, item);
					}
					else
					{
						cg.InsertItem(0, item);
					}
				}
				// A move can leave the source group with a single child, which flattening then
				// collapses.
				FlattenRoot();
				RebuildCanvas();
				OnModified(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Makes an outside control accept moved tokens and groups; dropping one there removes it
		/// from the tree through RemoveTreeItem.
		/// </summary>
		public void RegisterDropTarget(Control target)
		{
			dropTargets.Add(target);
			target.AllowDrop = true;
			target.DragOver += (sender, args) => {
				try
				{
					if (args.Data.GetDataPresent(typeof(ConditionToken)) || args.Data.GetDataPresent(typeof(ConditionGroup)))
					{
						args.Effects = DragDropEffects.Move;
						args.Handled = true;
					}
				}
				catch (Exception ex)
				{
					RaiseError(ex, null);
				}
			};
			target.Drop += new DragEventHandler(OnRemoveTargetDrop);
		}

		private void OnRemoveTargetDrop(object sender, DragEventArgs args)
		{
			try
			{
				if (args.Data.GetDataPresent(typeof(ConditionToken)))
				{
					ConditionToken token = CellFormatter.bzd<ConditionToken>(args.Data);
					RemoveTreeItem(token);
					args.Handled = true;
				}
				else if (args.Data.GetDataPresent(typeof(ConditionGroup)))
				{
					ConditionGroup group = CellFormatter.bzd<ConditionGroup>(args.Data);
					RemoveTreeItem(group);
					args.Handled = true;
				}
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		public event EventHandler SelectionChanged;

		public bool CanUndo()
		{
			return history.fhe();
		}

		/// <summary>
		/// After history.fhc the tree is rebuilt and Modified is raised, the same as after an
		/// ordinary edit.
		/// </summary>
		public void Undo()
		{
			history.fhc();
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public bool CanRedo()
		{
			return history.fhf();
		}

		public void Redo()
		{
			history.fhd();
			RebuildCanvas();
			OnModified(EventArgs.Empty);
		}

		public event EventHandler Modified;

        public event EventHandler Dismissed;

		public event ErrorEventHandler ErrorRaised;

		protected void OnSelectionChanged(EventArgs e)
		{
			SelectionChanged?.Invoke(this, e);
		}

		protected void OnModified(EventArgs e)
		{
			Modified?.Invoke(this, e);
		}

		protected void OnDismissed(EventArgs e)
		{
			Dismissed?.Invoke(this, e);
		}

		protected void OnErrorRaised(ErrorEventArgs e)
		{
			ErrorRaised?.Invoke(this, e);
		}

		/// <summary>
		/// Wraps an exception, with an optional message, in ErrorEventArgs; the event handlers in
		/// this class use it to report failures instead of letting them propagate.
		/// </summary>
		protected void RaiseError(Exception exception, string message)
		{
			OnErrorRaised(new ErrorEventArgs(exception, message));
		}
	}
}
