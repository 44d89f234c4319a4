/*
 * Builds the catalog panel of action buttons, which users click, drag or open a context menu on to
 * add workflow actions to the work area. The constructor builds a scroll viewer around a
 * container. The container first holds the main panel, then an optional extended-search checkbox
 * and extended panel that are appended later. Callers fill the panels with Clear, AddActionButton,
 * AddCategoryHeader and similar methods. Every button shares one context menu whose Tag records
 * the button that opened it. Favorite and hidden state live in Global.Configuration, and changes
 * to them are announced through ItemStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using App.Dialogs;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Licensing;
using Morph.Workflow.Workspace;
using Morph.Workflow.WorkArea;

namespace Morph.ActionCatalog
{
	internal partial class AddActionButtonsControl : UserControl
	{
		/// <summary>
		/// The work area is captured once here and used later to place new actions and to show drop
		/// zones during drags.
		/// </summary>
		public AddActionButtonsControl()
		{
			_workArea = Global.WorkArea;

			_stackPanelContainer = ControlFactory.CreateStackPanel(
				Orientation.Vertical,
				new Thickness(10, 0, 10, 0),
				null,
				HorizontalAlignment.Stretch,
				VerticalAlignment.Stretch);
			_scrollViewer = ControlFactory.CreateScrollViewer(_stackPanelContainer, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
			_scrollViewer.HandleMouseWheelLocally();

			_nonExtendedActionsPanel = ControlFactory.CreateStackPanel(
				Orientation.Vertical,
				new Thickness(10, 0, 10, 0),
				null,
				HorizontalAlignment.Stretch,
				VerticalAlignment.Stretch);
			// The main panel is the container's first child, so content appended by
			// AddExtendedSearchBlock always appears below it.
			_stackPanelContainer.Children.Add(_nonExtendedActionsPanel);

			// A single menu serves every button; HandleContextMenuOpening must run before any
			// item's click handler, because each handler reads the button from _menu.Tag.
			_menu = new ContextMenu();
			_mnuUse = ControlFactory.CreateMenuItem(Localizer.Localize("AddAction::UseActionLabel"), mnuUse_Click, null, null);
			_menu.Items.Add(_mnuUse);
			_mnuHelp = ControlFactory.CreateMenuItem(Localizer.Localize("AddAction::ShowHelpLabel"), mnuHelp_Click, null, null);
			_menu.Items.Add(_mnuHelp);
			_mnuAddToFavorites = ControlFactory.CreateMenuItem(Localizer.Localize("AddAction::AddToFavoritesLabel"), mnuAddToFavorites_Click, null, null);
			_menu.Items.Add(_mnuAddToFavorites);
			_mnuRemoveFromFavorites = ControlFactory.CreateMenuItem(Localizer.Localize("AddAction::RemoveFromFavoritesLabel"), mnuRemoveFromFavorites_Click, null, null);
			_menu.Items.Add(_mnuRemoveFromFavorites);
			_mnuHide = ControlFactory.CreateMenuItem(Localizer.Localize("AddAction::HideActionLabel"), mnuHide_Click, null, null);
			_menu.Items.Add(_mnuHide);

			Content = _scrollViewer;
		}

		/// <summary>
		/// Call at most once, after construction: it creates the checkbox and extended panel, and
		/// until then every extended-panel operation is skipped.
		/// </summary>
		public void AddExtendedSearchBlock()
		{
			_chkExtendedSearch = ControlFactory.CreateCheckBox(
				Localizer.Localize("AddAction::UseExtendedSearch"),
				Global.Configuration.UseExtendedSearch,
				new Thickness(10),
				null,
				HorizontalAlignment.Left,
				VerticalAlignment.Center,
				null,
				null
			);
			// Both states raise SearchOptionsChanged with the new checkbox value, so listeners can
			// rerun the search.
			_chkExtendedSearch.Checked += (s, e) => OnSearchOptionsChanged(useExtendedSearch: true);
			_chkExtendedSearch.Unchecked += (s, e) => OnSearchOptionsChanged(useExtendedSearch: false);

			_stackPanelContainer.Children.Add(_chkExtendedSearch);

			_extendedActionsPanel = ControlFactory.CreateStackPanel(
				Orientation.Vertical,
				new Thickness(10, 0, 10, 0),
				null,
				HorizontalAlignment.Stretch,
				VerticalAlignment.Stretch);
			_stackPanelContainer.Children.Add(_extendedActionsPanel);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Letter keys jump between buttons whose display name starts with that letter, and
			// pressing the same letter again cycles through them.
			bool isKeyboardChar = e.Key >= Key.A && e.Key <= Key.Z;
			if (isKeyboardChar)
			{
				string prefix = e.Key.ToString();
				// Every Button in the main panel must carry an ActionMapping in Tag, or this cast
				// throws; header text blocks are not Buttons and are skipped.
				var buttons = _nonExtendedActionsPanel.Children.OfType<Button>().Where(b => ((ActionMapping)b.Tag).DisplayName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)).ToList();
				if (CollectionChecks.AnyItem(buttons))
				{
					Button focusedButton = GetFocusedActionButton();
					if (focusedButton != null && buttons.Contains(focusedButton))
					{
						int focusedIdx = buttons.IndexOf(focusedButton);
						// Wraps around: with matches "Sort" and "Split" and "Split" focused (index
						// 1 equals Count - 1), pressing S returns focus to "Sort".
						if (focusedIdx == buttons.Count - 1)
							buttons[0].Focus();
						else
							buttons[focusedIdx + 1].Focus();
					}
					else
					{
						// When focus is elsewhere or on a button that does not match, the first
						// match gets focus.
						buttons[0].Focus();
					}
				}
			}

			base.OnKeyDown(e);
		}


		#region Context Menu Stuff

		/// <summary>
		/// Runs both for a right-click and for the button's menu arrow, so menu state always
		/// matches the button about to be acted on.
		/// </summary>
		private void HandleContextMenuOpening(ActionButton btn)
		{
			var mapping = (ActionMapping)btn.Tag;
			bool isFavorite = IsFavoriteAction(mapping.TypeName);

			// Exactly one of the two favorite items is visible, depending on the current
			// configuration state.
			WpfUtil.SetVisibility(!isFavorite, _mnuAddToFavorites);
			WpfUtil.SetVisibility(isFavorite, _mnuRemoveFromFavorites);

			_menu.Tag = btn;
			// Both favorite items get the same type name, so either Tag can be read when removing.
			_mnuAddToFavorites.Tag = mapping.TypeName;
			_mnuRemoveFromFavorites.Tag = mapping.TypeName;
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			var mapping = (ActionMapping)((ActionButton)sender).Tag;
			AddAction(mapping);
		}

		private void btnAdd_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			HandleContextMenuOpening((ActionButton)sender);
		}

		private void btnAdd_MenuButtonClick(object sender, EventArgs e)
		{
			HandleContextMenuOpening((ActionButton)sender);
		}

		/// <summary>
		/// The handler updates the configuration first, then refreshes the button's star so the two
		/// stay in step.
		/// </summary>
		private void mnuAddToFavorites_Click(object sender, RoutedEventArgs e)
		{
			var btn = (ActionButton)_menu.Tag;

			AddToFavorites((string)_mnuAddToFavorites.Tag);

			btn.IsFavorite = true;
		}

		private void mnuRemoveFromFavorites_Click(object sender, RoutedEventArgs e)
		{
			var btn = (ActionButton)_menu.Tag;

			RemoveFromFavorites((string)_mnuAddToFavorites.Tag);

			btn.IsFavorite = false;
		}

		private void mnuUse_Click(object sender, RoutedEventArgs e)
		{
			ActionMapping mapping = (ActionMapping)((ActionButton)_menu.Tag).Tag;
			AddAction(mapping);
		}

		private void mnuHelp_Click(object sender, RoutedEventArgs e)
		{
			ActionMapping mapping = (ActionMapping)((ActionButton)_menu.Tag).Tag;
			Global.OpenActionHelp(mapping.HelpId);
		}

		/// <summary>
		/// Hiding persists in configuration and drops the button from the main panel at once;
		/// already hidden types return early, so no duplicate event is raised.
		/// </summary>
		private void mnuHide_Click(object sender, RoutedEventArgs e)
		{
			var btn = (ActionButton)_menu.Tag;
			var mapping = (ActionMapping)btn.Tag;

			if (IsHiddenAction(mapping.TypeName))
				return;

			Global.Configuration.ActionCatalog.HideAction(mapping.TypeName);
			_nonExtendedActionsPanel.Children.Remove(btn);

			OnItemStateChanged(mapping.TypeName, ItemState.Hidden);
		}

		#endregion


		/// <summary>
		/// Finds first <c>ActionButton</c> in this <c>AddActionButtonsControl</c> and moves focus
		/// to this <c>ActionButton</c>.
		/// </summary>
		/// <returns>True, if focus was moved; false, otherwise.</returns>
		public bool FocusFirstActionButton()
		{
			var button = _nonExtendedActionsPanel.Children.OfType<Button>().FirstOrDefault();
			if (button != null)
			{
				button.Focus();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the focused element only when it is a Button bound to an ActionMapping, which
		/// filters out checkboxes and other focusable elements.
		/// </summary>
		private Button GetFocusedActionButton()
		{
			var focusedButton = Keyboard.FocusedElement as Button;

			if (focusedButton == null || (!(focusedButton.Tag is ActionMapping)))
			{
				return null;
			}

			return focusedButton;
		}

		/// <summary>
		/// Removes all action mapping buttons from the control.
		/// </summary>
		public void Clear()
		{
			// Scrolls back to the top so a new result list starts in view; all children of the
			// main panel are removed, including headers and messages, not only buttons.
			_scrollViewer.ScrollToHome();
			_nonExtendedActionsPanel.Children.Clear();
			_extendedActionsPanel?.Children.Clear();
		}

		/// <summary>
		/// Adds an action mapping as an action button to the end of the collection.
		/// </summary>
		public void AddActionButton(ActionMapping mapping, double left = 0)
		{
			AddActionButton(mapping, descriptor: null, left);
		}

		/// <summary>
		/// Adds an action mapping as an action button to the end of the collection.
		/// <c>ActionDescriptor</c> is taken into account while appearing action button.
		/// </summary>
		public void AddActionButton(ActionMapping mapping, AddActionButtonsControl.ActionDescriptor? descriptor, double left)
		{
			AddActionButton(mapping, descriptor, left, isExtended: false);
		}

		/// <summary>
		/// Adds an extended action mapping as an action button to the end of the collection.
		/// </summary>
		public void AddExtendedActionButton(ActionMapping mapping, AddActionButtonsControl.ActionDescriptor? descriptor, double left)
		{
			AddActionButton(mapping, descriptor, left, isExtended: true);
		}

		/// <summary>
		/// Null mappings and hidden types are skipped silently, which keeps hidden actions out of
		/// every listing built through these methods.
		/// </summary>
		private void AddActionButton(ActionMapping mapping, AddActionButtonsControl.ActionDescriptor? descriptor, double left, bool isExtended)
		{
			if (mapping == null || IsHiddenAction(mapping.TypeName))
				return;

			var btn = new ActionButton
			          {
			          	Title = mapping.DisplayName,
			          	Description = mapping.MiniHelp,
			          	Image = mapping.Image,
			          };
			btn.HelpId = mapping.HelpId;
			// The left argument indents the button, so callers can nest buttons under headers.
			btn.Margin = new Thickness(left, 3, 0, 0);
			btn.Padding = new Thickness(3);
			btn.Tag = mapping;
			btn.HorizontalAlignment = HorizontalAlignment.Stretch;
			btn.ContextMenu = _menu;
			// New buttons follow the current ShowDescriptions setting, so a setting changed
			// earlier also applies to later searches.
			btn.ShowDescription = _showDescriptions;
			// The lock is shown only when both hold: a free licence and a mapping marked as
			// licence-restricted.
			btn.IsLocked = LicenseManager.LicenseInfo.IsFreeVersion() && mapping.IsLicenseRestricted;
			btn.IsFavorite = IsFavoriteAction(mapping.TypeName);

			if (descriptor.HasValue)
			{
				// The descriptor adds a header line; for the two Output kinds the float value is
				// formatted into the localized text, while Plain uses the text as is.
				switch (descriptor.Value.GetKind())
				{
					case ActionDescriptor.DescriptorKind.Plain:
						btn.SetHeaderForDescriptor(Localizer.Localize("AddActionDescriptor::Plain"));
						break;

					case ActionDescriptor.DescriptorKind.OutputLeft:
						btn.SetHeaderForDescriptor(string.Format(Localizer.Localize("AddActionDescriptor::OutputLeft"), descriptor.Value.GetValue()));
						break;

					case ActionDescriptor.DescriptorKind.OutputRight:
						btn.SetHeaderForDescriptor(string.Format(Localizer.Localize("AddActionDescriptor::OutputRight"), descriptor.Value.GetValue()));
						break;
				}
			}

			btn.Click += btnAdd_Click;
			btn.ContextMenuOpening += btnAdd_ContextMenuOpening;
			btn.MenuButtonClick += btnAdd_MenuButtonClick;
			btn.BigMouseMove += btnAdd_BigMouseMove;
			btn.DragEnter += btnAdd_DragEnter;
			btn.DragLeave += btnAdd_DragLeave;
			btn.DragOver += btnAdd_DragOver;
			btn.Drop += btnAdd_Drop;

			// If AddExtendedSearchBlock was never called, extended buttons are silently dropped.
			if (isExtended == false)
				_nonExtendedActionsPanel.Children.Add(btn);
			else
				_extendedActionsPanel?.Children.Add(btn);
		}

		/// <summary>
		/// Adds a category header before the group of mappings with the given category name.
		/// </summary>
		public void AddCategoryHeader(string categoryName)
		{
			var header = ControlFactory.CreateTextBlock(
				categoryName,
				new Thickness(0, 10, 10, 5),
				HorizontalAlignment.Stretch,
				VerticalAlignment.Center,
				false,
				false,
				true,
				null,
				null
			);

			_nonExtendedActionsPanel.Children.Add(header);
		}

		/// <summary>
		/// Adds a control to the catalog control.
		/// </summary>
		public void AddControl(FrameworkElement ctl)
		{
			_nonExtendedActionsPanel.Children.Add(ctl);
		}

		/// <summary>
		/// Adds an action to work area based on mapping configurations.
		/// </summary>
		private void AddAction(ActionMapping mapping)
		{
			// A fresh action instance is created for every add, so repeated clicks never share one
			// object.
			var action = (ActionBase)Activator.CreateInstance(mapping.ActionType);
			action.AutoStatus = ActionStatusResolver.ResolveAutoStatus(mapping);

			// Analysis mode bypasses all table selection logic and always targets the selected
			// table control.
			if (_workArea.AnalysisMode)
			{
				_workArea.AddActionToTable(_workArea.SelectedTableControl, action);
				return;
			}

			WorkspaceTableControl targetTableControl = null;

			if (_workArea.SelectedTable != null)
			{
				targetTableControl = _workArea.SelectedTableControl;
			}
			else if (_workArea.SelectedGroup != null && _workArea.SelectedGroup.Tables.Count == 1 && !mapping.CanCreateWorkspace)
			{
				targetTableControl = _workArea.SelectedWorkspace.WorkspaceTableControls[0];
			}

			// if none of tables are selected
			if (!mapping.CanCreateWorkspace && targetTableControl == null && !CollectionUtil.IsListNullOrEmpty(_workArea.Module.Tables))
			{
				// show Add Action dialog
				Morph.CSContracts.Table operatedTable = null;
				string groupName = _workArea.SelectedGroup != null ? _workArea.SelectedGroup.Name : string.Empty;
				//initialize the dialog with the current group name
				bool tableSelected = AddActionDialog.ShowDialog(_workArea.Module.Tables, ref operatedTable, _workArea.Module.Groups, groupName, Window.GetWindow(this));

				// Cancelling the dialog aborts the add entirely; confirming without picking a
				// table leaves the target null, and the action then goes to a new table below.
				if (!tableSelected)
					return;

				if (operatedTable != null)
				{
					targetTableControl = _workArea.FindTableControlByTable(operatedTable);
				}
			}

			// Workspace-creating actions, and actions that still have no target, start a new table
			// in the selected workspace instead.
			if (mapping.CanCreateWorkspace || targetTableControl == null)
				_workArea.AddTableToSelectedWorkspace(action);
			else
				_workArea.AddActionToTable(targetTableControl, action);
		}

		/// <summary>
		/// Sets action type as favorite one by its type name.
		/// </summary>
		private void AddToFavorites(string typeName)
		{
			// The guard prevents a duplicate ItemStateChanged event when the type is already a
			// favorite.
			if (IsFavoriteAction(typeName))
				return;

			Global.Configuration.ActionCatalog.FavoriteAction(typeName);
			OnItemStateChanged(typeName, ItemState.Favorite);
		}

		/// <summary>
		/// Removes action type from favorites by its type name.
		/// </summary>
		private void RemoveFromFavorites(string typeName)
		{
			// Removing a type that is not a favorite is a no-op and raises no event.
			if (IsFavoriteAction(typeName) == false)
				return;

			Global.Configuration.ActionCatalog.RemoveFromFavorites(typeName);
			OnItemStateChanged(typeName, ItemState.Normal);
		}

		/// <summary>
		/// Gets whether this control has at least one <c>ActionButton</c> in its collection.
		/// </summary>
		public bool HasActionButtons
		{
			get { return CollectionChecks.AnyItem(ActionButtons); }
		}

		/// <summary>
		/// Gets collection of <c>ActionButton</c> in this <c>AddActionButtonsControl</c>.
		/// </summary>
		public List<ActionButton> ActionButtons
		{
			// Only the main panel is inspected, and a new list is built on each call, so changes
			// to it do not affect the panel.
			get { return _nonExtendedActionsPanel.Children.OfType<ActionButton>().ToList(); }
		}

		/// <summary>
		/// Gets collection of <c>ActionMapping</c> in this <c>AddActionButtonsControl</c>.
		/// </summary>
		public List<ActionMapping> ActionMappings
		{
			get { return ActionButtons.Select(b => (ActionMapping)b.Tag).ToList(); }
		}

		/// <summary>
		/// Determines whether the specified action type is in favorites list.
		/// </summary>
		public bool IsFavoriteAction(string typeName)
		{
			return Global.Configuration.ActionCatalog.IsFavorite(typeName);
		}

		/// <summary>
		/// Determines whether the specified action type is in hidden actions list.
		/// </summary>
		public bool IsHiddenAction(string typeName)
		{
			return Global.Configuration.ActionCatalog.IsHidden(typeName);
		}

		/// <summary>
		/// Gets or sets whether action descriptors should be shown.
		/// </summary>
		public bool ShowDescriptions
		{
			get { return _showDescriptions; }
			set
			{
				_showDescriptions = value;

				foreach (var btn in _nonExtendedActionsPanel.Children.OfType<ActionButton>())
				{
					btn.ShowDescription = _showDescriptions;
					// A button whose description is hidden gets the mini-help as a tooltip, so the
					// text remains reachable; only the main panel is updated.
					btn.ToolTip = !btn.IsDescriptionVisible ? ((ActionMapping)btn.Tag).MiniHelp : null;
				}
			}
		}

		// drag-n-drop related members

		/// <summary>
		/// Gets or sets whether dragging action buttons from catalog in order to place them in specified order is allowed.
		/// </summary>
		public bool AllowInternalDragDrop { get; set; }

		/// <summary>
		/// Override handler to manage showing/hiding the scrollbar during action button drag operations.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			if (AllowInternalDragDrop)
				_scrollViewer.ShowHorizontalScrollbar();

			base.OnDragEnter(e);
		}

		/// <summary>
		/// Override handler to manage showing/hiding the scrollbar during action button drag operations.
		/// </summary>
		protected override void OnDragLeave(DragEventArgs e)
		{
			if (AllowInternalDragDrop)
				_scrollViewer.HideHorizontalScrollbar();

			base.OnDragLeave(e);
		}

		/// <summary>
		/// Override handler to manage showing/hiding the scrollbar during action button drag operations.
		/// </summary>
		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			if (AllowInternalDragDrop)
			{
				// During an internal drag, data without the catalog's ActionMapping format returns
				// before base handling, so no scroll response occurs.
				if (!e.Data.GetDataPresent(typeof(ActionMapping)))
					return;

				_scrollViewer.RespondToDragDrop(e);
			}

			base.OnPreviewDragOver(e);
		}

		/// <summary>
		/// Starts a drag carrying a new action in a List&lt;ActionBase&gt;; the mapping is attached
		/// as a second format only when internal reordering is allowed.
		/// </summary>
		private void btnAdd_BigMouseMove(object sender, MouseEventArgs e)
		{
			var btn = (ActionButton)sender;
			var mapping = (ActionMapping)btn.Tag;

			var action = (ActionBase)Activator.CreateInstance(mapping.ActionType);
			action.AutoStatus = ActionStatusResolver.ResolveAutoStatus(mapping);

			_workArea.SelectedWorkspace.ShowActionDropZones();

			var data = new DataObject(typeof(List<ActionBase>),
			                          new List<ActionBase> { action });

			if (AllowInternalDragDrop)
				data.SetData(typeof(ActionMapping), mapping);

			// DoDragDrop blocks until the drop finishes or is cancelled, so drop zones are hidden
			// only after the whole drag has ended.
			DragDrop.DoDragDrop(btn, data, DragDropEffects.Move);
			_workArea.SelectedWorkspace.HideActionDropZones();
		}

		private void btnAdd_DragEnter(object sender, DragEventArgs e)
		{
			if (!AllowInternalDragDrop)
				return;

			// Setting the flag cancels any pending adorner removal queued by a DragLeave on the
			// button just left.
			_dragInProgress = true;
		}

		private void btnAdd_DragLeave(object sender, DragEventArgs e)
		{
			if (!AllowInternalDragDrop)
				return;

			_scrollViewer.HideHorizontalScrollbar();

			if (e.Data.GetDataPresent(typeof(ActionMapping)))
			{
				var btn = (ActionButton)sender;

				// Clearing the flag and deferring the check through the dispatcher lets a
				// DragEnter on a neighbouring button set it back first, so the adorner is removed
				// only when the drag has left all buttons.
				_dragInProgress = false;
				btn.Dispatcher.BeginInvoke((Action)
				                           (() =>
				                            	{
				                            		if (!_dragInProgress)
				                            			RemoveInsertionAdorner();
				                            	}));

				// Marking the event handled keeps it from bubbling further as unhandled.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Works in button order rather than panel order, because headers sit between buttons.
		/// Example: children [header, A, B, header, C] and Move(C, 0) removes C at panel index 4
		/// and inserts it at 1, giving [header, C, A, B, header].
		/// </summary>
		private bool Move(ActionButton btn, int newIndex)
		{
			List<ActionButton> buttons = ActionButtons;

			int index = buttons.IndexOf(btn);
			// Returns false for a button not in the main panel, or for a target past the last
			// button.
			if (index == -1 || newIndex > buttons.Count - 1)
				return false;

			int panelIndex = _nonExtendedActionsPanel.Children.IndexOf(btn);
			int targetPanelIndex = _nonExtendedActionsPanel.Children.IndexOf(buttons[newIndex]);
			_nonExtendedActionsPanel.Children.RemoveAt(panelIndex);
			_nonExtendedActionsPanel.Children.Insert(targetPanelIndex, btn);

			// Derived classes are told the new button index, not the panel index.
			HandleItemMoved((ActionMapping)btn.Tag, newIndex);

			return true;
		}

		public void AddInsertionAdorner(ActionButton btn, bool afterItem)
		{
			// Only one adorner exists at a time; later calls are ignored until
			// RemoveInsertionAdorner clears it.
			if (_insertionAdorner == null)
			{
				_insertionAdorner = new InsertionAdorner(btn, afterItem, 0.0, afterItem ? 2 : -2);
				// The target button is brought into view, so the insertion marker is visible while
				// scrolling during the drag.
				btn.BringIntoView();
				AdornerLayer.GetAdornerLayer(this).Add(_insertionAdorner);
			}
		}

		public void RemoveInsertionAdorner()
		{
			if (_insertionAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(this).Remove(_insertionAdorner);
				_insertionAdorner = null;
			}
		}

		/// <summary>
		/// Called to let derived classes know that item has been moved in the control.
		/// </summary>
		protected virtual void HandleItemMoved(ActionMapping mapping, int newIndex)
		{
		}

		#region Events

		/// <summary>
		/// Occurs when some item has been added to favorites, removed from favorites or hidden.
		/// </summary>
		public event ObjectEventHandler<Tuple<string, ItemState>> ItemStateChanged;

		/// <summary>
		/// Raises the <c>ItemStateChanged</c> event.
		/// </summary>
		protected void OnItemStateChanged(ObjectEventArgs<Tuple<string, ItemState>> e)
		{
			if (ItemStateChanged != null)
				ItemStateChanged(this, e);
		}

		/// <summary>
		/// Raises the <c>ItemStateChanged</c> event.
		/// </summary>
		protected void OnItemStateChanged(string typeName, ItemState state)
		{
			OnItemStateChanged(new ObjectEventArgs<Tuple<string, ItemState>>(new Tuple<string, ItemState>(typeName, state)));
		}

		/// <summary>
		/// Occurs when search options has been changed.
		/// </summary>
		public event EventHandler SearchOptionsChanged;

		/// <summary>
		/// Raises the <c>SearchOptionsChanged</c> event.
		/// </summary>
		protected virtual void OnSearchOptionsChanged(bool useExtendedSearch)
		{
			if (SearchOptionsChanged != null)
				SearchOptionsChanged(this, new BoolEventArgs(useExtendedSearch));
		}

		#endregion

		public void AddNoMatchingActionsMessage()
		{
			var message = ControlFactory.CreateTextBlock(
				Localizer.Localize("AddAction::NoMatchingActions"),
				new Thickness(10),
				HorizontalAlignment.Stretch,
				VerticalAlignment.Center,
				false,
				false,
				true,
				null,
				null
			);
			message.FontSize = 15;

			_nonExtendedActionsPanel.Children.Add(message);
		}

		public void ClearExtendedSearch()
		{
			_extendedActionsPanel?.Children.Clear();
		}

		public void ShowExtendedSearch(bool useExtendedSearch)
		{
			if (_chkExtendedSearch == null || _extendedActionsPanel == null)
				return;

			_extendedActionsPanel.Visibility = useExtendedSearch ? Visibility.Visible : Visibility.Collapsed;
		}

		private readonly StackPanel _nonExtendedActionsPanel;
		/// <summary>
		/// Null until AddExtendedSearchBlock runs, which is why every use of it is null-checked.
		/// </summary>
		private StackPanel _extendedActionsPanel;
		private readonly StackPanel _stackPanelContainer;
		private readonly ContentHost _scrollViewer;
		private readonly WorkAreaControl _workArea;
		private readonly ContextMenu _menu;
		private readonly MenuItem _mnuUse;
		private readonly MenuItem _mnuHelp;
		private readonly MenuItem _mnuAddToFavorites;
		private readonly MenuItem _mnuRemoveFromFavorites;
		private readonly MenuItem _mnuHide;
		private InsertionAdorner _insertionAdorner;

		/// <summary>
		/// Shared by the drag-enter and deferred drag-leave handlers to tell whether the drag moved
		/// on to another button.
		/// </summary>
		private bool _dragInProgress;
		/// <summary>
		/// Defaults to true, so descriptions are shown until the setter is used.
		/// </summary>
		private bool _showDescriptions = true;
		private FlagCheckBox _chkExtendedSearch;

		/// <summary>
		/// Passed by value as a nullable argument; its default has the Plain kind and a value of 0,
		/// which adds the plain header.
		/// </summary>
		public struct ActionDescriptor
		{
			private DescriptorKind _kind;
			private float _value;

			public DescriptorKind GetKind()
			{
				return _kind;
			}

			public void SetKind(DescriptorKind kind)
			{
				_kind = kind;
			}

			public float GetValue()
			{
				return _value;
			}

			public void SetValue(float value)
			{
				_value = value;
			}

			public enum DescriptorKind
			{
				Plain = 0,
				OutputLeft = 1,
				OutputRight = 2,
			}
		}
	}
}
