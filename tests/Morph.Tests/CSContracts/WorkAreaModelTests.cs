using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// What the desktop work area rests on in the model: the names it gives new groups, tables and pages stay unique
// (ignoring case only when asked), and a group keeps its place in the module diagram through a save and read.
public class WorkAreaModelTests
{
    [Fact]
    public void UniqueNameNumbersATakenNameAndComparesCaseOnlyWhenAsked()
    {
        var names = new[] { "Group", "Group 2", "sales" };

        Assert.Equal("Orders", ContractsUtil.GetUniqueName("Orders", names, false));
        Assert.Equal("Group 3", ContractsUtil.GetUniqueName("Group", names, false));
        Assert.Equal("Sales", ContractsUtil.GetUniqueName("Sales", names, false));
        Assert.Equal("Sales 2", ContractsUtil.GetUniqueName("Sales", names, true));
    }

    [Fact]
    public void NewTableAndModuleNamesTakeTheFirstFreeNumber()
    {
        var project = new Project();
        Module module = project.Modules[0];
        module.Groups[0].Tables.Add(new Table { Name = "Table 1" });

        Assert.Equal("Table 2", module.GetNewTableName("Table", startWith1: true));
        Assert.Equal("Table", module.GetNewTableName("Table", startWith1: false));
        Assert.Equal("Table 1 2", module.GetNewTableName("Table 1", startWith1: false));
        Assert.Equal("Module 2", project.GetNewModuleName());
    }

    [Fact]
    public void GroupPlaceInTheDiagramSurvivesSaveAndRead()
    {
        var placed = new Group("Input") { Left = 40.5, Top = 12, Width = 300, Height = 120 };
        var unplaced = new Group("Output");

        var readPlaced = new Group();
        readPlaced.Read(XElement.Parse(placed.Save("Group").ToString()));
        var readUnplaced = new Group();
        readUnplaced.Read(XElement.Parse(unplaced.Save("Group").ToString()));

        Assert.True(readPlaced.HasLocation);
        Assert.Equal(40.5, readPlaced.Left);
        Assert.Equal(132, readPlaced.Bottom);
        Assert.False(readUnplaced.HasLocation);
        Assert.Null(readUnplaced.Width);
    }
}
