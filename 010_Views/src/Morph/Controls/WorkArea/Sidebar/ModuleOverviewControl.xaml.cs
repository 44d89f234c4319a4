/*
 * Shows the module returned by GetModule with a note editor and a tab control holding a parameters
 * tab and a dependencies tab. The selected tab index is kept in a static property, so each new
 * instance opens on the tab last chosen in any instance. If the parameters tab has unapplied
 * property changes, leaving it asks the user to apply or revert through ApplyRevertDialog, and a
 * false answer cancels the tab switch. Apply and Revert act on the parameters control only while
 * its tab is current.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.Controls.WorkArea.Sidebar
{
	/// <summary>
	/// Interaction logic for ModuleOverviewControl.xaml
	/// </summary>
	internal partial class ModuleOverviewControl
	{
		#region Constructors

		public ModuleOverviewControl()
		{
			InitializeComponent();
			// The stored index is restored before the CurrentChanging handler is attached, so this
			// initial selection skips the apply/revert check.
			tabControl.SelectedIndex = SelectedTabIndex;
			tabControl.Items.CurrentChanging += tabItems_CurrentChanging;
		}

		#endregion

		#region Properties

		public static int SelectedTabIndex { get; set; }

		#endregion

		#region Base class method overrides

		public override void Refresh()
		{
			// With no module, Refresh leaves the note, parameters and dependencies as they were.
			if (GetModule() != null)
			{
				ctlNote.Note = GetModule().Note;
				ctlParameters.Refresh(GetModule());
				ctlDependencies.RefreshState();
			}
		}

		public void ShowDependencies()
		{
			tabControl.SelectedItem = tbiDependencies;
		}

		/// <summary>
		/// Reads the collection view's CurrentItem, which during CurrentChanging is still the tab
		/// being left.
		/// </summary>
		public bool IsParametersControlShown => tabControl.Items.CurrentItem == tbiParameters;

		public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
		{
			// Returns null when no dialog is needed; otherwise it returns whatever the dialog
			// returns.
			if (IsParametersControlShown && ctlParameters.HasPropertyChanges)
			{
				return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
			}
			return null;
		}

		public override bool Apply()
		{
			// Succeeds at once when the parameters tab is not current; otherwise the result comes
			// from the parameters control's own Apply.
			return IsParametersControlShown == false || ctlParameters.Apply();
		}

		public override void Revert(bool showProperties = true)
		{
			if (IsParametersControlShown)
			{
				ctlParameters.Revert(showProperties);
			}
		}

		public override void SetInitialFocus()
		{
			tbiParameters.Focus();
		}

		public override bool HasLineAtBottom => true;

		#endregion

		#region Event handlers

		private void tabItems_CurrentChanging(object sender, System.ComponentModel.CurrentChangingEventArgs e)
		{
			// Non-cancelable changes go through with no dialog and no refocus.
			if (e.IsCancelable == false) return;

			var ret = AllowSelectionChange(false);

			// prevent selecting another tab under certain conditions
			System.ComponentModel.ICollectionView cw = (System.ComponentModel.ICollectionView)sender;
			// On a false answer the change is cancelled, and SelectedItem is set back to the
			// view's current item, the tab being left, so the tab header and the view agree again.
			if (ret == false)
			{
				e.Cancel = true;
				tabControl.SelectedItem = cw.CurrentItem;
				cw.Refresh();
			}
			tabControl.FocusSelectedItem(); // focus the newly selected item manually, because it doesn't do so sometimes!
		}

		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Saves the index into the shared static so the next instance reopens this tab.
			SelectedTabIndex = tabControl.SelectedIndex;
		}

		private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
		{
			// The undo entry is built from the old and new note before the module's note is
			// overwritten.
			UndoService.NotifyAction(new NoteChange(GetModule(), GetModule().Note, ctlNote.Note));
			GetModule().Note = ctlNote.Note;
		}

		#endregion
	}
}
