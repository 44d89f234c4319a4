/*
 * Shows one Group in a tabbed work-area panel. The constructor binds the group to the dependency
 * list and reopens the last chosen tab. Refresh copies the group's data into the child controls.
 * Note edits are recorded for undo before being written back.
 */
using Morph.CSContracts;
using Views;

namespace Morph.Workflow.ModuleDiagram;

/// <summary>
/// Interactielogica voor GroupOverview.xaml
/// </summary>
internal partial class GroupOverviewControl : WorkAreaPanelBase
{
    public GroupOverviewControl(Group group)
    {
        this.InitializeComponent();
        this.Group = group;

        this.ctlDependencies.SetTargetGroup(this.Group);

        this.tabControl.SelectedIndex = SelectedTabIndex;
    }

    /// <summary>
    /// Static, so every panel shares it and a new panel opens on the tab last picked in any panel.
    /// </summary>
    public static int SelectedTabIndex { get; set; }

    public Group Group { get; private set; }

    private void tabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        SelectedTabIndex = this.tabControl.SelectedIndex;
    }

    private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
    {
        // The old note is captured here, before the assignment below overwrites it, so undo can
        // restore it.
        UndoRedoManager.Push(new ObjectDescriptionItem(this.Group, this.Group.Note, this.ctlNote.Note));
        this.Group.Note = this.ctlNote.Note;
    }

    public override void Refresh()
    {
        this.tbTitle.Text = this.Group.Name;
        this.ctlNote.Note = this.Group.Note;
        this.ctlTables.SetWorkArea(this.GetWorkArea());
        this.ctlTables.ShowGroup(this.Group);
        this.ctlDependencies.RefreshList();
    }

    public override bool HasLineAtBottom
    {
        get
        {
            return true;
        }
    }
}
