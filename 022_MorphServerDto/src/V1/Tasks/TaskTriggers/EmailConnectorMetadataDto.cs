/*
 * Response shapes for listing what a trigger connector exposes: connector metadata, mail folders,
 * database tables and database columns. Each list type wraps its items in a Values array,
 * serialized as "values" for the folder, table and column lists; the connector list and metadata
 * carry no JsonProperty names, so they fall back to the serializer's default naming.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class TriggerConnectorMetadataDto
{
    public string ConnectorName { get; set; }
    public string Note { get; set; }
}

public sealed class MailFolderDto
{
    [JsonProperty("name")]
    public string Name { get; set; }
}

public sealed class MailFoldersDto
{
    [JsonProperty("values")]
    public MailFolderDto[] Values { get; set; }
}

public sealed class DbTableDto
{
    [JsonProperty("name")]
    public string Name { get; set; }
}

public sealed class DbTablesDto
{
    [JsonProperty("values")]
    public DbTableDto[] Values { get; set; }
}

public sealed class DbColumnDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("dataType")]
    public DbColumnDataTypeDto DataType { get; set; }
}

public sealed class DbColumnsDto
{
    [JsonProperty("values")]
    public DbColumnDto[] Values { get; set; }
}

public sealed class TriggerConnectorsListDto
{
    public TriggerConnectorMetadataDto[] Values { get; set; }
}
