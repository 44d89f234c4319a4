/*
 * Lists the actions selected in TableControl, with copy, remove and back commands. Refresh
 * rebuilds the grid with one row for each action plus an extra row for each note, updates the
 * title count, enables copy from Global.WorkArea.CanCopySelectedActions, and then resizes. Resize
 * caps the scroll viewer's height at the space left after the back button, title and command
 * panel. Escape or the back button returns the sidebar to its last visited overview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Editors;
using Morph.Controls.Workspace;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Controls.WorkArea.Sidebar
{
	/// <summary>
	/// Interaction logic for SelectedActionsControl.xaml
	/// </summary>
	internal partial class SelectedActionsControl
	{
		#region Constructors

		/// <summary>
		/// Leaves TableControl null, and Refresh reads it; only the other constructor sets it.
		/// </summary>
		public SelectedActionsControl()
		{
			InitializeComponent();
		}

		public SelectedActionsControl(WorkspaceTableControl tableControl)
			: this()
		{
			TableControl = tableControl;
			// The title is set here and again in Refresh.
			tbTitle.Text = string.Format(Localizer.Localize("SelectedActionsTableNamed"), TableControl.SelectedActions.Count, tableControl.Table.Name);
		}

		#endregion

		#region Properties

		public WorkspaceTableControl TableControl { get; private set; }

		#endregion

		#region Event handlers

		private void control_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Resize();
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Uses the tunnelling preview event so this control sees Escape before a focused child
			// does. The base call is still made.
			if (e.Key == Key.Escape) GoBack();
			base.OnPreviewKeyDown(e);
		}

		#endregion

		#region Private methods

		private void Resize()
		{
			// Before the first layout ActualHeight is 0, and the scroll height is left unchanged.
			if (ActualHeight > 0)
			{
				// Forces layout so DesiredSize includes rows that Refresh has just added.
				grdActions.UpdateLayout();
				// For example, with a height of 500 and the back button, title and commands taking
				// 40, 30 and 50, the maximum is 380. Rows wanting 200 give a height of 202, while
				// rows wanting 600 are capped at 380 and scroll.
				double maxHeight = ActualHeight - btnBack.ActualHeightWithMargins() - tbTitle.ActualHeightWithMargins() - pnlCommands.ActualHeightWithMargins();
				double wantedHeight = grdActions.DesiredSize.Height + 2; // add padding because otherwise we get a vertical scrollbar
				// Clamped to zero when the fixed parts alone are taller than the control.
				if (maxHeight < 0) maxHeight = 0;
				if (wantedHeight > maxHeight) wantedHeight = maxHeight;
				scrollViewer.Height = wantedHeight;
			}
		}

		#endregion

		#region Base class method overrides

		public override void Refresh()
		{
			tbTitle.Text = string.Format(Localizer.Localize("SelectedActionsTableNamed"), TableControl.SelectedActions.Count, TableControl.Table.Name);
			// table actions
			grdActions.RowDefinitions.Clear();
			// Row definitions are cleared too, so each AddGridRow appends and RowDefinitions.Count
			// - 1 is always the row just added.
			grdActions.Children.Clear();
			foreach (ActionBase action in TableControl.SelectedActions)
			{
				grdActions.AddGridRow();
				ActionItemControl w = new ActionItemControl { Text = action.LongDisplayName, ToolTip = action.LongDisplayName.AbbreviateWithEllipsis(150) };
				w.SetDragGripWidth(24);
				w.SetDragGripMargin(24);
				w.Image = ActionIcons.GetImage(action);
				w.SetIsWaitingForInfoToBeShown(ActionVisualState.IsWaitingForInfoToBeShown(action));
				w.Margin = new Thickness(20, 10, 10, 10);
				w.SetIsSelected(action == TableControl.ActiveAction);
				w.SetPadding(3);
				WpfUtil.AddToGrid(w, grdActions, 0, grdActions.RowDefinitions.Count - 1, 1, 1);
				if (string.IsNullOrEmpty(action.Note) == false)
				{
					var d = new NoteDisplayControl { Note = action.Note, Margin = new Thickness(42, 3, 5, 3) };
					grdActions.AddGridRow();
					WpfUtil.AddToGrid(d, grdActions, 0, grdActions.RowDefinitions.Count - 1, 1, 1);
				}
			}

			SetAvailabilityOfControls();
			Resize();
		}

		private void SetAvailabilityOfControls()
		{
			// Reads Global.WorkArea here, while the button handlers use GetWorkArea.
			WpfUtil.EnableControls(Global.WorkArea.CanCopySelectedActions, btnCopy);
		}

		#endregion

		#region Event handlers

		private void btnCopy_Click(object sender, RoutedEventArgs e)
		{
			GetWorkArea().CopySelectedActions();
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			GetWorkArea().RemoveSelectedActions();
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			GoBack();
		}

		private void GoBack()
		{
			GetSideBar().GoToLastVisitedOverview(true, true);
		}

		#endregion // Event handlers
	}
}
