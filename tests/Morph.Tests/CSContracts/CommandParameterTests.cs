using System.Linq;
using Morph.CSContracts.CommandParameters;
using Xunit;

namespace Morph.Tests.CSContracts;

// A launcher command keeps its parameters in the job file: the command editor sets each value type under its own
// names (Literal, Variable, Input: a column of the result, a text, a parameter of the job), which are the 004 cases
// by number; saved and read back, each keeps its type, written under the case name the job files hold.
public class CommandParameterTests
{
    [Fact]
    public void Parameters_set_under_the_editor_names_read_back_with_their_types()
    {
        var parameters = new CommandParameterCollection
        {
            new CommandParameter(CommandParameterValueType.Literal) { ParameterName = "Region" },
            new CommandParameter(CommandParameterValueType.Variable) { ParameterName = "Note" },
            new CommandParameter(CommandParameterValueType.Input) { ParameterName = "Year" },
        };

        var saved = parameters.Save("CommandParameters");
        Assert.Equal(new[] { "Column", "Text", "Parameter" }, saved.Descendants("Value").Select(v => (string)v.Attribute("Type")));

        var read = new CommandParameterCollection();
        read.Read(saved);
        Assert.Equal(new[] { CommandParameterValueType.Column, CommandParameterValueType.Text, CommandParameterValueType.Parameter }, read.Select(p => p.Value.Type));
        Assert.True(read[0].UsesColumn(""));
    }
}
