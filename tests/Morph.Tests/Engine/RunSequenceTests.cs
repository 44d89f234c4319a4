using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Xunit;

namespace Morph.Tests.Engine;

// ModelServices.RunSequence gives the desktop's list of tables still to compute (TableStateBuilder) and the
// documentation's table order: a table comes after the tables it reads from, whatever the module's order.
public class RunSequenceTests
{
    [Fact]
    public void A_table_comes_after_the_tables_it_reads_from()
    {
        var project = new Project();
        Module module = project.StartModule;
        var summary = new Table("Summary");
        var monthly = new Table("Monthly");
        var sales = new Table("Sales");
        module.Groups[0].Tables.Add(summary);
        module.Groups[0].Tables.Add(monthly);
        module.Groups[0].Tables.Add(sales);
        sales.Actions.Add(new SandboxAction());
        monthly.Actions.Add(new DeriveTableAction(sales));
        summary.Actions.Add(new DeriveTableAction(monthly));

        Assert.Equal(new[] { "Sales", "Monthly", "Summary" }, ModelServices.RunSequence(module).Select(t => t.Name).ToArray());
    }
}
