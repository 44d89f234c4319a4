using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

// Written by its camelCase name (ssl30, tls10, tls11), the protocol names the server's clients read.
[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum SecurityProtocolTypeDto
{
    Ssl30,
    Tls10,
    Tls11
}
