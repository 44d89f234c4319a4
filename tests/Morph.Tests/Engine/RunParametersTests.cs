using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The desktop runs a module with a copy of its parameters (new Model(module, clone)); a search filter whose text is a
// parameter reads the run's copy, as every other action does.
public class RunParametersTests
{
    [Fact]
    public void Search_filter_reads_the_parameter_of_the_run_not_of_the_module()
    {
        var project = new Project();
        project.StartModule.Parameters.Add(new TextParameter("Find", "Apple"));
        var runParameters = new ParameterCollection();
        runParameters.Add(new TextParameter("Find", "Banana"));
        var model = new Model(project.StartModule, runParameters);
        Morph.Engine.Parameters.Evaluate(model);
        var action = new SearchFilterAction { ColumnName = "Fruit", SearchType = SearchType.Contains };
        action.SearchString = new TypifiedText(TypifiedTextType.Parameter) { Value = "Find" };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Fruit", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Apple"), Cell.NewText("Banana") })) }),
        };

        var result = SearchFilter.ApplyAction(new EvaluationContext(model, null, CancellationToken.None, null, "test"), action);

        Assert.Equal(new[] { Cell.NewText("Banana") }, Enumerable.Range(0, result[0].Length).Select(i => result[0][i]).ToArray());
    }

    [Fact]
    public void Connector_list_resolves_a_connector_named_by_the_parameter_of_the_run()
    {
        var project = new Project();
        var jira = new JiraDataConnector { Name = "Tickets" };
        project.DataConnectors.Add(jira);
        project.StartModule.Parameters.Add(new TextParameter("Conn", "Other"));
        var runParameters = new ParameterCollection();
        runParameters.Add(new TextParameter("Conn", "Tickets"));
        var model = new Model(project.StartModule, runParameters);
        Morph.Engine.Parameters.Evaluate(model);
        var table = new Table("Issues");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportJiraAction();
        import.DataConnectorDefinition.Name = "Conn";
        import.DataConnectorDefinition.Type = DataConnectorDefinitionType.Parameter;
        table.Actions.Add(import);

        var dependency = Assert.Single(ModelDependencies.GetConnectorsForTable(new DataConnectorCollection(), model, table));

        Assert.Same(jira, dependency.Connector);
    }
}
