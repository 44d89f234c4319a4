using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.WebRequests;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Xml;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class XmlImportTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-xml-" + Guid.NewGuid().ToString("N"));

    public XmlImportTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private static object[] Values(Field field) =>
        Enumerable.Range(0, field.Length).Select(i => field[i] switch
        {
            Cell.Number n => (object)n.Item,
            Cell.Text t => t.Item,
            var c => c.ToString(),
        }).ToArray();

    /// <summary>
    /// A document whose root declares a default namespace reads the rows of an absolute path: the namespace
    /// gets an artificial prefix in the XPath.
    /// </summary>
    [Fact]
    public void Rows_of_a_document_with_a_default_namespace_are_found()
    {
        var document = XmlDocument.ReadText("<list xmlns=\"urn:a\"><item><id>1</id></item><item><id>2</id></item></list>", System.Xml.DtdProcessing.Prohibit);

        Assert.Equal(new[] { "1", "2" }, document.GetRowsForPath("/list/item").Select(e => e.Value));
    }

    /// <summary>
    /// The web API import, built as the engine builds it, reads a JSON reply of a local server into one column
    /// per property.
    /// </summary>
    [Fact]
    public async Task Web_api_import_reads_a_json_reply()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("""[{"id":1,"name":"a"},{"id":2,"name":"b"}]"""));
            context.Response.Close();
        });
        using var driver = ImportWebApiDriverBuilder.Build(new WebLocationDataConnector { BaseUrl = baseUrl.Replace("http://", "") + "/api" },
            JsonParsingMode.Sparse, new WebRequestValidationContext());

        Field[] fields = await driver.Execute(new Morph.DataDrivers.WebRequests.WebRequest { HttpMethod = WebRequestMethod.Get, Path = "items" },
            new WebRequestValidationContext(), CancellationToken.None);

        await served;
        Assert.Equal(new object[] { 1m, 2m }, Values(fields.Single(f => f.Name.EndsWith("id"))));
        Assert.Equal(new object[] { "a", "b" }, Values(fields.Single(f => f.Name.EndsWith("name"))));
    }
}
