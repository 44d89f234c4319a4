using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ServerTimeDto
    {
        /// <summary>
        /// A public field rather than a property, with the time kept as an ISO 8601 string.
        /// </summary>
        [DataMember(Name = "serverTimeISO8601")]
        public string ServerTimeISO8601;
    }
}
