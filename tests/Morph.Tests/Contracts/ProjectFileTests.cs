using System.IO;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Reporting;
using Xunit;

namespace Morph.Tests.Contracts;

// A project file is written by Project.SaveFile and read back by Project.ReadFile: its modules, the tables of
// their groups, the actions of each table and the start module's parameters come back as they were saved, and
// so do the worksheet tabs, the selected tab and the page setup of their reports.
public class ProjectFileTests
{
    [Fact]
    public void Saved_project_reads_back_with_its_tables_actions_and_parameters()
    {
        var project = new Project { Note = "monthly sales" };
        Module module = project.StartModule;
        module.Parameters.Add(new TextParameter("Region", "North"));
        var table = new Table("Sales") { Left = 40, Top = 20 };
        module.Groups[0].Tables.Add(table);
        table.Actions.Add(new SandboxAction());

        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);

            var read = new Project();
            read.ReadFile(path);

            Assert.Equal("monthly sales", read.Note);
            Assert.Equal(project.Id, read.Id);
            Table readTable = Assert.Single(read.Tables);
            Assert.Equal("Sales", readTable.Name);
            Assert.Equal(40, readTable.Left);
            Assert.Same(read.StartModule, readTable.Module);
            Assert.IsType<SandboxAction>(Assert.Single(readTable.Actions));
            ParameterBase parameter = Assert.Single(read.Parameters);
            Assert.IsType<TextParameter>(parameter);
            Assert.Equal(("Region", "North"), (parameter.Name, parameter.Value));
        }
        finally
        {
            File.Delete(path);
        }
    }

    // A calculated column, an aggregate and an Excel command save their settings under hidden-string names
    // (dw.alr ...): the markers are valid XML names, and save and read take the same id for one name.
    [Fact]
    public void Saved_project_reads_back_the_settings_saved_under_hidden_string_names()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var calculate = new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Doubled", "[Amount] * 2") }) };
        var aggregate = new AggregateAction(new AggregateColumnCollection(new[] { new AggregateColumn("Doubled", Aggregation.Sum) }),
            new StringCollection { "Region" });
        var excel = new ExcelCommandAction { FileName = new TypifiedPath("book.xlsx", false), CommandType = ExcelCommandType.RenameSheet };
        excel.CommandRenameSheet.CurrentName = new TypifiedText("Sheet1");
        excel.CommandRenameSheet.NewName = new TypifiedText("Totals");
        foreach (ActionBase action in new ActionBase[] { calculate, aggregate, excel })
        {
            table.Actions.Add(action);
        }

        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);
            var read = new Project();
            read.ReadFile(path);

            ActionCollection actions = Assert.Single(read.Tables).Actions;
            NameExpressionPair column = Assert.Single(Assert.IsType<AddColumnsAction>(actions[0]).Columns);
            Assert.Equal(("Doubled", "[Amount] * 2"), (column.Name, column.Expression.Value));
            var readAggregate = Assert.IsType<AggregateAction>(actions[1]);
            AggregateColumn sum = Assert.Single(readAggregate.AggregateColumns);
            Assert.Equal(("Doubled", Aggregation.Sum), (sum.ColumnName, sum.Aggregation));
            Assert.Equal("Region", Assert.Single(readAggregate.GroupColumns));
            var readExcel = Assert.IsType<ExcelCommandAction>(actions[2]);
            Assert.Equal(ExcelCommandType.RenameSheet, readExcel.CommandType);
            Assert.Equal("book.xlsx", readExcel.FileName.Value);
            Assert.Equal(("Sheet1", "Totals"), (readExcel.CommandRenameSheet.CurrentName.Value, readExcel.CommandRenameSheet.NewName.Value));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Saved_project_reads_back_with_its_tabs_selected_tab_and_page_setup()
    {
        var project = new Project();
        var tab = new Tab("Overview");
        // A table is saved from its group, so the tab's table stands in the start module's group too.
        var table = new Table("Totals");
        project.StartModule.Groups[0].Tables.Add(table);
        tab.ModelObjects.Add(table);
        project.Tabs.Add(tab);
        project.SelectedTab = tab;
        project.PageSetup.Orientation = PageOrientation.Landscape;

        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);

            var read = new Project();
            read.ReadFile(path);

            // Saved again from what was read: the tab's table is the start module's table, so it saves from its group.
            read.SaveFile(path);
            read = new Project();
            read.ReadFile(path);

            Tab readTab = Assert.Single(read.Tabs);
            Assert.Equal("Overview", readTab.Name);
            Assert.Same(read.StartModule.FindTableByName("Totals"), Assert.Single(readTab.ModelObjects));
            Assert.Same(read, readTab.Project);
            Assert.Same(readTab, read.SelectedTab);
            Assert.Equal(PageOrientation.Landscape, read.PageSetup.Orientation);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
