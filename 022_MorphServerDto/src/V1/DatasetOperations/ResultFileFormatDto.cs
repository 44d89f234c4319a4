/*
 * Output file formats for dataset results, serialized in JSON as their EnumMember strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.DatasetOperations
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultFileFormatDto
    {
        [EnumMember(Value = "AsIs")] AsIs = 0,
        [EnumMember(Value = "Excel")] Excel = 1,
        /// <summary>
        /// Written as "CSV", not as the member name Csv.
        /// </summary>
        [EnumMember(Value = "CSV")] Csv = 2,
        [EnumMember(Value = "Tableau")] Tableau = 3,
        [EnumMember(Value = "Qvd")] Qvd = 4
    }
}
