using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// Parameters.Evaluate runs a module's parameters before a run: a calculated parameter's references are
// evaluated first, and a reference loop is reported as an evaluation error.
public class ParameterEvaluationTests
{
    private static Model ModelWith(params ParameterBase[] parameters)
    {
        var project = new Project();
        foreach (var p in parameters)
        {
            project.StartModule.Parameters.Add(p);
        }
        return new Model(project.StartModule);
    }

    [Fact]
    public void A_calculated_parameter_is_evaluated_after_the_one_it_references()
    {
        var greeting = new CalculatedParameter("Greeting", "{Region} & \"!\" & {Suffix}");
        var suffix = new CalculatedParameter("Suffix", "\"?\"");
        var model = ModelWith(greeting, new TextParameter("Region", "North"), suffix);

        var (errors, _) = Parameters.Evaluate(model);

        Assert.Empty(errors);
        Assert.Equal(Cell.NewText("North!?"), greeting.Result.Value);
    }

    [Fact]
    public void A_reference_loop_is_reported_and_nothing_in_it_is_evaluated()
    {
        var first = new CalculatedParameter("First", "{Second} & \"a\"");
        var second = new CalculatedParameter("Second", "{First} & \"b\"");
        var model = ModelWith(first, second);

        var (errors, _) = Parameters.Evaluate(model);

        Assert.Contains(errors, e => e.Message.Contains("circular reference"));
        Assert.Null(first.Result);
        Assert.Null(second.Result);
    }

    // EvaluateInModule is what the desktop's editors and the documentation call on a module: its parameters get
    // fresh results, in place, and the same module comes back.
    [Fact]
    public void EvaluateInModule_gives_the_module_parameters_their_current_results()
    {
        var project = new Project();
        var region = new TextParameter("Region", "North");
        var greeting = new CalculatedParameter("Greeting", "{Region} & \"!\"");
        project.StartModule.Parameters.Add(greeting);
        project.StartModule.Parameters.Add(region);
        Parameters.EvaluateInModule(project.StartModule);
        region.Value = "South";

        Module evaluated = Parameters.EvaluateInModule(project.StartModule);

        Assert.Same(project.StartModule, evaluated);
        Assert.Equal(Cell.NewText("South!"), greeting.Result.Value);
    }
}
