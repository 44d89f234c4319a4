/*
 * Request body carrying only a password hash, under the wire name passwordHash, for a validation
 * call.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorValidatePasswordRequestDto
{
    public SharedConnectorValidatePasswordRequestDto()
    {
    }

    [DataMember(Name = "passwordHash")]
    public string? PasswordHash { get; set; }
}
