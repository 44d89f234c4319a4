using System.Net;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.OData;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public class ODataImportTests
{
    private const string Metadata =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
        "<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">" +
        "<edmx:DataServices><Schema Namespace=\"Shop\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">" +
        "<EntityType Name=\"Person\"><Key><PropertyRef Name=\"Id\"/></Key>" +
        "<Property Name=\"Id\" Type=\"Edm.Int64\"/><Property Name=\"Name\" Type=\"Edm.String\"/></EntityType>" +
        "<EntityContainer Name=\"Container\"><EntitySet Name=\"People\" EntityType=\"Shop.Person\"/></EntityContainer>" +
        "</Schema></edmx:DataServices></edmx:Edmx>";

    private static (HttpListener listener, string baseUrl) Listen()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        return (listener, baseUrl + "/odata");
    }

    private static async Task Reply(HttpListenerContext context, string contentType, string body)
    {
        context.Response.ContentType = contentType;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
        context.Response.Close();
    }

    /// <summary>
    /// An entity import from an OData service on 127.0.0.1: the driver reads $metadata, asks for the entity set,
    /// follows @odata.nextLink to the second page and returns the records of both pages as columns.
    /// </summary>
    [Fact]
    public async Task Entity_import_reads_metadata_and_follows_the_next_link()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var urls = new List<string>();
            var metadata = await listener.GetContextAsync();
            urls.Add(metadata.Request.RawUrl);
            await Reply(metadata, "application/xml", Metadata);
            var first = await listener.GetContextAsync();
            urls.Add(first.Request.RawUrl);
            await Reply(first, "application/json",
                "{\"value\":[{\"Id\":1,\"Name\":\"Ann\"},{\"Id\":2,\"Name\":\"Bob\"}],\"@odata.nextLink\":\"" + baseUrl + "/People?$skip=2\"}");
            var second = await listener.GetContextAsync();
            urls.Add(second.Request.RawUrl);
            await Reply(second, "application/json", "{\"value\":[{\"Id\":3,\"Name\":\"Cid\"}]}");
            return urls;
        });
        var command = PeopleCommand();
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        var fields = await driver.ImportEntity(command, CancellationToken.None);

        Assert.Equal(new[] { "/odata/$metadata", "/odata/People", "/odata/People?$skip=2" }, await served);
        Assert.Equal(new[] { "Id", "Name" }, fields.Select(f => f.Name));
        var names = fields[1];
        Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Enumerable.Range(0, names.Length).Select(i => ((Cell.Text)names[i]).Item));
    }

    private static ImportODataCommandEntity PeopleCommand()
    {
        var action = new ImportODataAction();
        var table = new Table("People");
        new Project().StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        return new ImportODataCommandEntity(action) { EntityName = new TypifiedText(TypifiedTextType.Text) { Value = "People" } };
    }

    /// <summary>
    /// A simple filter takes the EDM type of its field from $metadata: a value on an Edm.Int64 property is sent
    /// as an Int64 literal (2L), not as text.
    /// </summary>
    [Fact]
    public async Task Simple_filter_formats_its_value_by_the_metadata_type()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), "application/xml", Metadata);
            var query = await listener.GetContextAsync();
            var filter = query.Request.QueryString["$filter"];
            await Reply(query, "application/json", "{\"value\":[]}");
            return filter;
        });
        var command = PeopleCommand();
        command.ODataFilters.Add(new ODataFilter
        {
            SelectedField = "Id",
            Condition = ODataFilterComparisonOperator.GreaterThan,
            ComparisonValue = new TypifiedTextDate("2", TypifiedTextDateType.Text),
        });
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        await driver.ImportEntity(command, CancellationToken.None);

        Assert.Contains("Id gt 2L", await served);
    }

    /// <summary>
    /// Two filters as the filter editor keeps them (the first without a link, the next linked by "and"): each part
    /// carries its own link, so the $filter reads as one predicate with no separator left over.
    /// </summary>
    [Fact]
    public async Task Two_filters_make_one_predicate_linked_by_the_second_filters_operator()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), "application/xml", Metadata);
            var query = await listener.GetContextAsync();
            var filter = query.Request.QueryString["$filter"];
            await Reply(query, "application/json", "{\"value\":[]}");
            return filter;
        });
        var command = PeopleCommand();
        command.ODataFilters.Add(new ODataFilter
        {
            SelectedField = "Id",
            Condition = ODataFilterComparisonOperator.GreaterThan,
            ComparisonValue = new TypifiedTextDate("2", TypifiedTextDateType.Text),
            FilterOperator = ODataFilterOperator.None,
        });
        command.ODataFilters.Add(new ODataFilter
        {
            SelectedField = "Name",
            Condition = ODataFilterComparisonOperator.Equals,
            ComparisonValue = new TypifiedTextDate("Bob", TypifiedTextDateType.Text),
            FilterOperator = ODataFilterOperator.And,
        });
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        await driver.ImportEntity(command, CancellationToken.None);

        Assert.Equal("Id gt 2L and Name eq 'Bob'", await served);
    }

    /// <summary>An import of the top rows asks the service for that many rows with $top.</summary>
    [Fact]
    public async Task Top_rows_import_asks_for_the_rows_with_top()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), "application/xml", Metadata);
            var query = await listener.GetContextAsync();
            var url = query.Request.RawUrl;
            await Reply(query, "application/json", "{\"value\":[{\"Id\":1,\"Name\":\"Ann\"},{\"Id\":2,\"Name\":\"Bob\"}]}");
            return url;
        });
        var command = PeopleCommand();
        command.ImportOnlyTopRows = true;
        command.TopRowsCount = new TypifiedNumber(2);
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        await driver.ImportEntity(command, CancellationToken.None);

        Assert.Equal("/odata/People?$top=2", Uri.UnescapeDataString(await served));
    }

    /// <summary>The attribute import of an entity set gives one row per property of its type, with the property's attributes as columns.</summary>
    [Fact]
    public async Task Entity_attribute_import_lists_the_properties_of_the_type()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () => await Reply(await listener.GetContextAsync(), "application/xml", Metadata));
        var entity = PeopleCommand();
        var command = new ImportODataCommandEntityAttributes(entity.Action) { EntityName = entity.EntityName };
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        var fields = await driver.ImportEntityAttributes(command, CancellationToken.None);

        await served;
        var names = fields.Single(f => f.Name == "Name");
        var types = fields.Single(f => f.Name == "Type");
        Assert.Equal(new[] { "Id", "Name" }, Enumerable.Range(0, names.Length).Select(i => ((Cell.Text)names[i]).Item));
        Assert.Equal(new[] { "Edm.Int64", "Edm.String" }, Enumerable.Range(0, types.Length).Select(i => ((Cell.Text)types[i]).Item));
    }

    /// <summary>An entity set that $metadata does not name is refused before it is asked for.</summary>
    [Fact]
    public async Task Entity_missing_from_the_metadata_is_refused()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () => await Reply(await listener.GetContextAsync(), "application/xml", Metadata));
        var command = PeopleCommand();
        command.EntityName = new TypifiedText(TypifiedTextType.Text) { Value = "Orders" };
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => driver.ImportEntity(command, CancellationToken.None));

        await served;
        Assert.Contains("'Orders' is not valid", error.Message);
    }
    /// <summary>
    /// An error reply whose "message" is a plain string is turned into an ApiException with the reply's status; the
    /// error handler does not throw on it.
    /// </summary>
    [Fact]
    public async Task Error_reply_with_a_plain_message_becomes_an_api_exception()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), "application/xml", Metadata);
            var query = await listener.GetContextAsync();
            query.Response.StatusCode = 400;
            await Reply(query, "application/json", "{\"message\":\"Bad filter\"}");
        });
        using var driver = new ODataDriver(new WebLocationDataConnector { BaseUrl = baseUrl });

        var error = await Record.ExceptionAsync(() => driver.ImportEntity(PeopleCommand(), CancellationToken.None));

        await served;
        Assert.Equal(400, Assert.IsType<Morph.DataDrivers.Integrators.ApiException>(error).Code);
    }
}
