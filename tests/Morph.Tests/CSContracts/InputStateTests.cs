using System.IO;
using Xunit;
using InputState = Morph.CSContracts.InputState.InputState;

namespace Morph.Tests.CSContracts;

// The error views (010 CallErrorView, RuntimeEventPanelBase, 013 ErrorsReport) hand the table to open as TableName; the
// started desktop instance reads it back from the file as ModelObjectName (MainView.ApplyStartupInputState).
public sealed class InputStateTests
{
    [Fact]
    public void Table_set_by_the_error_views_is_the_model_object_the_started_instance_opens()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            new InputState { ModuleName = "Module 1", TableName = "Sales", ActionPosition = 2 }.SaveFile(path);
            var read = new InputState();
            read.ReadFile(path);

            Assert.Equal("Sales", read.ModelObjectName);
            Assert.Equal(2, read.ActionPosition);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
