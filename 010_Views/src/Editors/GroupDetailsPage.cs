/*
 * Shows the details of one Group: a header with its name, an info panel, a note editor, a settings
 * panel and tabs. The selected tab is kept in a static field, so a newly opened page for any group
 * starts on the tab last chosen in any instance. Note edits are first recorded as an undo entry
 * and then written to the group.
 */
namespace Editors
{
    using System.Windows.Controls;
    using Morph.CSContracts;

    internal sealed partial class GroupDetailsPage : DetailControl
    {
        /// <summary>
        /// Shared by every instance. It starts at 0, so the first page ever opened shows the first
        /// tab.
        /// </summary>
        private static int lastSelectedTab;

        private Group group;

        public GroupDetailsPage(Group group)
        {
            this.InitializeComponent();
            this.SetGroup(group);

            // The header is a string-table prefix followed directly by the group name.
            this.headerTextBlock.Text = StringTable.bgw(1647166730) + this.GetGroup().Name;

            this.infoPanel.vwr(this.GetGroup());

            this.tabControl.SelectedIndex = GetLastSelectedTab();
        }

        public static int GetLastSelectedTab()
        {
            return lastSelectedTab;
        }

        public static void SetLastSelectedTab(int value)
        {
            lastSelectedTab = value;
        }

        public Group GetGroup()
        {
            return this.group;
        }

        private void SetGroup(Group group)
        {
            this.group = group;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLastSelectedTab(this.tabControl.SelectedIndex);
        }

        private void textEditorControl_OnNotify(object sender, ChangedEventArgs changedEventArgs)
        {
            // The NoteChange must be built before the assignment below, because it reads the
            // group's current Note as the old value. Swapping the two lines would record the new
            // note as both old and new.
            UndoManager.edo(new NoteChange(this.GetGroup(), this.GetGroup().Note, this.noteEditor.Note));

            this.GetGroup().Note = this.noteEditor.Note;
        }

        /// <summary>
        /// Pushes the group's current state back into the note editor, settings panel and info
        /// panel.
        /// </summary>
        public override void Refresh()
        {
            this.noteEditor.Note = this.GetGroup().Note;
            this.settingsPanel.adie(this.abet());
            this.settingsPanel.adif(this.GetGroup());
            this.infoPanel.lyc();
        }

        #region Override IProjectNode properties

        public override bool HasLineAtBottom
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
