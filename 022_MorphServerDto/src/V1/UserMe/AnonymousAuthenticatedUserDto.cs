/*
 * Marks an anonymous caller and whether that came from a wrong session.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UserMe;

public sealed class AnonymousAuthenticatedUserDto
{
    [JsonProperty("anonymousDueWrongSession")]
    public bool AnonymousDueWrongSession { get; set; }
}
