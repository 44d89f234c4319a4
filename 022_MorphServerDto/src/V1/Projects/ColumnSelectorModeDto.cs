using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Projects
{
    /// <summary>
    /// Serialized by member name, so renaming a member changes the JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ColumnSelectorModeDto
    {
        SingleColumn = 0,
        MultipleColumn = 1,
        ColumnDataSource = 2, // the cases 024 TaskDtoBuilder maps the column selector modes of the same names to
        ColumnNamesSource = 3
    }
}
