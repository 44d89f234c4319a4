/*
 * Shows a group's details in tabs: a localized title containing the group name, a note editor, the
 * group's model objects and its dependencies. The selected tab index is static, so each new
 * instance opens on the tab last chosen in any instance. Refresh reloads the note, the model
 * object list and the dependencies from Group.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;

namespace Morph.ModuleDiagram
{
    internal partial class GroupOverviewControl : Editors.OverviewControlBase
    {
        public static int SelectedTabIndex { get; set; }

        public GroupOverviewControl(Group group)
        {
            InitializeComponent();

            Group = group;
            tbTitle.Text = string.Format(
                Localizer.Localize("Detail.Title"),
                Group.Name);
            ctlDependencies.SetGroup(Group);
            tabControl.SelectedIndex = SelectedTabIndex;
        }

        public override void Refresh()
        {
            ctlNote.Note = Group.Note;
            ctlModelObjects.Reset(GetWorkArea());
            ctlModelObjects.SetGroup(Group);
            ctlDependencies.Update();
        }

        public Group Group { get; private set; }

        private void tabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedTabIndex = tabControl.SelectedIndex;
        }

        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            // The undo entry is pushed before the note is assigned, so it records the old
            // Group.Note alongside the new text.
            UndoService.Push(new NoteChange(Group, Group.Note, ctlNote.Note));
            Group.Note = ctlNote.Note;
        }

        public override bool HasLineAtBottom
        {
            get { return true; }
        }
    }
}
