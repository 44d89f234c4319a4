using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Xunit;

namespace Morph.Tests.CSContracts;

// The Qlik Sense and Qlik Cloud command actions come back from a saved project file with their command and its settings.
public sealed class QlikCommandActionTests
{
    private static T SaveAndRead<T>(T action) where T : ActionBase
    {
        var project = new Project();
        var table = new Table("Qlik");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);
            var read = new Project();
            read.ReadFile(path);
            return Assert.IsType<T>(Assert.Single(Assert.Single(read.Tables).Actions));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Qlik_Sense_reload_command_reads_back_from_the_project_file()
    {
        var action = new QlikSenseCommandAction { CommandType = QlikSenseCommandType.ReloadApp };
        action.CommandReloadApp.PartialReload = true;
        action.SetDataConnectorReference("Qlik server", true);

        QlikSenseCommandAction read = SaveAndRead(action);

        Assert.Same(read.CommandReloadApp, read.Command);
        Assert.True(read.CommandReloadApp.PartialReload);
        Assert.Equal(("Qlik server", true), (read.DataConnectorDefinition.Name, read.DataConnectorDefinition.IsShared));
    }

    [Fact]
    public void Qlik_Cloud_list_files_command_reads_back_from_the_project_file()
    {
        var action = new QlikCloudCommandAction { CommandType = QlikCloudCommandType.ListFiles };
        action.CommandListFiles.SpaceName = new TypifiedText("Sales", TypifiedTextType.Text);
        action.CommandListFiles.BoundToApp = false;

        QlikCloudCommandAction read = SaveAndRead(action);

        Assert.Same(read.CommandListFiles, read.Command);
        Assert.Equal("Sales", read.CommandListFiles.SpaceName.Value);
        Assert.False(read.CommandListFiles.BoundToApp);
    }
}
