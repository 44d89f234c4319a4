using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Querybooks
{
    /// <summary>
    /// Types of querybooks have this peculiarity, that their type determines the allowed json fields.
    /// E.g. only sql-querybooks can store 'connectorName' in the json. E.g. powerquery-querybooks store
    /// no connectorName at all. 
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuerybookTypeDto
    {
        /// <summary>
        /// Written as "sql"; this string picks which JSON fields a querybook may hold, so it must
        /// not change.
        /// </summary>
        [EnumMember(Value = "sql")] Sql = 0
    }
}
