using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.DataDrivers.Json;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class JsonImportTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-json-" + Guid.NewGuid().ToString("N"));

    public JsonImportTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    // Sparse parsing of all paths (JsonParserFactory picks JsonRecordParser), column names as property names.
    private Field[] Import(string json, string jsonPath)
    {
        string path = Path.Combine(folder, "in.json");
        File.WriteAllText(path, json, Encoding.UTF8);
        var options = new JsonImportDriverOptions
        {
            JsonPath = jsonPath,
            ColumnNamesMode = ParseJsonColumnNamesMode.PropertyName,
            LoadAllPaths = true,
        };
        return new JsonImportDriver(options, CancellationToken.None).ImportFromFile(path, Encoding.UTF8).SingleDataset();
    }

    private static object[] Values(Field field) =>
        Enumerable.Range(0, field.Length).Select(i => field[i] switch
        {
            Cell.Number n => (object)n.Item,
            Cell.Text t => t.Item,
            var c => c.ToString(),
        }).ToArray();

    // Column names are matched by their ends only: the path separator in them is a hidden string.
    private static Field Column(Field[] fields, string name) => fields.Single(f => f.Name.EndsWith(name));

    [Fact]
    public void A_file_of_objects_imports_as_one_column_per_property()
    {
        Field[] fields = Import("""[{"id":1,"name":"a"},{"id":2,"name":"b"}]""", "$");

        Assert.Equal(new object[] { 1m, 2m }, Values(Column(fields, "id")));
        Assert.Equal(new object[] { "a", "b" }, Values(Column(fields, "name")));
    }

    [Fact]
    public void An_object_value_repeats_beside_the_rows_of_its_nested_array()
    {
        Field[] fields = Import("""[{"id":1,"tags":["a","b"]},{"id":2,"tags":["c"]}]""", "$");

        Assert.Equal(new object[] { 1m, 1m, 1m, 2m, 2m }, Values(Column(fields, "id")));
        object[] tags = Values(fields[^1]);
        Assert.Equal(new object[] { "a", "b", "c" }, new[] { 1, 2, 4 }.Select(i => tags[i]));
    }
}
