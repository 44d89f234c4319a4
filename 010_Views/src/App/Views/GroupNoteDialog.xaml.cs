/*
 * Dialog that shows a group's note, members and permissions on tabs. It reopens on the tab last
 * chosen in any instance. Note edits are published on EventBus with the old and new text, and then
 * written to the group.
 */
namespace App.Views
{
    using System.Windows.Controls;
    using Morph.CSContracts;

    internal sealed partial class GroupNoteDialog : dje_zAJAMGEUDACZEL9SVUC9UDSKC99EDCKE2C4GGLTCF65QUGEBNGVUYW_ejd
    {
        /// <summary>
        /// Static, so the selection is shared across every instance of the dialog.
        /// </summary>
        private static int lastSelectedTab;
        private Group group;

        public GroupNoteDialog(Group e)
        {
            this.InitializeComponent();

            // Must run before the header and member panel read the group through GetGroup.
            this.SetGroup(e);
            this.headerText.Text = StringResources.bcp(1620405986) + this.GetGroup().Name;
            this.membersPanel.aeyb(this.GetGroup());
            this.tabControl.SelectedIndex = GroupNoteDialog.GetLastSelectedTab();
        }

        public static int GetLastSelectedTab()
        {
            return GroupNoteDialog.lastSelectedTab;
        }

        public static void SetLastSelectedTab(int e)
        {
            GroupNoteDialog.lastSelectedTab = e;
        }

        public Group GetGroup()
        {
            return this.group;
        }

        private void SetGroup(Group e)
        {
            this.group = e;
        }

        private void OnTabSelectionChanged(object e, SelectionChangedEventArgs s)
        {
            GroupNoteDialog.SetLastSelectedTab(this.tabControl.SelectedIndex);
        }

        private void OnNoteChanged(object e, ChangeEventArgs s)
        {
            // Publishes before assigning, so the change event carries the group's previous note
            // alongside the editor's new one.
            EventBus.eff(new GroupNoteChange(this.GetGroup(), this.GetGroup().Note, this.noteEditor.Note));
            this.GetGroup().Note = this.noteEditor.Note;
        }

        /// <summary>
        /// Reloads the editor from the group's current note and refreshes the permission and member
        /// panels.
        /// </summary>
        public override void RefreshData()
        {
            this.noteEditor.Note = this.GetGroup().Note;
            this.permissionsPanel.afcz(this.rsc());
            this.permissionsPanel.afda(this.GetGroup());
            this.membersPanel.gpl();
        }

        public override bool AllowsClose() => true;
    }
}
