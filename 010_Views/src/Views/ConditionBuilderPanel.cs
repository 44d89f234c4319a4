using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Documents;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Morph.Conditions;
using Morph.CSContracts.Logging;


namespace Views
{
	/// <summary>
	/// An instance of this control renders a condition tree as a
	/// hierarchy of blocks and allows editing.
	/// </summary>
	internal sealed partial class ConditionBuilderPanel : UserControl
	{
		/// <summary>
		/// Wraps _panel so that the content can scroll and so that it can auto-scroll while
		/// something is dragged near its edge. Assigned once, in the constructor, after _panel has
		/// been set up.
		/// </summary>
		private readonly ScrollHost _outerScrollviewer;

		/// <summary>
		/// The drawing surface. Every block, operator label, "not" label, note, drop marker and
		/// And/Or area is a child of this element and is placed with Canvas.SetLeft/SetTop.
		/// </summary>
		private readonly GradientPreviewBar _panel;

		/// <summary>
		/// Gets or sets the parent condition builder object.
		/// </summary>
		ConditionBuilder ConditionBuilder { get; set; }
		/// <summary>
		/// Gets or sets the condition tree rendered on this panel.
		/// </summary>
		ConditionTree ConditionTree { get; set; }
		/// <summary>
		/// Gets or sets the context menu for condition groups.
		/// </summary>
		public ContextMenu GroupContextMenu { get; set; }
		/// <summary>
		/// Gets or sets the context menu for conditions.
		/// </summary>
		public ContextMenu ConditionContextMenu { get; set; }
		/// <summary>
		/// Gets or sets the context menu for the empty panel.
		/// </summary>
		public ContextMenu EmptyPanelContextMenu { get; set; }
		/// <summary>
		/// Lookup by condition tree item object + end/start drop target.
		/// </summary>
		private readonly Dictionary<Tuple<ConditionTreeItem, bool>, DropMarker> _dropTargetLookup =
			new Dictionary<Tuple<ConditionTreeItem, bool>, DropMarker>();

		/// <summary>
		/// The most recent column list passed to UpdateConditionColumns. Paste applies it again so
		/// that the columns of a pasted tree match the ones already known. It stays null until the
		/// first call with a non-null lookup.
		/// </summary>
		private Dictionary<Tuple<string, bool>, ConditionColumn> _columnLookup;

		/// <summary>
		/// Undo/redo stack for the tree. Every mutating operation calls TakeSnapshot before it
		/// changes the model, so that an undo brings back the state from before the change.
		/// </summary>
		private ConditionUndoHistory _history;

		/// <summary>
		/// The model item that is currently selected, either a ConditionToken or a ConditionGroup.
		/// Controls keep their own IsSelected flag, so the handlers below have to keep both in
		/// step.
		/// </summary>
		private ConditionTreeItem _selectedTreeItem;

		/// <summary>
		/// The Y position just below the last drawn row, set by RebuildTreeView. The And/Or drop
		/// areas start 15 units below it, and drag-over compares the mouse Y against it to decide
		/// whether to show those areas.
		/// </summary>
		private double _y_OffsetToDarkMenuStrip;

		/// <summary>
		/// The marker that is highlighted right now during a drag, or null. Drag-leave handlers
		/// un-highlight it and clear it.
		/// </summary>
		private DropMarker _currentDropMarker;

		/// <summary>
		/// The And drop area under the tree. It is null when the tree is empty or when there is no
		/// room to draw it, and it is recreated on every rebuild.
		/// </summary>
		private DragDropControl _andControl;

		private DragDropControl _orControl;

		/// <summary>
		/// Fires when an item is selected/unselected.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Fires when the tree is changed in any way.
		/// </summary>
		public event EventHandler TreeChanged;

		/// <summary>
		/// Fires when a condition control passes on a request to the owner.
		/// </summary>
		public event EventHandler ActionRequested;

		/// <summary>
		/// Fires when an error occurs while handling user input.
		/// </summary>
		public event BrowserErrorHandler ErrorOccurred;

		/// <summary>
		/// Caches one control per model item across rebuilds, so that a redraw reuses controls and
		/// their handlers instead of creating them again. Tokens map to ConditionTreeItemControl
		/// and groups map to ConditionGroupControl. Entries must be removed when their items leave
		/// the tree.
		/// </summary>
		private Dictionary<ConditionTreeItem, object> _itemLookup =
			new Dictionary<ConditionTreeItem, object>();

		/// <summary>
		/// Outside controls that should accept a move while a drag started here is in progress.
		/// Their handlers are hooked only for the length of DoDragDrop.
		/// </summary>
		private List<Control> _dragLeaveWatchList = new List<Control>();

		/// <summary>
		/// Creates one of these puppies, including a panel and a scrollviewer.
		/// </summary>
		public ConditionBuilderPanel()
		{
			// The event wiring below has to run before _outerScrollviewer is created, because it
			// attaches to _panel, which the scroll host takes as its content.
			_panel = new GradientPreviewBar();
			_panel.AllowDrop = true;
			_panel.Focusable = false;
			_panel.FocusVisualStyle = null;
			_panel.Background = (Brush)FindResource( "LightBrush" );
			// The preview (tunnelling) handler runs before any child's DragOver. That lets the
			// And/Or areas and the auto-scroll react wherever the mouse is on the panel.
			_panel.PreviewDragOver += delegate( object sender, DragEventArgs e )
			{
				try
				{
					HandleGlobalDragOver( e );
				}
				catch( Exception ex )
				{
					OnErrorOccurred( ex, null );
				}
			};
			_panel.DragOver += panel_DragOver;
			_panel.Drop += panel_Drop;
			_panel.PreviewKeyDown += panel_PreviewKeyDown;
			_panel.MouseDown += panel_MouseDown;
			_panel.PreviewMouseDown += panel_PreviewMouseDown;
			_panel.PreviewMouseUp += delegate( object sender, MouseButtonEventArgs e )
			{
				try
				{
					// Releasing the left button ends the scrolling that panel_PreviewMouseDown
					// started.
					if( e.ChangedButton == MouseButton.Left )
					{
						_outerScrollviewer.StopScrolling();
					}
				}
				catch( Exception ex )
				{
					OnErrorOccurred( ex, null );
				}
			};
			_panel.DragEnter += panel_DragEnter;
			_panel.DragLeave += panel_DragLeave;
			_panel.SizeChanged += panel_SizeChanged;
			_panel.Paint += panel_Paint;

			// Both scroll bars appear only when they are needed. The meaning of the two null
			// arguments and the false flag is defined by ControlFactory.
			_outerScrollviewer = ControlFactory.CreateScrollHost
			(
				_panel,
				false,
				null,
				ScrollBarVisibility.Auto,
				ScrollBarVisibility.Auto,
				null
			);

			Content = _outerScrollviewer;
			// make sure we start at top left
			_outerScrollviewer.ResetScroller();
			// The history is built last because it takes this panel and may read its state.
			_history = new ConditionUndoHistory( this );
		}


		public ConditionBuilder GetConditionBuilder()
		{
			return ConditionBuilder;
		}

		public void SetConditionBuilder( ConditionBuilder value )
		{
			ConditionBuilder = value;
		}

		public ConditionTree GetConditionTree()
		{
			return ConditionTree;
		}

		public void SetConditionTree( ConditionTree value )
		{
			ConditionTree = value;
		}

		/// <summary>
		/// Revalidates all condition controls and redraws the tree
		/// if any of their validation messages changed.
		/// </summary>
		public void RefreshValidation()
		{
			bool dirty = false;
			foreach( ConditionTreeItemControl itemControl in GetConditionTreeItemControls() )
			{
				// The messages are compared as one joined string. This catches an added, removed
				// or reworded message in a single string comparison.
				string oldStr = itemControl.GetValidationMessages().ToDelimitedString( "\r\n" );
				itemControl.Validate();

				// Once one change has been found the rest are still validated, but their messages
				// are no longer compared.
				if( !dirty )
				{
					dirty = ( oldStr != itemControl.GetValidationMessages().ToDelimitedString( "\r\n" ) );
				}
			}

			// force get redrawn, if needed
			if( dirty )
			{
				// The rebuild brings the changed messages onto the screen. It is skipped when
				// nothing changed, so the validation triggered by a selection change does not
				// cause needless redraws.
				RebuildTreeView();
			}
		}

		private IEnumerable<ConditionTreeItemControl> GetConditionTreeItemControls()
		{
			// These controls are direct children of _panel and are recreated or reused on each
			// rebuild, so this always reflects the last drawn tree.
			return _panel.Children.OfType<ConditionTreeItemControl>();
		}

		private IEnumerable<ConditionGroupControl> GetConditionGroupControls()
		{
			return _panel.Children.OfType<ConditionGroupControl>();
		}

		/// <summary>
		/// Checks if all conditions are good.
		/// </summary>
		public bool IsAllGood()
		{
			// If no controls are drawn, All returns true, so an empty tree counts as good.
			return GetConditionTreeItemControls().All
			(
				c => CollectionUtil.IsListNullOrEmpty( c.GetValidationMessages() )
			);
		}

		/// <summary>
		/// Merges the given column list with the columns currently used in the condition tree
		/// and refreshes the controls to reflect any changes.
		/// </summary>
		public void UpdateConditionColumns
		(
			Dictionary<Tuple<string,bool>, ConditionColumn> columnLookup
		)
		{
			// With a null lookup or no tree nothing is changed, and _columnLookup keeps its old
			// value.
			if( columnLookup == null || ConditionTree == null )
			{
				return;
			}

			_columnLookup = columnLookup;

			// search for conditions in the tree that match these
			foreach( ConditionToken ct in ConditionTree.GetAllTokens() )
			{
				ConditionColumn col = ct.Column;

				if( col != null )
				{
					// The lookup key is the column name together with the IsExpression flag, so a
					// plain column and an expression that share a name are matched separately.
					Tuple<string,bool> key = new Tuple<string,bool>( col.Name, col.IsExpression );

					// check by name and isExpression
					if( columnLookup.ContainsKey( key ) )
					{
						// update the refs in the condition if matched
						var matched = columnLookup[key];
						// update all fields EXCEPT the .IsExpression bit, since the bit is part
						// of the equality on lookup, and if they are the same already, then no need to change
						// them
						col.Type = matched.Type;
						col.NativeType = matched.NativeType;
						col.IsMissing = matched.IsMissing;
						col.DisplayName = matched.DisplayName;
						col.IsUnavailable = matched.IsUnavailable;
						col.UnavailableMessage = matched.UnavailableMessage;

						// expressions also take over the expression text
						if( matched.IsExpression )
						{
							col.Expression = matched.Expression;
						}
					}
					// some fields failed to load (column missing in datasource), so
					// just update the type
					else
					{
						// A column that is not in the lookup is marked as missing and reset to an
						// unknown type. Its Name is kept as the display name so the user can still
						// see which column broke.
						col.Type = DbColumnType.Unknown;
						col.NativeType = string.Empty;
						col.IsMissing = true;
						col.DisplayName = col.Name;
						col.Expression = string.Empty;
					}

					// handle differences in literal values & cast types
					if( ct.Condition != null )
					{
						// The condition has to react to the new column type, for example by
						// adjusting literal values or casts, before its control is refreshed
						// below.
						ct.Condition.HandleColumnChange();
					}
				}

				// refresh the control of this condition
				if( _itemLookup.ContainsKey( ct ) )
				{
					// Tokens that have not been drawn yet have no control. They pick up the new
					// column data when their control is first created.
					ConditionTreeItemControl ctic = (ConditionTreeItemControl)_itemLookup[ct];

					ctic.RefreshColumn();
					ctic.RefreshCondition();
					ctic.RefreshDisplay();
				}
			}

			// Runs after every token has been updated so the tree is revalidated once; if any
			// message changed this also redraws.
			RefreshValidation();
		}

		/// <summary>
		/// Refreshes the tooltip messages of all condition controls.
		/// </summary>
		public void CheckDependentColumnUpdates()
		{
			if( ConditionTree != null )
			{
				foreach( ConditionToken ct in ConditionTree.GetAllTokens() )
				{
					if( _itemLookup.ContainsKey( ct ) )
					{
						( (ConditionTreeItemControl)_itemLookup[ct] ).UpdateTooltipMessages();
					}
				}
			}
		}

		/// <summary>
		/// Renames all expressions in the tree that matched the old name
		/// to the new name.
		/// <para>The tree is rebuilt to reflect the new name.</para>
		/// </summary>
		public void RenameExpression( string oldName, string newName )
		{
			// Without a tree the rename does nothing and nothing is redrawn.
			if( ConditionTree != null )
			{
				ConditionTree.RenameExpression( oldName, newName );
				RebuildTreeView();
			}
		}

		private void panel_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			try
			{
				// Delete inside a TextBox must keep editing the text there, not delete the
				// selected condition.
				if( e.Key == Key.Delete && !( Keyboard.FocusedElement is TextBox ) )
				{
					DeleteItem();

					e.Handled = true;
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// This only fires for clicks that reach the panel itself. Child controls handle their own
		/// clicks, so here the click landed on empty space.
		/// </summary>
		private void panel_MouseDown( object sender, MouseButtonEventArgs e )
		{
			try
			{
				// show menu on right click
				if( e.RightButton == MouseButtonState.Pressed && EmptyPanelContextMenu != null )
				{
					EmptyPanelContextMenu.IsOpen = true;
				}
				// otherwise clear the selection
				else
				{
					DeselectAllItems();
					RefreshValidation();
				}

				// Marked handled so that the click does not bubble up to containers and change the
				// focus or the selection there.
				e.Handled = true;
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void panel_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			try
			{
				if( e.LeftButton == MouseButtonState.Pressed )
				{
					// Starts the scroll host's scrolling behaviour on left press. The
					// PreviewMouseUp handler in the constructor stops it again.
					_outerScrollviewer.StartScrolling();
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_Changing( object sender, EventArgs e )
		{
			try
			{
				// The snapshot is taken on Changing, before the control writes into the model, so
				// the undo state is the one from before the edit.
				_history.TakeSnapshot();
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_Changed( object sender, EventArgs e )
		{
			try
			{
				// Redraws first, then notifies listeners, so handlers of TreeChanged see controls
				// that are already current.
				RebuildTreeView();
				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_ColumnChanging( object sender, EventArgs e )
		{
			try
			{
				_history.TakeSnapshot();
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_ValueChanging( object sender, EventArgs e )
		{
			try
			{
				_history.TakeSnapshot();
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_ValueChanged( object sender, EventArgs e )
		{
			try
			{
				RebuildTreeView();
				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_ActionRequested( object sender, EventArgs e )
		{
			OnActionRequested( e );
		}

		private void conditionControl_ErrorOccurred( object sender, BrowserErrorArgs e )
		{
			OnErrorOccurred( e );
		}

		private void groupControl_SelectionChanged( object sender, EventArgs e )
		{
			try
			{
				ConditionGroupControl control = (ConditionGroupControl)sender;

				// The model selection is set before the other controls are cleared. The selected
				// control keeps its own IsSelected, because the loop below skips it.
				SetSelectedTreeItem( control.GetGroup() );

				// deselect all others
				foreach( ConditionTreeItemControl cc in GetConditionTreeItemControls() )
				{
					cc.IsSelected = false;
				}

				foreach( ConditionGroupControl gc in GetConditionGroupControls().Except( new[] { control } ) )
				{
					gc.IsSelected = false;
				}

				// Selection affects validation display, so messages are refreshed before listeners
				// are told.
				RefreshValidation();

				// fire this last
				OnSelectionChanged( EventArgs.Empty );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// Deselect all items.
		/// </summary>
		public void DeselectAllItems()
		{
			// deselect all
			SetSelectedTreeItem( null );

			foreach( ConditionTreeItemControl cc in GetConditionTreeItemControls() )
			{
				cc.IsSelected = false;
			}

			foreach( ConditionGroupControl gc in GetConditionGroupControls() )
			{
				gc.IsSelected = false;
			}

			RefreshValidation();

			// fire this last
			OnSelectionChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Gets the selected tree item cast to a group.
		/// </summary>
		/// <returns>The selected group or null if no group is selected.</returns>
		public ConditionGroup GetSelectedGroup()
		{
			return GetSelectedTreeItem() as ConditionGroup;
		}

		/// <summary>
		/// Gets the selected condition cast to a condition.
		/// </summary>
		/// <returns>The selected condition or null if no condition is selected.</returns>
		public ConditionToken GetSelectedCondition()
		{
			return GetSelectedTreeItem() as ConditionToken;
		}

		/// <summary>
		/// Gets the currently selected tree item.
		/// </summary>
		public ConditionTreeItem GetSelectedTreeItem()
		{
			return _selectedTreeItem;
		}

		/// <summary>
		/// Sets the currently selected tree item, but does not notify anyone.
		/// </summary>
		public void SetSelectedTreeItem( ConditionTreeItem item )
		{
			_selectedTreeItem = item;
		}

		/// <summary>
		/// Fires the Add Condition dialog and adds the resulting condition
		/// to the tree if not cancelled.
		/// </summary>
		public void LaunchAddConditionDialog( List<ConditionColumn> availableConditionColumns )
		{
			// start the dialog with the selected group, or with the
			// parent group of the selected condition
			ConditionGroup parentGroup = GetSelectedGroup();
			// When a condition is selected, the dialog starts on its parent group. The condition's
			// ParentGroup is null when it is the root itself.
			if( parentGroup == null && GetSelectedCondition() != null )
			{
				parentGroup = GetSelectedCondition().ParentGroup;
			}

			ConditionColumn addedCondition;
			ConditionGroupType parentGroupType;

			// The dialog may change parentGroup through ref. On return, null means the user chose
			// the root level, and parentGroupType is the type to use when the root has to be
			// wrapped.
			bool ok = AddConditionDialog.ShowAddConditionDialog
			(
				availableConditionColumns,
				out addedCondition,
				ConditionTree,
				ref parentGroup,
				out parentGroupType,
				Window.GetWindow( this )
			);

			if( !ok )
			{
				return;
			}

			try
			{
				// remember state for undo
				_history.TakeSnapshot();

				// if root selected, add where tree is accepting a new root
				if( parentGroup == null )
				{
					// tree is empty -> set root
					if( ConditionTree.Root == null )
					{
						// An empty tree takes the new condition directly as its root, without a
						// group around it.
						ConditionTree.Root = new ConditionToken( addedCondition );
					}
					// tree is non-empty -> wrap old root in a new group
					// and add the condition to it
					else
					{
						// The old root and the new condition go into a new group of the type
						// chosen in the dialog, and that group becomes the root.
						ConditionGroup newRootGroup = new ConditionGroup( parentGroupType );

						// remove old root, add inside the group
						newRootGroup.AddItem( ConditionTree.Root );

						// new root
						ConditionTree.Root = newRootGroup;

						// -1 means append at the end of the group.
						AddConditionToGroup( newRootGroup, addedCondition, -1 );
					}
				}
				// else, add to the given group
				else
				{
					AddConditionToGroup( parentGroup, addedCondition, -1 );
				}

				// redraw the tree
				RebuildTreeView();

				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception x )
			{
				// The error is shown to the user here instead of being raised through
				// ErrorOccurred. By this point the snapshot may already have been taken, so an
				// undo can still bring back the earlier state.
				MessageDisplay.ShowError( x.Message, this );
			}
		}

		/// <summary>
		/// Fires the Add Condition dialog and adds a new ConditionColumn token to the tree. 
		/// This is used when dragging an existing ConditionColumn to an empty conditional canvas and need
		/// the Add Condition dialog to display. 
		/// </summary>
		/// <param name="token">ConditionColumn token</param>
		public void LaunchAddConditionDialog( ConditionToken token )
		{
			// start the dialog with the selected group, or with the
			// parent group of the selected condition
			ConditionGroup parentGroup = GetSelectedGroup();
			if ( parentGroup == null && GetSelectedCondition() != null )
			{
				parentGroup = GetSelectedCondition().ParentGroup;
			}

			ConditionGroupType parentGroupType;

			bool ok = AddConditionDialog.ShowAddConditionDialog
			(
				ConditionTree,
				ref parentGroup,
				out parentGroupType,
				Window.GetWindow( this )
			);

			if( !ok )
			{
				return;
			}

			try
			{
				// remember state for undo
				_history.TakeSnapshot();

				// if root selected, add where tree is accepting a new root
				if( parentGroup == null )
				{
					// tree is empty -> set root
					if( ConditionTree.Root == null )
					{
						// The dragged token itself becomes the root, so it must not still belong
						// to another parent.
						ConditionTree.Root = token; 
					}
					// tree is non-empty -> wrap old root in a new group
					// and add the condition to it
					else
					{
						ConditionGroup newRootGroup = new ConditionGroup( parentGroupType );

						// remove old root, add inside the group
						newRootGroup.AddItem( ConditionTree.Root );
						// new root
						ConditionTree.Root = newRootGroup;

						// The token is added as an item instead of being built from a column, so
						// any negation and note it carries are kept.
						AddTokenToGroup( newRootGroup, token, -1 );
					}
				}
				// else, add to the given group
				else
				{
					AddTokenToGroup( parentGroup, token, -1 );
				}

				// redraw the tree
				RebuildTreeView();

				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception x )
			{
				MessageDisplay.ShowError( x.Message, this );
			}
		}

		/// <summary>
		/// Adds the condition to the tree, wrapping the tree in an And group when needed.
		/// </summary>
		public void AddConditionToTree( ConditionToken condition )
		{
			// Every path below changes the tree, so the snapshot comes first for all of them.
			_history.TakeSnapshot();

			if( ConditionTree.Root == null )
			{
				ConditionTree.Root = condition;
			}
			// if the root is a token, or an Or group, then wrap the root
			// into a new And group, and place the condition there.
			else if( ConditionTree.RootToken != null || ConditionTree.RootGroup.Type == ConditionGroupType.Or )
			{
				ConditionGroup newRootGroup = new ConditionGroup( ConditionGroupType.And );

				// remove old root, add inside the group
				newRootGroup.AddItem( ConditionTree.Root );
				// add new condition to the group
				newRootGroup.AddItem( condition );

				// new root
				ConditionTree.Root = newRootGroup;
			}
			// add into existing root group
			else
			{
				// The root is already an And group, so the condition is simply appended and the
				// depth stays the same.
				ConditionTree.RootGroup.AddItem( condition );
			}

			// redraw the tree
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Sets the condition as the root if the tree is empty.
		/// </summary>
		public void AddConditionToEmptyTree( ConditionColumn condition )
		{
			// If the tree is not empty this does nothing at all: no snapshot, no redraw and no
			// event.
			if( ConditionTree.Root != null )
			{
				return;
			}

			_history.TakeSnapshot();

			ConditionTree.Root = new ConditionToken( condition );

			// redraw the tree
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Sets the condition as the root if the tree is empty.
		/// </summary>
		public void AddConditionToEmptyTree( ConditionToken condition )
		{
			if( ConditionTree.Root != null )
			{
				return;
			}

			_history.TakeSnapshot();

			ConditionTree.Root = condition;

			// redraw the tree
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		private void AddConditionToGroup( ConditionGroup group, ConditionColumn condition, int index )
		{
			// A null group or condition is ignored silently.
			if( group == null || condition == null )
			{
				return;
			}

			// -1 is the sentinel for "append". Any other value is passed on as the insert
			// position.
			if( index == -1 )
			{
				group.AddToken( condition );
			}
			else
			{
				// The group builds the token from the column itself.
				group.InsertToken( index, condition );
			}
		}

		private void AddTokenToGroup( ConditionGroup group, ConditionTreeItem condition, int index )
		{
			if( group == null || condition == null )
			{
				return;
			}

			if( index == -1 )
			{
				group.AddItem( condition );
			}
			else
			{
				group.InsertItem( index, condition );
			}
		}

		/// <summary>
		/// Checks if the tree has anything to clear.
		/// </summary>
		public bool Can_Clear()
		{
			return ConditionTree != null && ConditionTree.Root != null;
		}

		/// <summary>
		/// Clears the whole tree, selection.
		/// </summary>
		public void Clear()
		{
			// The snapshot keeps the old tree object, so Clear can be undone.
			_history.TakeSnapshot();

			// clear the tree
			SetConditionTree( new ConditionTree() );

			// clear the condition + group lookup
			_itemLookup = new Dictionary<ConditionTreeItem, object>();

			// force a redraw
			DeselectAllItems();
			// DeselectAllItems has already validated the old children. The rebuild then leaves
			// only the hint that the empty panel paints.
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Checks if the selected item can be moved to a different group.
		/// </summary>
		public bool Can_MoveItem()
		{
			// A root item has no parent group, so there is nothing to move it out of.
			return GetSelectedTreeItem() != null && GetSelectedTreeItem().ParentGroup != null;
		}

		/// <summary>
		/// Checks if the selected item belongs to a group.
		/// </summary>
		public bool Can_RemoveFromGroup()
		{
			return GetSelectedTreeItem() != null && GetSelectedTreeItem().ParentGroup != null;
		}

		/// <summary>
		/// Checks if an item is selected for deletion.
		/// </summary>
		public bool Can_DeleteItem()
		{
			return GetSelectedTreeItem() != null;
		}

		/// <summary>
		/// Recursively remove all items from the lookup.
		/// </summary>
		private void RecursiveRemoveFromLookup( ConditionGroup group )
		{
			// always remove the group
			_itemLookup.Remove( group );

			// Walks through nested groups so that no control of a deleted subtree stays cached.
			foreach( var item in group.Items )
			{
				if( item is ConditionToken )
				{
					_itemLookup.Remove( item );
				}
				else
				{
					RecursiveRemoveFromLookup( (ConditionGroup)item );
				}
			}
		}

		/// <summary>
		/// Delete the given item.
		/// </summary>
		public void DeleteItem( ConditionTreeItem item )
		{
			if( item == null )
			{
				return;
			}

			// remember state for undo
			_history.TakeSnapshot();

			// deleting the root empties the tree
			if( ConditionTree.Root == item )
			{
				// The whole tree goes away, so every cached control is dropped along with it.
				ConditionTree.Root = null;

				// clear lookup
				_itemLookup.Clear();
			}
			// remove an item of the root group
			else if( item.ParentGroup == ConditionTree.RootGroup )
			{
				// remove the item
				ConditionTree.RootGroup.Remove( item );

				// last item in a group with multiple statements? remove group
				if( ConditionTree.RootGroup.Items.Count == 1 )
				{
					ConditionTreeItem orphan = ConditionTree.RootGroup.Items[0];

					// if the group was negated AND this is the only condition, then ALSO
					// negate the orphan, since this means that we want to KEEP
					// the negation on the root condition.
					if( ((ConditionTreeItem)orphan.ParentGroup).IsNegated )
					{
						orphan.IsNegated = !orphan.IsNegated;
					}

					// remove orphan from root
					orphan.ParentGroup = null;

					// bring orphan to the root
					ConditionTree.Root = orphan;
				}

				// The lookup is cleaned for the deleted item only. The orphan keeps its cached
				// control.
				if( item is ConditionToken )
				{
					_itemLookup.Remove( item );
				}
				else
				{
					RecursiveRemoveFromLookup( (ConditionGroup)item );
				}
			}
			// kill a child of a group
			else
			{
				// parent of the item
				ConditionGroup parent = item.ParentGroup;

				// remove the item
				parent.Remove( item );

				// drop the cached controls of the deleted item
				if( item is ConditionToken )
				{
					_itemLookup.Remove( item );
				}
				else
				{
					RecursiveRemoveFromLookup( (ConditionGroup)item );
				}

				// last item in a group with multiple statements? remove group
				if( parent.Items.Count == 1 )
				{
					// grandparent
					ConditionGroup grandparent = parent.ParentGroup;

					// orphan moves up
					ConditionTreeItem orphan = parent.Items[0];

					// if this group was negative and you are now moving
					// this out to a new parent, toggle the negation.
					if( parent.IsNegated )
					{
						orphan.IsNegated = !orphan.IsNegated;
					}

					// remove parent
					var index =
						grandparent.Items.IndexOf( parent );

					grandparent.Remove( parent );

					// add orphan in place of parent
					grandparent.InsertItem( index, orphan );
				}
			}

			// notify selection of lost
			DeselectAllItems();

			// redraw the tree
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Delete the currently selected item.
		/// </summary>
		public void DeleteItem()
		{
			DeleteItem( GetSelectedTreeItem() );
		}

		/// <summary>
		/// Checks if an item is selected for negation.
		/// </summary>
		public bool Can_NegateItem()
		{
			return GetSelectedTreeItem() != null;
		}

		/// <summary>
		/// Negate currently selected item, i.e. toggles negation.
		/// </summary>
		public void NegateItem()
		{
			if( Can_NegateItem() )
			{
				_history.TakeSnapshot();

				// Negation is a toggle, so doing it twice gives back the original state. It also
				// works on groups, including the root group.
				GetSelectedTreeItem().IsNegated = !GetSelectedTreeItem().IsNegated;

				RebuildTreeView();

				OnTreeChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Checks if this group can have statements removed from it.
		/// </summary>
		public bool Can_MergeItem()
		{
			ConditionGroup group = GetSelectedGroup();

			if( group == null && GetSelectedCondition() != null )
			{
				group = GetSelectedCondition().ParentGroup;
			}

			if( group == null )
			{
				return false;
			}

			// Merging needs at least 2 of the group's items while leaving at least 1 outside the
			// new subgroup, so the group must have 3 or more items.
			return ( group.Items.Count > 2 );
		}

		/// <summary>
		/// Merges statements that are both on the same level in the tree into
		/// a sub-group.
		/// </summary>
		public void MergeItem()
		{
			// cannot do
			if( !Can_MergeItem() )
			{
				return;
			}

			// group is selected ? the actual sub group, otherwise parent of the condition
			ConditionGroup parmParentGroup =
				( GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedCondition().ParentGroup );

			// items that are selected for the merge
			List<ConditionTreeItem> mergeItems;
			// If a condition is selected it is preselected in the dialog. If a group is selected,
			// the dialog starts with nothing selected.
			if( GetSelectedCondition() == null )
			{
				mergeItems = new List<ConditionTreeItem>();
			}
			else
			{
				mergeItems = new List<ConditionTreeItem>();
				mergeItems.Add( GetSelectedCondition() );
			}

			// fire dialog
			ConditionGroupType newGroupType;
			// The dialog returns the items the user chose through ref mergeItems. They are checked
			// again in MergeItem(type, list).
			bool ok = GroupDialog.ShowGroupDialog
			(
				parmParentGroup,
				ref mergeItems,
				out newGroupType,
				Window.GetWindow( this )
			);

			if( !ok )
			{
				return;
			}

			try
			{
				MergeItem( newGroupType, mergeItems );
			}
			catch( Exception x )
			{
				MessageDisplay.ShowError( x.Message, this );
			}
		}

		/// <summary>
		/// Merges the given items into a group, on the caller's level.
		/// </summary>
		/// <param name="type">And/Or</param>
		/// <param name="subItems">
		/// Sub-items to merge on the caller's level.
		/// </param>
		/// <exception cref="Exception">
		/// The operation is not allowed because of...
		/// </exception>
		public void MergeItem( ConditionGroupType type, List<ConditionTreeItem> subItems )
		{
			// All the checks happen before TakeSnapshot, so a rejected merge leaves no extra undo
			// step. The message text is shown to the user by the caller.
			if( subItems == null || subItems.Count < 2 )
			{
				throw new Exception( "No items selected for the merge operation.  Select at least 2 items to do the merge." );
			}

			// create new group to place these items inside
			ConditionGroup newSubGroup = new ConditionGroup( type );

			// get common parent group
			ConditionGroup commonParent = subItems[0].ParentGroup;

			// check sanity
			if( !subItems.All( t => t.ParentGroup == commonParent ) )
			{
				throw new Exception( "Cannot merge items that have different parent groups. Please select items with the same parent." );
			}

			// merging ALL the items of a group is not allowed
			if( subItems.Count == commonParent.Items.Count )
			{
				throw new Exception( "You cannot merge all items of a group.  Use the Group command to change the group structure instead." );
			}

			// remember state for undo
			_history.TakeSnapshot();

			// remove items from parent group
			commonParent.Remove( subItems );

			// add items to new group
			newSubGroup.AddItems( subItems );

			// add child group to parent safely
			commonParent.AddGroup( newSubGroup );

			// fire redraw
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Checks if selected item's group can be ungrouped.
		/// </summary>
		public bool Can_UngroupItem()
		{
			// selection is a group
			if( GetSelectedGroup() != null )
			{
				// The root group has no grandparent to move its items into.
				return ( GetSelectedGroup() != ConditionTree.Root );
			}
			// selection is a condition and its parent is not tree root
			else if
			(
				GetSelectedCondition() != null &&
				GetSelectedCondition().ParentGroup != null &&
				GetSelectedCondition().ParentGroup != ConditionTree.Root
			)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Ungroup selected item's group, usually right-clicking a leaf.
		/// </summary>
		public void UngroupItem()
		{
			// cannot do
			if( !Can_UngroupItem() )
			{
				return;
			}

			// remember state for undo
			_history.TakeSnapshot();

			// when selection is a group, use that, otherwise parent of the condition
			ConditionGroup parmParentGroup =
				( GetSelectedGroup() != null ? GetSelectedGroup() : GetSelectedCondition().ParentGroup );

			// grandparent
			ConditionGroup grandparent = parmParentGroup.ParentGroup;
			// The index is read before removal so that the items go back at the same place.
			int index = grandparent.Items.IndexOf( parmParentGroup );

			// store the group
			List<ConditionTreeItem> storedGroup = parmParentGroup.Items;

			// remove child
			grandparent.Remove( parmParentGroup );

			// add all the items in the mergeGroup to the grandparent of the item
			// that was selected
			grandparent.InsertItems( index, storedGroup );

			// deselect if the selected group was removed
			if( GetSelectedTreeItem() == parmParentGroup )
			{
				SetSelectedTreeItem( null );
			}

			// force repaint
			RebuildTreeView();

			// parent is now changed
			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Moves selected item to a different group using a dialog.
		/// </summary>
		public void MoveItem()
		{
			// group is selected ? the actual sub group, otherwise parent of the condition
			ConditionGroup parmParentGroup = GetSelectedGroup();
			if( parmParentGroup == null && GetSelectedCondition() != null )
			{
				parmParentGroup = GetSelectedCondition().ParentGroup;
			}

			// fire dialog
			ConditionGroupType newGroupType;
			// parmParentGroup is replaced by the target group the user chose. Null means a new
			// root group of type newGroupType, wrapping the old root together with the selected
			// item.
			bool ok = MoveDialog.ShowMoveDialog
			(
				ConditionTree,
				ref parmParentGroup,
				out newGroupType,
				Window.GetWindow( this )
			);

			if( !ok )
			{
				return;
			}

			try
			{
				// remember state for undo
				_history.TakeSnapshot();

				// moving to new root
				if( parmParentGroup == null )
				{
					// The old root is captured before the selected item is detached. This is the
					// same object unless the item was the root itself.
					ConditionTreeItem oldRoot = ConditionTree.Root;

					// remove parent
					GetSelectedTreeItem().ParentGroup.Remove( GetSelectedTreeItem() );

					// add new root on top of previous root
					ConditionGroup newRoot = new ConditionGroup( newGroupType );
					// Both the selected item and the rest of the old tree go under the new root.
					newRoot.AddItem( GetSelectedTreeItem() );
					newRoot.AddItem( oldRoot );

					ConditionTree.Root = newRoot;
				}
				// moving to another sub group
				else
				{
					// unlink from old parent
					GetSelectedTreeItem().ParentGroup.Remove( GetSelectedTreeItem() );

					// move to new group
					parmParentGroup.AddItem( GetSelectedTreeItem() );
				}

				// happens when moving an item to be the last item in a group...
				CleanupRedundantOperators();

				// re-draw the tree
				RebuildTreeView();

				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception x )
			{
				MessageDisplay.ShowError( x.Message, this );
			}
		}

		/// <summary>
		/// Checks if a group is selected whose type can be toggled.
		/// </summary>
		public bool Can_ToggleGroupType()
		{
			return GetSelectedGroup() != null;
		}

		/// <summary>
		/// Toggles the selected group between And and Or.
		/// </summary>
		public void ToggleGroupType()
		{
			ToggleGroupType( GetSelectedGroup() );
		}

		/// <summary>
		/// Toggles the given group between And and Or.
		/// </summary>
		public void ToggleGroupType( ConditionGroup group )
		{
			if( group == null )
			{
				return;
			}

			_history.TakeSnapshot();

			// And and Or simply swap. The negation and the items of the group stay as they are.
			group.Type = ( group.Type == ConditionGroupType.And ? ConditionGroupType.Or : ConditionGroupType.And );

			OnTreeChanged( EventArgs.Empty );
			RebuildTreeView();
		}

		/// <summary>
		/// Lets the user edit the note of the selected item.
		/// </summary>
		public void EditNote()
		{
			if( GetSelectedTreeItem() == null )
			{
				return;
			}

			string oldNote = GetSelectedTreeItem().Note;
			string note = GetSelectedTreeItem().Note;

			// 1000 appears to be the input limit for the note. The other flags and nulls belong to
			// InputDialog.
			bool ok = InputDialog.ShowDialog
			(
				ref note,
				ResourceStrings.Get( -1197668773 ),
				1000,
				false,
				true,
				null,
				null,
				Window.GetWindow( this )
			);

			// The comparison is done before trimming, so a change in whitespace only still takes a
			// snapshot and stores the trimmed note.
			if( ok && note != oldNote )
			{
				_history.TakeSnapshot();

				GetSelectedTreeItem().Note = note.Trim();

				OnTreeChanged( EventArgs.Empty );
				RebuildTreeView();
			}
		}

		/// <summary>
		/// Adds a condition comparing the column with the given value,
		/// joined to the existing conditions with an And group.
		/// </summary>
		/// <param name="column">Column to compare.</param>
		/// <param name="value">Value to compare with; null compares with null.</param>
		/// <param name="isEqual">False to negate the condition.</param>
		public void AddValueCondition( ConditionColumn column, string value, bool isEqual )
		{
			_history.TakeSnapshot();

			ConditionGroup andGroup;
			ConditionBase condition;
			ConditionToken token;

			if( value != null )
			{
				// For Boolean columns the text has to parse as true or false. Anything else
				// becomes a null check.
				if( column.Type == DbColumnType.Boolean )
				{
					bool boolValue;
					if( bool.TryParse( value, out boolValue ) )
					{
						if( boolValue )
						{
							condition = new ConditionTrue();
						}
						else
						{
							condition = new ConditionFalse();
						}
					}
					else
					{
						condition = new ConditionNull();
					}
				}
				else
				{
					condition = new ConditionEquals( value );
				}
			}
			else
			{
				condition = new ConditionNull();
			}

			token = new ConditionToken( column, condition );

			// isEqual false negates the token, giving "not equal", "not true" or "not null".
			if( !isEqual )
			{
				token.IsNegated = true;
			}

			if( ConditionTree.Root == null )
			{
				ConditionTree.Root = token;
			}
			else
			{
				// The new condition always ends up in an And group that is the root. An Or root
				// group or a single root token is wrapped in a new And group first.
				if( ConditionTree.Root is ConditionGroup )
				{
					ConditionGroup rootGroup = ConditionTree.RootGroup;

					if( rootGroup.Type == ConditionGroupType.And )
					{
						andGroup = rootGroup;
					}
					else
					{
						andGroup = new ConditionGroup( ConditionGroupType.And );
						andGroup.AddGroup( rootGroup );
						ConditionTree.Root = andGroup;
					}
				}
				else
				{
					andGroup = new ConditionGroup( ConditionGroupType.And );
					andGroup.AddItem( ConditionTree.Root );
					ConditionTree.Root = andGroup;
				}

				andGroup.AddToken( token );
			}

			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Checks if there is a tree to copy.
		/// </summary>
		public bool Can_Copy()
		{
			return ConditionTree != null && ConditionTree.Root != null;
		}

		/// <summary>
		/// Copies the tree as XML to the clipboard.
		/// </summary>
		public void Copy()
		{
			if( !Can_Copy() )
			{
				return;
			}

			try
			{
				XDocument doc = new XDocument();
				// The tree is saved under a named root element. Paste reads that element back
				// through XDocument.Root.
				doc.Add( ConditionTree.Save( ResourceStrings.Get( -1197693631 ) ) );

				string xml = doc.ToString();

				// The same custom format name is used by Can_Paste and Paste, so only data copied
				// here is seen as a tree.
				ClipboardHelper.Copy( ResourceStrings.Get( -1197693643 ), xml, Window.GetWindow( this ) );
			}
			catch( Exception x )
			{
				Loggers.Ui.Error( x, ResourceStrings.Get( -1197693677 ) );
				MessageDisplay.ShowError( ResourceStrings.Get( -1197616721 ) + x.Message, this );
			}
		}

		/// <summary>
		/// Checks if the clipboard holds a copied tree.
		/// </summary>
		public bool Can_Paste()
		{
			return Clipboard.ContainsData( ResourceStrings.Get( -1197693643 ) );
		}

		/// <summary>
		/// Replaces the tree with the one on the clipboard, after confirmation
		/// if the current tree is not empty.
		/// </summary>
		public void Paste()
		{
			if( !Can_Paste() )
			{
				return;
			}

			try
			{
				// A non-empty tree is replaced only after the user confirms. Declining leaves
				// everything as it is.
				if( ConditionTree != null && ConditionTree.Root != null && !MessageDisplay.Confirm( ResourceStrings.Get( -1197693690 ), this ) )
				{
					return;
				}

				XElement root = XDocument.Parse( Clipboard.GetData( ResourceStrings.Get( -1197693643 ) ).ToString() ).Root;

				ConditionTree pastedTree = new ConditionTree();
				// Parsing is done before the snapshot, so malformed clipboard data fails without
				// leaving an undo step.
				pastedTree.Read( root );

				_history.TakeSnapshot();

				SetConditionTree( pastedTree );
				SetSelectedTreeItem( null );
				// Fits the pasted columns to the current column list. If UpdateConditionColumns
				// has never been called this does nothing.
				UpdateConditionColumns( _columnLookup );

				RebuildTreeView();

				OnTreeChanged( EventArgs.Empty );
			}
			catch( Exception x )
			{
				Loggers.Ui.Error( x, ResourceStrings.Get( -1197693475 ) );
				MessageDisplay.ShowError( ResourceStrings.Get( -1197693513 ) + x.Message, this );
			}
		}

		/// <summary>
		/// Looks for the pattern ( ( ( A ) ) ) and tries to remove redundant parens.
		/// </summary>
		public void CleanupRedundantOperators()
		{
			// nothing to clean up
			if( ConditionTree.Root is ConditionGroup )
			{
				RecursiveCleanupOperators( ConditionTree.RootGroup );
			}
		}

		private void RecursiveCleanupOperators( ConditionGroup parent )
		{
			bool changed = false;

			// a group with a single item is replaced by the item
			if( parent.Items.Count == 1 )
			{
				ConditionTreeItem onlyChild = parent.Items[0];

				// remove old (only) child of parent
				parent.Remove( onlyChild );

				// a negated group passes its negation on to the child that replaces it
				if( parent.IsNegated )
				{
					onlyChild.IsNegated = !onlyChild.IsNegated;
				}

				// remove parent
				if( parent.ParentGroup != null )
				{
					ConditionGroup grandParent = parent.ParentGroup;
					grandParent.Remove( parent );
					// The child is appended to the end of the grandparent, not put in the group's
					// old place.
					grandParent.AddItem( onlyChild );	// add child to grandparent
				}
				// no upper levels => new root
				else
				{
					// Dissolving the root group turns its only item into the new root.
					ConditionTree.Root = onlyChild;
				}

				changed = true;
			}

			// child groups containing a single item are replaced by the item
			for( int i = parent.Items.Count - 1; i >= 0; i-- )
			{
				ConditionTreeItem child = parent.Items[i];

				if( child is ConditionGroup )
				{
					ConditionGroup childGroup = (ConditionGroup)child;

					// if only one child left, move one level up.
					if( childGroup.Items.Count == 1 )
					{
						// move child of child to parent
						ConditionTreeItem orphan = childGroup.Items[0];

						// remove child of child
						childGroup.Remove( orphan );

						// the orphan keeps the negation of the group it leaves
						if( childGroup.IsNegated )
						{
							orphan.IsNegated = !orphan.IsNegated;
						}

						// remove child from parent
						parent.Remove( childGroup );

						// add orphan to parent
						parent.AddItem( orphan );

						changed = true;
					}
				}
			}

			// repeat for this group until nothing changes
			if( changed )
			{
				// Flattening can create new groups with one item, or turn the whole root into one
				// item, so this group is processed again until nothing changes.
				RecursiveCleanupOperators( parent );
				// The recursive call has already walked the children, so the loop below is
				// skipped.
				return;
			}

			// repeat for all group children of this group
			for( int i = parent.Items.Count - 1; i >= 0; i-- )
			{
				ConditionTreeItem child = parent.Items[i];

				if( child is ConditionGroup )
				{
					RecursiveCleanupOperators( (ConditionGroup)child );
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree view from the ConditionTree model (just redraws it).
		/// </summary>
		public void RebuildTreeView()
		{
			// clear out the previous tree and all labels
			_panel.Children.Clear();
			// Forces panel_Paint to run again so the "empty" hint appears or disappears.
			_panel.InvalidateVisual();

			// clear target lookup
			_dropTargetLookup.Clear();

			double startX = 20;
			double startY = 15;

			if( ConditionTree != null && ConditionTree.Root != null )
			{
				// startY is passed by ref and comes back as the Y just below the last drawn
				// element.
				DrawTree( ConditionTree.Root, startX, ref startY );
			}

			// last
			CheckDependentColumnUpdates();

			_y_OffsetToDarkMenuStrip = startY;

			DrawLeftRightDropTargets();

			_outerScrollviewer.InvalidateScrollInfo();
		}

		/// <summary>
		/// Recursively draws the entire tree.
		/// </summary>
		private void DrawTree( ConditionTreeItem tree, double x, ref double startY )
		{
			double itemX = x;

			// draw group
			ConditionGroup group = tree as ConditionGroup;
			if( group != null )
			{
				// shift to right even if the root group is negated.
				if( tree.IsNegated )
				{
					// A negated group is shifted 40 to the right to make room for the "not" label
					// on its left.
					itemX += 40;
				}

				// reuse existing?
				ConditionGroupControl ctrl = null;
				if( _itemLookup.ContainsKey( group ) )
				{
					ctrl = (ConditionGroupControl)_itemLookup[group];

					// A reused control has to recompute its size and reapply its selection look,
					// because its model may have changed since it was last drawn.
					ctrl.UpdatePositionAndWidth();

					ctrl.ReSelect();
				}
				// create new
				else
				{
					ctrl = new ConditionGroupControl( group )
					{
						ContextMenu = GroupContextMenu
					};

					ctrl.SelectionChanged += groupControl_SelectionChanged;
					ctrl.DragStarted += delegate( object sender, MouseEventArgs e )
					{
						try
						{
							ConditionGroupControl dragged = (ConditionGroupControl)sender;

							HookDragLeaveWatchControls();

							// DoDragDrop blocks until the drop ends. That is why the watch hooks
							// and the And/Or areas are undone right after it.
							DragDrop.DoDragDrop( this, dragged.GetGroup(), DragDropEffects.Copy | DragDropEffects.Move );

							UnhookDragLeaveWatchControls();

							if( _andControl != null && !_andControl.IsHidden() )
							{
								_andControl.Hide();
							}

							if( _orControl != null && !_orControl.IsHidden() )
							{
								_orControl.Hide();
							}
						}
						catch( Exception ex )
						{
							OnErrorOccurred( ex, null );
						}
					};

					ctrl.DragEnter += groupControl_DragEnter;
					ctrl.DragLeave += groupControl_DragLeave;
					ctrl.DragOver += groupControl_DragOver;
					ctrl.Drop += groupControl_Drop;

					// cache it
					_itemLookup.Add( group, ctrl );
				}

				// draw it
				_panel.Children.Add( ctrl );
				// Z-index 1 keeps group blocks above the drop markers, which sit at 0.
				Panel.SetZIndex( ctrl, 1 );

				double originalX = itemX;
				double originalY = startY;

				if( ctrl.HasLegend() )
				{
					// A control with a legend is moved up 6 so that the legend lines up with the
					// first row.
					originalY -= 6;
				}

				double legendWidth = 25;
				// The start marker of the group sits under the legend, so a drop there inserts
				// before the first item.
				CreateDropMarker
				(
					group,
					false,
					itemX + 20 + legendWidth,
					startY + ctrl.GetLegendHeight()
				);

				startY += ctrl.GetLegendHeight();

				// items in a group
				for( int i = 0; i <= group.Items.Count - 1; i++ )
				{
					ConditionTreeItem item = group.Items[i];

					// move one below the header
					startY += 15;

					// draw a leaf condition
					ConditionToken token = item as ConditionToken;
					if( token != null )
					{
						ConditionTreeItemControl tic = DrawConditionControl
						(
							token,
							itemX + 20 + legendWidth,
							ref startY
						);

						tic.IsSelected = item.IsSelected;

						// Each condition gets an end marker right below it, so a drop there
						// inserts after it.
						CreateDropMarker
						(
							item,
							true,
							itemX + 20 + legendWidth,
							startY
						);
					}
					// draw an intermediate group
					else
					{
						ConditionGroup subGroup = item as ConditionGroup;
						if( subGroup != null )
						{
							DrawTree
							(
								subGroup,
								itemX + 20 + legendWidth,
								ref startY
							);
						}
					}

					// operator between items
					if( i < group.Items.Count - 1 )
					{
						// and, or
						TextBlock rule = new TextBlock()
						{
							// desc of enum AND, retrieves translated value
							Text = EnumUtil.GetEnumDescription( group.Type ),
							Height = 15,	// sm font in @ 15
							HorizontalAlignment = HorizontalAlignment.Center,
							Width = 25
						};

						_panel.Children.Add( rule );
						// Centered on the left side of the group block: itemX + 20 - 7.
						Canvas.SetLeft( rule, itemX + 20 - 7 );
						Canvas.SetTop( rule, startY );
					}
				}

				// move down the row
				startY += 15 + ctrl.GetLegendHeight();

				// add the canvas after all the children have updated the b height
				Canvas.SetLeft( ctrl, originalX );
				Canvas.SetTop( ctrl, originalY );
				// The group block is drawn as a 40-wide bracket on the left, with its height
				// covering all of its children.
				ctrl.Width = 40;
				// The height is known only after the children are laid out. Example: with
				// originalY 15 and a final startY of 115 the block is 100 high.
				ctrl.Height = startY - originalY;

				// put target at the bottom of the rect
				if( group != ConditionTree.RootGroup )
				{
					CreateDropMarker
					(
						group,
						true,
						itemX,
						startY
					);
				}
				// no target at the bottom of the root group

				// show negation left of the group
				if( tree.IsNegated )
				{
					TextBlock knot = new TextBlock()
					{
						Text = "not",
						Height = 15
					};
					_panel.Children.Add( knot );
					Canvas.SetLeft( knot, Canvas.GetLeft( ctrl ) - 40 );
					// The label is centred vertically on the group block, 40 to its left, in the
					// space made free by the shift above.
					double knotY = Canvas.GetTop( ctrl ) + ctrl.Height / 2 - knot.Height / 2;    // roughly place at the center
					Canvas.SetTop( knot, knotY );
				}

				if( !string.IsNullOrEmpty( group.Note ) )
				{
					TextBlock tb = new TextBlock()
					{
						Text = group.Note.Replace( "\r\n", " " ),
						Height = 16,
						MaxWidth = 1000,
						TextTrimming = TextTrimming.CharacterEllipsis,
						FontStyle = FontStyles.Italic,
						Foreground = Brushes.Gray
					};
					_panel.Children.Add( tb );

					Canvas.SetLeft( tb, originalX + ctrl.Width + 10 );
					Canvas.SetTop( tb, originalY );
				}
			}
			// draw a leaf condition
			else
			{
				DrawConditionControl( (ConditionToken)tree, x, ref startY );
			}
		}

		private ConditionTreeItemControl DrawConditionControl
		(
			ConditionToken cond,
			double x,
			ref double startY
		)
		{
			if( cond == null )
			{
				return null;
			}

			// reuse existing?
			ConditionTreeItemControl ctrl = null;

			// A cached control is reused as it is. The handlers below are attached only once, when
			// the control is created.
			if( _itemLookup.ContainsKey( cond ) )
			{
				ctrl = (ConditionTreeItemControl)_itemLookup[cond];
			}
			// create new
			else
			{
				ConditionTreeItemControl cc = new ConditionTreeItemControl( ConditionBuilder );
				cc.SetConditionToken( cond );
				cc.ContextMenu = ConditionContextMenu;

				ctrl = cc;

				ctrl.ConditionSelected += delegate( object sender, EventArgs e )
				{
					try
					{
						ConditionTreeItemControl thisOne = (ConditionTreeItemControl)sender;
						// The model selection is set to this token before the other controls are
						// cleared.
						SetSelectedTreeItem( thisOne.GetConditionToken() );

						// deselect all others
						foreach( ConditionTreeItemControl item in GetConditionTreeItemControls().Except( new[] { thisOne } ) )
						{
							item.IsSelected = false;
						}

						foreach( ConditionGroupControl gc in GetConditionGroupControls() )
						{
							gc.IsSelected = false;
						}

						RefreshValidation();

						OnSelectionChanged( EventArgs.Empty );
					}
					catch( Exception ex )
					{
						OnErrorOccurred( ex, null );
					}
				};

				ctrl.Changing += conditionControl_Changing;
				ctrl.Changed += conditionControl_Changed;
				ctrl.ColumnChanging += conditionControl_ColumnChanging;
				ctrl.ActionRequested += conditionControl_ActionRequested;
				ctrl.ValueChanging += conditionControl_ValueChanging;
				ctrl.ValueChanged += conditionControl_ValueChanged;
				ctrl.ErrorOccurred += conditionControl_ErrorOccurred;
				ctrl.DragStarted += conditionControl_DragStarted;

				ctrl.DragOver += conditionControl_DragOver;
				ctrl.DragEnter += delegate( object sender, DragEventArgs e )
				{
					_outerScrollviewer.StartScrolling();
				};
				ctrl.DragLeave += conditionControl_DragLeave;
				ctrl.Drop += conditionControl_Drop;

				// cache it
				_itemLookup.Add( cond, ctrl );
			}

			// Refreshes and validates every time the control is drawn, so a reused control shows
			// the current token.
			ctrl.RefreshDisplay();
			ctrl.Validate();

			// draw not if applicable
			if( cond.IsNegated )
			{
				// create not thing
				TextBlock knot = new TextBlock()
				{
					Text = "not",
					Height = 15		// hardcoded, the best kind
				};
				_panel.Children.Add( knot );
				// The "not" label takes the 40 units to the left of the block. The block itself is
				// shifted by 40 below.
				Canvas.SetLeft( knot, x );

				double knotY = startY + ( ctrl.GetItemHeight() - knot.Height ) / 2;

				Canvas.SetTop( knot, knotY );
			}

			// draw cond block
			_panel.Children.Add( ctrl );
			Canvas.SetLeft( ctrl, ( cond.IsNegated ? x + 40 : x ) );
			Canvas.SetTop( ctrl, startY );

			// force this front
			Panel.SetZIndex( ctrl, 1 );

			// Moves the shared Y cursor below this block for the next element.
			startY += ctrl.GetItemHeight();

			return ctrl;
		}

		/// <summary>
		/// Draws the And and Or drop areas below the tree.
		/// </summary>
		private void DrawLeftRightDropTargets()
		{
			_andControl = null;
			_orControl = null;

			if( ConditionTree == null || ConditionTree.Root == null )
			{
				return;
			}

			// The space left below the tree, less a 30-unit margin. If nothing is left, no And/Or
			// areas are drawn.
			double canvasHeight = _panel.ActualHeight - _y_OffsetToDarkMenuStrip - 30;

			if( canvasHeight <= 0 )
			{
				return;
			}

			// 20 on left, 20 on right, 20 in middle
			double childWidth =
				( _panel.ActualWidth - 60 ) / 2;

			if( childWidth <= 0 )
			{
				return;
			}

			_andControl =
				DrawGroupLeftRightDropTargets
				(
					ConditionGroupType.And,
					20,
					childWidth,
					canvasHeight
				);

			_orControl =
				DrawGroupLeftRightDropTargets
				(
					ConditionGroupType.Or,
					40 + childWidth,
					childWidth,
					canvasHeight
				);
		}

		private DragDropControl DrawGroupLeftRightDropTargets
		(
			ConditionGroupType type,
			double left,
			double width,
			double height
		)
		{
			DragDropControl ctrl = new DragDropControl( type );
			ctrl.Height = height;
			ctrl.Width = width;
			// The areas use the panel background so they blend in until they are shown.
			ctrl.SetBackground( _panel.Background );

			DragDropControl ddc = ctrl;

			ddc.Drop += andOrTarget_Drop;
			ddc.DragOver += andOrTarget_DragOver;
			ddc.DragEnter += andOrTarget_DragEnter;
			ddc.DragLeave += andOrTarget_DragLeave;

			_panel.Children.Add( ddc );
			Canvas.SetLeft( ddc, left );
			// Placed 15 below the end of the tree, the same offset panel_SizeChanged uses.
			Canvas.SetTop( ddc, _y_OffsetToDarkMenuStrip + 15 );

			// initially hidden
			ddc.Hide();

			return ddc;
		}

		/// <summary>
		/// Creates a drop target indicator that is associated with the given tree item;
		/// used when redrawing the tree and checking positions.
		/// The marker is a horizontal stripe that tells the user
		/// where a drop target will be during a drag/drop.
		/// </summary>
		private void CreateDropMarker
		(
			ConditionTreeItem item,
			bool isEnd,
			double x,
			double y
		)
		{
			DropMarker dropMark = new DropMarker( item, isEnd )
			{
				Background = _panel.Background
			};

			dropMark.Drop += dropMarker_Drop;
			dropMark.DragOver += dropMarker_DragOver;
			dropMark.DragEnter += dropMarker_DragEnter;
			dropMark.DragLeave += dropMarker_DragLeave;

			_panel.Children.Add( dropMark );

			Canvas.SetLeft( dropMark, x );
			Canvas.SetTop( dropMark, y );
			Panel.SetZIndex( dropMark, 0 );

			// Markers are fixed at 205 by 15, which is the size of the gap left between rows.
			dropMark.Height = 15;
			dropMark.Width = 205;

			// Each item has at most one start marker and one end marker. Adding a second with the
			// same key throws, so an item must not be drawn twice in one rebuild.
			_dropTargetLookup.Add( new Tuple<ConditionTreeItem, bool>( item, isEnd ), dropMark );
		}

		/// <summary>
		/// Deselects all items.
		/// </summary>
		public void ResetSelection()
		{
			DeselectAllItems();
		}

		/// <summary>
		/// Redraws the tree.
		/// </summary>
		public void RefreshView()
		{
			RebuildTreeView();
		}

		/// <summary>
		/// Starts dragging the condition of the given control.
		/// </summary>
		private void conditionControl_DragStarted( object sender, MouseEventArgs e )
		{
			try
			{
				ConditionTreeItemControl control = (ConditionTreeItemControl)sender;

				HookDragLeaveWatchControls();

				// Blocks until the drag ends. Moving and copying are both offered, and the target
				// sets the actual effect.
				DragDrop.DoDragDrop( this, control.GetConditionToken(), DragDropEffects.Copy | DragDropEffects.Move );

				UnhookDragLeaveWatchControls();

				if( _andControl != null && !_andControl.IsHidden() )
				{
					_andControl.Hide();
				}

				if( _orControl != null && !_orControl.IsHidden() )
				{
					_orControl.Hide();
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void panel_DragEnter( object sender, DragEventArgs e )
		{
			_outerScrollviewer.StartScrolling();
		}

		private void panel_DragLeave( object sender, DragEventArgs e )
		{
			_outerScrollviewer.StopScrolling();
		}

		/// <summary>
		/// Used to redraw the positioning area for the tree.
		/// </summary>
		private void panel_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			try
			{
				// guards
				if( _andControl != null && _orControl != null )
				{
					double canvasHeight = e.NewSize.Height - _y_OffsetToDarkMenuStrip - 30;
					double childWidth = ( e.NewSize.Width - 60 ) / 2;
					if( canvasHeight <= 0 || childWidth <= 0 )
					{
						// If there is no room, the areas are removed so that later drags find them
						// null and do not show them.
						_panel.Children.Remove( _andControl );
						_panel.Children.Remove( _orControl );
						_andControl = null;
						_orControl = null;
					}
					else
					{
						_andControl.Width = childWidth;
						_andControl.Height = canvasHeight;
						_orControl.Width = childWidth;
						_orControl.Height = canvasHeight;
						Canvas.SetLeft( _andControl, 20 );
						Canvas.SetTop( _andControl, _y_OffsetToDarkMenuStrip + 15 );
						Canvas.SetLeft( _orControl, 40 + childWidth );
						Canvas.SetTop( _orControl, _y_OffsetToDarkMenuStrip + 15 );
					}
				}
				else
				{
					DrawLeftRightDropTargets();
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// Draws a hint on the empty panel.
		/// </summary>
		private void panel_Paint( object sender, ObjectEventArgs<DrawingContext> e )
		{
			try
			{
				DrawingContext g = e.Object;

				// hint shown while the tree is empty
				if( ConditionTree != null && ConditionTree.Root == null )
				{
					FormattedText text = WpfUtil.FormatText
						(
							"Please drag conditions below to get started",
							FontFamily.ToString(),
							FontSize,
							false,
							false,
							_panel.ActualWidth - 20,
							_panel.ActualHeight - 20,
							TextAlignment.Center,
							(Brush)FindResource( "DarkestBrush" ),
							true
						);

					g.DrawText
					(
						text,
						new Point( 10, ( _panel.ActualHeight - text.Height ) / 2 )
					);
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// Allows a move onto the panel only while the tree is empty.
		/// </summary>
		private void panel_DragOver( object sender, DragEventArgs e )
		{
			try
			{
				// Marked handled so that containers do not override the effect. Moves are allowed
				// only onto an empty tree. Other drops are expected on markers, controls or the
				// And/Or areas.
				e.Handled = true;
				e.Effects = DragDropEffects.None;

				// empty conditions
				if( ConditionTree.Root == null )
				{
					e.Effects = DragDropEffects.Move;
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void dropMarker_DragOver( object sender, DragEventArgs e )
		{
			try
			{
				DropMarker control = (DropMarker)sender;
				ActivateDropMarker( control, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void dropMarker_DragEnter( object sender, DragEventArgs e )
		{
			_outerScrollviewer.StartScrolling();
		}

		/// <summary>
		/// Removes the highlight from the marker and clears the current marker.
		/// </summary>
		private void dropMarker_DragLeave( object sender, DragEventArgs e )
		{
			try
			{
				( (DropMarker)sender ).SetHighlighted( false );

				// Cleared so that a later drop does not go to a marker the mouse has already left.
				_currentDropMarker = null;
				e.Handled = true;
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void dropMarker_Drop( object sender, DragEventArgs e )
		{
			try
			{
				DropMarker control = (DropMarker)sender;
				DropOnMarker( control, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void andOrTarget_DragEnter( object sender, DragEventArgs e )
		{
			try
			{
				e.Handled = true;

				// Foreign data gets no highlight.
				if( !IsAcceptedDrag( e ) )
				{
					return;
				}

				( (DragDropControl)sender ).ShowActive();
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void andOrTarget_DragLeave( object sender, DragEventArgs e )
		{
			try
			{
				e.Handled = true;

				// Leaving the area puts it back from its active look to its plain shown look.
				if( !IsAcceptedDrag( e ) )
				{
					return;
				}

				( (DragDropControl)sender ).Show();
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_DragOver( object sender, DragEventArgs e )
		{
			try
			{
				ConditionTreeItemControl control = (ConditionTreeItemControl)sender;
				DropMarker marker = FindDropMarkerForCondition( control, e );
				ActivateDropMarker( marker, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_DragLeave( object sender, DragEventArgs e )
		{
			try
			{
				if( _currentDropMarker != null )
				{
					_currentDropMarker.SetHighlighted( false );
					_currentDropMarker = null;
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void conditionControl_Drop( object sender, DragEventArgs e )
		{
			try
			{
				ConditionTreeItemControl control = (ConditionTreeItemControl)sender;
				DropMarker marker = FindDropMarkerForCondition( control, e );
				DropOnMarker( marker, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void groupControl_DragOver( object sender, DragEventArgs e )
		{
			try
			{
				ConditionGroupControl control = (ConditionGroupControl)sender;
				DropMarker marker = FindDropMarkerForGroup( control, e );
				ActivateDropMarker( marker, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void groupControl_DragEnter( object sender, DragEventArgs e )
		{
			_outerScrollviewer.StartScrolling();
		}

		private void groupControl_DragLeave( object sender, DragEventArgs e )
		{
			try
			{
				if( _currentDropMarker != null )
				{
					_currentDropMarker.SetHighlighted( false );
					_currentDropMarker = null;
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		private void groupControl_Drop( object sender, DragEventArgs e )
		{
			try
			{
				ConditionGroupControl control = (ConditionGroupControl)sender;
				DropMarker marker = FindDropMarkerForGroup( control, e );
				DropOnMarker( marker, e );
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// Gets the drop marker at the start or end of the given item.
		/// </summary>
		/// <returns>Null if there is no such marker.</returns>
		private DropMarker FindDropMarker( ConditionTreeItem item, bool isEnd )
		{
			Tuple<ConditionTreeItem, bool> key = new Tuple<ConditionTreeItem, bool>( item, isEnd );

			if( !_dropTargetLookup.ContainsKey( key ) )
			{
				return null;
			}

			return _dropTargetLookup[key];
		}

		/// <summary>
		/// Gets the drop marker below the condition when the mouse is on its lower half,
		/// otherwise the marker above it.
		/// </summary>
		private DropMarker FindDropMarkerForCondition( ConditionTreeItemControl control, DragEventArgs e )
		{
			ConditionToken token = control.GetConditionToken();
			Point position = e.GetPosition( control );

			// The lower half targets the end marker of the condition. The upper half targets the
			// marker above it: the group's start marker for a first item, otherwise the end marker
			// of the previous item.
			if( position.Y > control.ActualHeight / 2 )
			{
				return FindDropMarker( token, true );
			}

			// A root token has no marker above it.
			if( token.ParentGroup == null )
			{
				return null;
			}

			if( ConditionTree.IsFirst( token, token.ParentGroup ) )
			{
				return FindDropMarker( token.ParentGroup, false );
			}

			ConditionTreeItem previous = ConditionTree.GetPreviousTo( token );
			if( previous != null )
			{
				return FindDropMarker( previous, true );
			}

			return null;
		}

		/// <summary>
		/// Gets the drop marker at the start of the group when the mouse is on its upper half,
		/// otherwise the marker after its last item.
		/// </summary>
		private DropMarker FindDropMarkerForGroup( ConditionGroupControl control, DragEventArgs e )
		{
			ConditionGroup group = control.GetGroup();

			// The upper half, including the exact middle, goes to the group's start marker. The
			// lower half goes to the end marker of the last item, which can be null if that item
			// is a group without an end marker.
			if( !( e.GetPosition( control ).Y > control.ActualHeight / 2 ) )
			{
				return FindDropMarker( group, false );
			}

			return FindDropMarker( group.Items.Last(), true );
		}

		/// <summary>
		/// Checks if the dragged data can be dropped on the tree.
		/// </summary>
		private bool IsAcceptedDrag( DragEventArgs e )
		{
			// Accepts the named external format as well as tokens and groups dragged from inside
			// the panel.
			return e.Data.GetDataPresent( ResourceStrings.Get( -1197693883 ) ) ||
				e.Data.GetDataPresent( typeof( ConditionToken ) ) ||
				e.Data.GetDataPresent( typeof( ConditionGroup ) );
		}

		/// <summary>
		/// Checks an incoming drag operation to see if it is accepted or not;
		/// if accepted, scrolls the panel or shows the And/Or drop areas
		/// below the tree.
		/// </summary>
		private void HandleGlobalDragOver( DragEventArgs e )
		{
			if( !IsAcceptedDrag( e ) )
			{
				return;
			}

			// An empty tree has no And/Or areas and no scrolling. panel_DragOver handles that
			// case.
			if( ConditionTree.Root == null )
			{
				return;
			}

			// While the content scrolls, the drag scrolls the view instead of showing the And/Or
			// areas.
			if( _outerScrollviewer.ComputedVerticalScrollBarVisibility == Visibility.Visible )
			{
				_outerScrollviewer.ScrollOnDrag( e );
				return;
			}

			// must have a sane height for the drop areas
			if( _panel.ActualHeight - _y_OffsetToDarkMenuStrip >= 30 && _andControl != null && _orControl != null )
			{
				if( e.GetPosition( _panel ).Y >= _y_OffsetToDarkMenuStrip )
				{
					if( _andControl.IsHidden() )
					{
						_andControl.Show();
					}

					if( _orControl.IsHidden() )
					{
						_orControl.Show();
					}
				}
				else
				{
					_andControl.Hide();
					_orControl.Hide();
				}
			}
		}

		public void AddDragLeaveWatchControls( Control[] list )
		{
			// Replaces the list, and sets AllowDrop so that these controls receive drag events at
			// all.
			_dragLeaveWatchList.Clear();

			foreach( var i in list )
			{
				i.AllowDrop = true;
				_dragLeaveWatchList.Add( i );
			}
		}

		private void HookDragLeaveWatchControls()
		{
			foreach( var c in _dragLeaveWatchList )
			{
				c.DragOver += dragLeaveControl_DragOver;
				c.Drop += dragLeaveControl_Drop;
			}
		}

		private void UnhookDragLeaveWatchControls()
		{
			foreach( var c in _dragLeaveWatchList )
			{
				c.DragOver -= dragLeaveControl_DragOver;
				c.Drop -= dragLeaveControl_Drop;
			}
		}

		/// <summary>
		/// Marks the drop with a move for incoming data objects that could be a ConditionToken.
		/// </summary>
		private void dragLeaveControl_DragOver( object sender, DragEventArgs e )
		{
			try
			{
				// Only tokens and groups from this panel get a move effect on watched controls.
				// Other data keeps the default effect.
				if( e.Data.GetDataPresent( typeof( ConditionToken ) ) || e.Data.GetDataPresent( typeof( ConditionGroup ) ) )
				{
					e.Effects = DragDropEffects.Move;
					e.Handled = true;
				}
			}
			catch( Exception ex )
			{
				OnErrorOccurred( ex, null );
			}
		}

		/// <summary>
		/// Checks if there are any actions for the undo stack to perform.
		/// </summary>
		public bool CanUndo()
		{
			return _history.CanUndo();
		}

		/// <summary>
		/// Performs an undo of the last action.
		/// </summary>
		public void DoUndo()
		{
			// The history restores the model. The view still has to be rebuilt and listeners
			// notified here.
			_history.Undo();

			// force a redraw
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Checks if there are any undone actions to redo.
		/// </summary>
		public bool CanRedo()
		{
			return _history.CanRedo();
		}

		/// <summary>
		/// Performs a redo of the last undone action.
		/// </summary>
		public void DoRedo()
		{
			_history.Redo();

			// force a redraw
			RebuildTreeView();

			OnTreeChanged( EventArgs.Empty );
		}

		protected void OnSelectionChanged( EventArgs e )
		{
			// The handler is copied to a local first, so that an unsubscribe happening at the same
			// time cannot null it between the check and the call.
			EventHandler handler = SelectionChanged;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected void OnTreeChanged( EventArgs e )
		{
			EventHandler handler = TreeChanged;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected void OnActionRequested( EventArgs e )
		{
			EventHandler handler = ActionRequested;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected void OnErrorOccurred( BrowserErrorArgs e )
		{
			BrowserErrorHandler handler = ErrorOccurred;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected void OnErrorOccurred( Exception exception, string message )
		{
			OnErrorOccurred( new BrowserErrorArgs( exception, message ) );
		}
	}
}
