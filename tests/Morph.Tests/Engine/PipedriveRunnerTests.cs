using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// The Pipedrive import of the dispatch against the v1 REST API of a company on 127.0.0.1.
public class PipedriveRunnerTests
{
    // Filter mode: the driver finds the filter's id by name among the deal filters, reads the deals with that filter
    // and the won status (the API key in the query), and the run gives the chosen attributes as columns.
    [Fact]
    public async Task Pipedrive_import_reads_the_won_deals_of_the_filter_named_into_the_chosen_columns()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        Morph.DataDrivers.Pipedrive.PipedriveDriver.ApiBaseUri = baseUrl + "/{0}/v1/";
        var served = Task.Run(async () =>
        {
            var filters = await Reply(listener, "application/json",
                "{\"success\":true,\"data\":[{\"id\":3,\"name\":\"Small deals\"},{\"id\":7,\"name\":\"Big deals\"}]," +
                "\"additional_data\":{\"pagination\":{\"start\":0,\"limit\":100,\"more_items_in_collection\":false}}}");
            var deals = await Reply(listener, "application/json",
                "{\"success\":true,\"data\":[{\"id\":1,\"title\":\"Fleet renewal\",\"value\":12000,\"status\":\"won\"}," +
                "{\"id\":2,\"title\":\"Depot\",\"value\":null,\"status\":\"won\"}]," +
                "\"additional_data\":{\"pagination\":{\"start\":0,\"limit\":500,\"more_items_in_collection\":false}}}");
            return (filters, deals);
        });
        var import = new ImportPipedriveAction
        {
            Entity = PipedriveEntity.Deals,
            ImportMode = PipedriveImportMode.Filter,
            ImportDealsOption = PipedriveImportDealsOption.WonDeals,
            ImportAllAttributes = false,
        };
        import.FilterName.Value = "big deals";
        import.Attributes.Add("title");
        import.Attributes.Add("value");
        var context = Place(import, import, new PipedriveDataConnector { CompanyDomain = "acme", ApiKey = "k1" });

        var result = DispatchedRunnerTests.Dispatch(import, context);

        var (filters, deals) = await served;
        Assert.Equal("/acme/v1/filters?type=deals&api_token=k1&start=0", filters.url);
        Assert.Equal("/acme/v1/deals?api_token=k1&filter_id=7&status=won&start=0&limit=500", deals.url);
        Assert.Equal(new[] { "title", "value" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("Fleet renewal"), Cell.NewText("Depot") }, new[] { result.Fields[0][0], result.Fields[0][1] });
        Assert.Equal(Cell.NewNumber(12000m), result.Fields[1][0]);
    }
}
