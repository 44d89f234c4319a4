using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class TableEditorView : EditorPanel
    {
        /// <summary>
        /// The workspace item control for the table we are editing
        /// </summary>
		private WorkspaceTableControl item;

		/// <summary>
		/// Used to store/retrieve between sessions the tab we are on
		/// </summary>
		private static int tabIndexGroundTruth;


		/// <summary>
		/// The item must be set first, since GetTable and the title read from it.
		/// </summary>
		public TableEditorView(WorkspaceTableControl item, bool initialAllowingAdd)
		{
			this.InitializeComponent();

			setItem(item);

			ActionsControl.TableControl = item;
			ActionsControl.CanAdd = initialAllowingAdd;

			UpdateTitle();
			TableInfo.SetTable(GetTable());
			// A new editor opens on the tab last chosen in any table editor, because the index is
			// static.
			TabControl.SelectedIndex = GetSelectedTabIndex();
		}


		/// <summary>
		/// Used to remember which tab the user was on last.
		/// </summary>
		public static int GetSelectedTabIndex()
		{
			return tabIndexGroundTruth;
		}


		/// <summary>
		/// Used to remember which tab the user was on last so a new table can display it.
		/// </summary>
		public static void SetSelectedTabIndex(int e)
		{
			// Shared across all instances; it is kept only for the running process, with nothing
			// stored between runs.
			tabIndexGroundTruth = e;
		}


		/// <summary>
		/// Used to get the item this item control is hosting
		/// </summary>
		public WorkspaceTableControl GetTableControl()
		{
			return item;
		}


		/// <summary>
		/// Used to set the item this item control is hosting
		/// </summary>
		private void setItem(WorkspaceTableControl e)
		{
			item = e;
		}


		/// <summary>
		/// Used to get the Table we are editing
		/// </summary>
		public Table GetTable()
		{
			return GetTableControl().Table;
		}


		/// <summary>
		/// Escape closes the editor.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Escape leaves the editor but the key is still passed on to the base handler.
			if (e.Key == Key.Escape)
			{
				exitDiagramSchema();
			}

			base.OnKeyDown(e);
		}


		/// <summary>
		/// Used to save off which tab we were on last.
		/// </summary>
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetSelectedTabIndex(TabControl.SelectedIndex);
		}


		/// <summary>
		/// Used to record the note change so it can be undone, then store it in the table.
		/// </summary>
		private void Note_ModifiedChanged(object sender, ValueChangingEventArgs args)
		{
			// The undo entry is registered before the note is overwritten so it captures the old
			// value.
			UndoManager.Register(new NoteChange(GetTable(), GetTable().Note, NoteEditor.Note));
			GetTable().Note = NoteEditor.Note;
		}


		/// <summary>
		/// Used to update the title whenever this table is edited
		/// </summary>
		public void UpdateTitle()
		{
			TitleText.Text = "Table: " + GetTable().Name;
		}


		/// <summary>
		/// Used to reload the note, the actions and the table details
		/// </summary>
		public override void Refresh()
        {
            NoteEditor.Note = GetTable().Note;
            
            // Tell each item in the tab control to update itself
			ActionsControl.WorkArea = GetWorkArea();
			ActionsControl.Refresh();

			TableInfo.UpdateInfo();

            // Once everything is loaded set which areas are visible or not (GUI only)
            SetTopControlVisibility();
		}

        /// <summary>
        /// Used to set the initial focus on the actions
        /// </summary>
		public void FocusInitialControl()
		{
			this.ActionsControl.SetInitialFocus();
		}


        /// <summary>
        /// Used to make items in the table diagram boxes draw a horizontal line at bottom
        /// </summary>
		public override bool HasLineAtBottom
		{
			get
			{
				return true;
			}
		}

		public override void OnViewShown()
		{
			SetTopControlVisibility();
		}

		public override void OnViewActivated()
		{
			SetTopControlVisibility();
		}

		private void SetTopControlVisibility()
		{
			// The button panel is hidden while the work area is in analysis mode.
			WpfUtil.SetVisibility(!GetWorkArea().AnalysisMode, AnalysisPanel);
		}

		private void BackButton_Click(object sender, RoutedEventArgs e)
		{
			exitDiagramSchema();
		}

		private void exitDiagramSchema()
		{
			// Returns to the diagram when one is open, otherwise to the table list.
			if (GetWorkArea().DiagramMode)
			{
				GetWorkspaceView().ReturnToDiagram();
				return;
			}
			GetWorkspaceView().ReturnToTables();
		}
	}
}
