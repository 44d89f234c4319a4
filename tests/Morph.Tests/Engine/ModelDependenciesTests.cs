using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.Engine;
using Xunit;

namespace Morph.Tests.Engine;

/// <summary>
/// The dependency finder the desktop's dependency views ask (ModelDependencies): which tables and groups a
/// table or group takes input from, and which take input from it.
/// </summary>
public class ModelDependenciesTests
{
    [Fact]
    public void A_derived_table_depends_on_its_source_and_the_source_lists_it_as_dependent()
    {
        var project = new Project();
        Module module = project.StartModule;
        var sales = new Table("Sales");
        module.Groups[0].Tables.Add(sales);
        var reports = new Group("Reports");
        module.Groups.Add(reports);
        var summary = new Table("Summary");
        reports.Tables.Add(summary);
        var derive = new DeriveTableAction(sales);
        summary.Actions.Add(derive);

        TableDependency dependsOn = Assert.Single(ModelDependencies.GetDependentOnTables(summary));
        TableDependency dependent = Assert.Single(ModelDependencies.GetDependentTables(module, sales));
        GroupDependency groupDependsOn = Assert.Single(ModelDependencies.GetDependentOnGroups(reports));
        GroupDependency groupDependent = Assert.Single(ModelDependencies.GetDependentGroups(module, module.Groups[0]));

        Assert.Same(sales, dependsOn.Table);
        Assert.Same(summary, dependent.Table);
        Assert.Same(derive, Assert.Single(dependent.Actions));
        Assert.Same(module.Groups[0], groupDependsOn.Group);
        Assert.Same(reports, groupDependent.Group);
        Assert.Empty(ModelDependencies.GetDependentTables(module, summary));
    }
}
