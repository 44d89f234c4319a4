using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.DataDrivers.Json;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class JsonImportTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-json-" + Guid.NewGuid().ToString("N"));

    public JsonImportTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    // The steps of JsonImportDriver._LoadDatasetInternal for sparse parsing of all paths
    // (JsonParserFactory picks JsonRecordParser for it).
    private Field[] Import(string json, string jsonPath) => Import(json, jsonPath, new JsonRecordParser());

    private Field[] Import(string json, string jsonPath, Morph.DataDrivers.Json.Parsers.JsonParserBase parser)
    {
        string path = Path.Combine(folder, "in.json");
        File.WriteAllText(path, json, Encoding.UTF8);
        var document = JsonDocument.ReadFile(path, Encoding.UTF8, CancellationToken.None);
        parser.ParseJTokens(document.GetJsonTokensByPath(jsonPath), CancellationToken.None);
        return DatasetModule.FromProtoColumns(parser.GetProtoColumns());
    }

    private static Field Column(Field[] fields, string name) => fields.Single(f => f.Name.EndsWith(name));

    [Fact]
    public void An_object_value_repeats_beside_the_rows_of_its_nested_array()
    {
        Field[] fields = Import("""[{"id":1,"tags":["a","b"]},{"id":2,"tags":["c"]}]""", "$");

        Field id = Column(fields, "id");
        Field tags = Column(fields, "tags.");
        Assert.Equal(new[] { 1m, 1m, 1m, 2m, 2m }, Enumerable.Range(0, id.Length).Select(i => ((Cell.Number)id[i]).Item));
        Assert.Equal(new[] { "a", "b", "c" }, new[] { 1, 2, 4 }.Select(i => ((Cell.Text)tags[i]).Item));
    }

    // Dense parsing of selected paths (JsonFlattener2): only the selected path becomes a column, and
    // an object that lacks it gets an error cell in its row rather than being left out.
    [Fact]
    public void A_selected_path_missing_from_an_object_gives_an_error_cell()
    {
        Field[] fields = Import("""[{"id":1,"x":2},{"x":3}]""", "$[*]", new JsonFlattener2(new() { "id" }));

        Field id = Assert.Single(fields);
        Assert.Equal(2, id.Length);
        Assert.Equal(1m, ((Cell.Number)id[0]).Item);
        Assert.True(id[1].IsError);
    }
}
