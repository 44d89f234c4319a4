// Stand-in for the Google.Apis.Bigquery.v2 data classes (the package is not served by NuGet): the
// BigQuery v2 REST resources that the metadata reader reads, with their JSON property names. Only
// the members called. BigQueryClient.cs holds the client that fills them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Bigquery.v2.Data
{
    public class TableReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        [JsonProperty("datasetId")] public virtual string DatasetId { get; set; }
        [JsonProperty("tableId")] public virtual string TableId { get; set; }
    }

    public class DatasetReference
    {
        [JsonProperty("projectId")] public virtual string ProjectId { get; set; }
        [JsonProperty("datasetId")] public virtual string DatasetId { get; set; }
    }

    public class TableFieldSchema
    {
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
    }

    public class TableSchema
    {
        [JsonProperty("fields")] public virtual IList<TableFieldSchema> Fields { get; set; } = new List<TableFieldSchema>();
    }

    public class Table
    {
        [JsonProperty("tableReference")] public virtual TableReference TableReference { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("schema")] public virtual TableSchema Schema { get; set; }
    }
}
