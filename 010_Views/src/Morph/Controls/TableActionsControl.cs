/*
 * Builds a vertical, scrollable list of numbered buttons, one for each action in
 * TableControl.Table.Actions. Each button is followed by a note display when its action has a
 * note, and an add button comes last when CanAdd is set. Refresh rebuilds the whole list and
 * restores the scroll offset that scrollViewer_ScrollChanged stores on TableControl. Clicking a
 * button navigates WorkArea to its action. Pressing the left button and moving starts a drag
 * through an ActionDragDropHelper, and the per-button drag events reach that helper only while it
 * exists. TableControl must be set before Refresh, and WorkArea before any click or drag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Editors;
using Morph.Controls.Workspace;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Loading;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
	/// <summary>
	/// Control that contains the list of buttons to switch the user control to a different action.
	/// </summary>
	internal class TableActionsControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Holds the action buttons, their note displays and the add label in display order, so its
		/// children do not map one-to-one to actions; ActionButtons filters them by type.
		/// </summary>
		private readonly StackPanel _stackPanel;
		private readonly ActionsScrollViewer _scrollViewer;

		/// <summary>
		/// Non-null only while a drag started from one of these buttons is in progress. Refresh
		/// returns early while it is set, and the drag handlers use null-conditional calls so they
		/// ignore drags that did not start here.
		/// </summary>
		private ActionDragDropHelper _dragDropHelper;

		#endregion

		#region Constructors

		public TableActionsControl()
		{
			_stackPanel = ControlFactory.NewStackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0));
			_scrollViewer = ControlFactory.NewScrollViewer(_stackPanel,
				verticalScrollBarVisibility: ScrollBarVisibility.Auto,
				horizontalScrollBarVisibility: ScrollBarVisibility.Disabled);
			_scrollViewer.AddScrollSupport();

			Content = _scrollViewer;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the table control this sidebar control is in.
		/// </summary>
		public WorkspaceTableControl TableControl { get; set; }

		/// <summary>
		/// Gets or sets the workspace area that is parent to this control.
		/// </summary>
		public WorkArea.WorkAreaControl WorkArea { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the table can have more actions added to it.
		/// </summary>
		public bool CanAdd { get; set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Records every scroll position on TableControl so the next Refresh can restore it after
		/// all children are rebuilt.
		/// </summary>
		private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			TableControl.SidebarVerticalScrollOffset = _scrollViewer.VerticalOffset;
		}

		public void Refresh()
		{
			// btnAction_Drop clears the helper before calling Refresh, so the refresh after a drop
			// still runs.
			if (_dragDropHelper != null) return; // do not refresh when dragging
			_stackPanel.Children.Clear();

			// Numbers start at 1 and advance once per action, not per child. The third action is
			// formatted with 3 as the first argument and its LongDisplayName as the second.
			int actionNumber = 1;
			foreach (ActionBase action in TableControl.Table.Actions)
			{
				string caption = string.Format(Localizer.Localize("ActionNrAction"), actionNumber, action.LongDisplayName);
				ActionButton btn = new ActionButton
				                          	{
				                          		Text = caption,
				                          		Image = ActionIcons.GetImage(action),
				                          		ToolTip = caption.AbbreviateWithEllipsis(150),
				                          		Tag = action
				                          	};
				btn.SetPadding(2);
				// Only the button whose action is the table's active action starts out
				// highlighted.
				btn.SetIsSelected(action == TableControl.ActiveAction);
				btn.SetDragGripMargin(new Thickness(5));

				btn.Click += btnAction_Click;
				btn.AddBigMouseMoveHandler(btnAction_BigMouseMove); // move to start drag
				btn.DragEnter += btnAction_DragEnter;
				btn.DragLeave += btnAction_DragLeave;
				btn.DragOver += btnAction_DragOver;
				btn.Drop += btnAction_Drop;
				_stackPanel.Children.Add(btn);
				actionNumber++;

				ActionVisualState.AddToolTipProcessingInstructions(btn);

				// show action's note, if any
				if (!string.IsNullOrEmpty(action.Note))
				{
					// The note is added as its own child right after its button, which is why
					// buttons are later found through their Tag and not by child index.
					var note = new NoteDisplayControl { Note = action.Note, Margin = new Thickness(48, 3, 0, 3) };
					_stackPanel.Children.Add(note);
				}
			}

			// add the button to add an action, which is always the last button
			if (CanAdd)
			{
				string addCaption = Localizer.Localize("AddAction");

				ImageLabel btnAdd = ControlFactory.NewImageLabel(
					addCaption,
					ImageResources.GetImageSource("Images/Add.png"),
					Localizer.LocalizeDouble("AddActionToolTip", 140),
					null,
					28,
					28,
					new Thickness(0, 10, 5, 0),
					new Thickness(3),
					HorizontalAlignment.Center,
					VerticalAlignment.Center,
					"",
					Orientation.Horizontal,
					null,
					btnAdd_Click);

				_stackPanel.Children.Add(btnAdd);
			}

			// keep scroll offset through refresh
			_scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
			// The handler is removed and then added again, so it stays subscribed exactly once
			// however often Refresh runs, including on the first call.
			_scrollViewer.ScrollToVerticalOffset(TableControl.SidebarVerticalScrollOffset);
			_scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
		}

		/// <summary>
		/// Sets the control's keyboard focus on the sidebar button of the action that is having its details shown in the user control at that moment in time.
		/// </summary>
		public void SetInitialFocus()
		{
			// The buttons are read when Loaded fires, not now. Take(1) focuses at most the first
			// selected button, and each call adds another Loaded handler.
			Loaded += (s, e) => ActionButtons.Where(d => d.IsSelected).Take(1).FocusMe();
		}

		#endregion

		#region Private methods

		private List<ActionButton> ActionButtons
		{
			// Builds a new list from the current children on every access, so it reflects the
			// latest Refresh.
			get { return _stackPanel.Children.OfType<ActionButton>().ToList(); }
		}

		private ActionButton FindActionButton(ActionBase action)
		{
			if (action == null) return null;
			// Tag holds the action object itself, so matching compares references. A null action
			// yields no button.
			return ActionButtons.SingleOrDefault(d => d.Tag == action);
		}

		private void ShowActiveAction()
		{
			// Clears every highlight before marking the active one. A null ActiveAction, or an
			// action with no button, leaves nothing selected.
			ActionButtons.ForEach(d => d.SetIsSelected(false));
			ActionButton btn = FindActionButton(TableControl.ActiveAction);
			if (btn != null) btn.SetIsSelected(true);
		}

		#endregion

		#region Event handlers

		private void btnAction_Click(object sender, RoutedEventArgs e)
		{
			ActionBase action = (ActionBase)((ActionButton)sender).Tag;
			// Diagram mode is left before navigating, so navigation happens outside that mode.
			if (WorkArea.DiagramMode) WorkArea.AppControl.SwitchFromDiagramMode();
			WorkArea.NavigateToAction(action);
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			WorkArea.SideBar.ShowActionAdder(true, string.Empty, string.Empty);
		}

		private void btnAction_BigMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The helper is created before the active action changes, so any Refresh of this
				// control triggered during the drag returns early. The helper receives a snapshot
				// of the current buttons as its targets.
				_dragDropHelper = new ActionDragDropHelper(Orientation.Vertical, TableControl, this, ActionButtons.Cast<Control>().ToList());
				ActionButton d = (ActionButton)sender;
				ActionBase action = (ActionBase)d.Tag;

				WorkArea.SideBar.BeginTableComparison(true);
					TableControl.SetActiveAction(action, true);
				WorkArea.SideBar.BeginTableComparison(false);

				// Refresh is suppressed while the helper is set, so the highlight is moved to the
				// dragged action directly here.
				ShowActiveAction();
				TableControl.InitializeDragDropHelper();
				_dragDropHelper.StartDrag(d, new List<ActionBase> { action });
				// The helper is cleared once StartDrag returns. btnAction_Drop also clears it and
				// refreshes.
				_dragDropHelper = null;
			}
		}

		private void btnAction_DragEnter(object sender, DragEventArgs e)
		{
			// Does nothing unless the drag started from this control.
			_dragDropHelper?.Enter((ActionButton)sender, e);
		}

		private void btnAction_DragLeave(object sender, DragEventArgs e)
		{
			_dragDropHelper?.Leave();
		}

		private void btnAction_DragOver(object sender, DragEventArgs e)
		{
			_dragDropHelper?.MoveOver((ActionButton)sender, e);
		}

		private void btnAction_Drop(object sender, DragEventArgs e)
		{
			// Drops the extra scroll margin added in OnDragEnter.
			_scrollViewer.RemoveScrollMargin();
			_dragDropHelper?.Drop((ActionButton)sender, e);
			_dragDropHelper = null;
			// The helper is cleared first so this Refresh is not skipped, and the list is rebuilt
			// from the table's actions as they stand after the drop.
			Refresh();
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			// The margin added here is removed again on drag leave or on drop onto a button.
			_scrollViewer.AddScrollMargin();
			base.OnDragEnter(e);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			_scrollViewer.RemoveScrollMargin();
			base.OnDragLeave(e);
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			// Auto-scroll runs only for drags carrying an ActionBase. Other drags return without
			// calling the base method.
			if (!e.Data.GetDataPresent(typeof(ActionBase))) return;
			_scrollViewer.AutoScroll(e);
			base.OnPreviewDragOver(e);
		}

		#endregion
	}
}
