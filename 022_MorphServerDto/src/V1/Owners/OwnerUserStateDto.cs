using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Owners;

/// <summary>
/// Serialized by name.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum OwnerUserStateDto
{
	Active = 0,

	/// <summary>User account exists but signing in is blocked (disabled).</summary>
	Inactive = 1,

	/// <summary>Owner's user account no longer exists, or the owner cannot be matched uniquely.</summary>
	Missing = 2
}
