using Morph.CSContracts;
using Xunit;

namespace Morph.Tests.Contracts;

// An editor records each property it changed (object, property, old and new value) in a ChangeRecorder; undo
// sets the old values back, the last change first, and redo sets the new ones again.
public class PropertyChangeUndoTests
{
    [Fact]
    public void Recorded_project_changes_are_undone_and_redone()
    {
        var project = new Project { Note = "draft" };
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);

        var recorder = new ChangeRecorder(project);
        recorder.Record("Note", "draft", "reviewed");
        recorder.Record(table, "Name", "Sales", "Sales 2024");
        recorder.Record("Note", "reviewed", "final");
        project.Note = "final";
        table.Name = "Sales 2024";

        recorder.Undo();
        Assert.Equal(("draft", "Sales"), (project.Note, table.Name));

        recorder.Redo();
        Assert.Equal(("final", "Sales 2024"), (project.Note, table.Name));
    }

    [Fact]
    public void A_change_recorded_under_the_property_title_is_undone()
    {
        var project = new Project { ServerFilePath = "/a.morph" };
        var recorder = new ChangeRecorder(project);
        recorder.Record("Server file path", "/a.morph", "/b.morph");
        project.ServerFilePath = "/b.morph";

        recorder.Undo();
        Assert.Equal("/a.morph", project.ServerFilePath);
    }
}
