/*
 * Shows one table with a title, a note editor, its action list in ctlActions, and a dependencies
 * view in a tab control whose selected index is shared across instances through a static property.
 * The constructor passes the table control and the canAdd flag to the action list. Refresh sets
 * the list's WorkArea and then rebuilds the list, so the work area is in place before its click
 * and drag handlers can run. The back button is hidden in analysis mode. Escape or back leaves
 * diagram mode when it is active, and otherwise returns to the workspace's last visited overview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.WorkArea.Sidebar
{
	/// <summary>
	/// Interaction logic for TableOverviewControl.xaml
	/// </summary>
	internal partial class TableOverviewControl
	{
		#region Constructors

		public TableOverviewControl(WorkspaceTableControl tableControl, bool canAdd)
		{
			InitializeComponent();
			TableControl = tableControl;
			// ctlActions needs TableControl before its first Refresh, which reads the table's
			// actions.
			ctlActions.TableControl = tableControl;
			ctlActions.CanAdd = canAdd;
			UpdateTitle();
			ctlDependencies.SetTable(Table);
			tabControl.SelectedIndex = SelectedTabIndex;
		}

		#endregion

		#region Properties

		public static int SelectedTabIndex { get; set; }

		public WorkspaceTableControl TableControl { get; private set; }

		public Table Table => TableControl.Table;

		#endregion

		#region Event handlers

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape) GoBack();
			base.OnKeyDown(e);
		}

		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectedTabIndex = tabControl.SelectedIndex;
		}

		private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
		{
			UndoService.NotifyAction(new NoteChange(Table, Table.Note, ctlNote.Note));
			Table.Note = ctlNote.Note;
		}

		#endregion

		#region Public methods

		public void UpdateTitle()
		{
			tbTitle.Text = "Table: " + Table.Name;
		}

		#endregion

		#region Base class methods

		public override void Refresh()
		{
			ctlNote.Note = Table.Note;
			// Assigned on every Refresh, before the list rebuilds its buttons, whose handlers use
			// it.
			ctlActions.WorkArea = GetWorkArea();
			ctlActions.Refresh();
			ctlDependencies.RefreshState();
			SetVisibilityOfBackButton();
		}

		public override void SetInitialFocus()
		{
			ctlActions.SetInitialFocus();
		}

		public override bool HasLineAtBottom => true;

		public override void SwitchToAnalysisMode()
		{
			SetVisibilityOfBackButton();
		}

		public override void SwitchFromAnalysisMode()
		{
			SetVisibilityOfBackButton();
		}

		#endregion // Methods

		#region Private methods

		private void SetVisibilityOfBackButton()
		{
			// Runs on each Refresh and on every analysis mode switch, so the button is visible
			// exactly when the work area is not in analysis mode.
			WpfUtil.SetVisibility(!GetWorkArea().AnalysisMode, btnBack);
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			GoBack();
		}

		private void GoBack()
		{
			// In diagram mode, back only leaves diagram mode and does not navigate to another
			// overview.
			if (GetWorkArea().DiagramMode)
			{
				GetSideBar().SwitchFromDiagramMode();
				return;
			}
			GetSideBar().GoToWorkspaceLastVisitedOverview();
		}

		#endregion
	}
}
