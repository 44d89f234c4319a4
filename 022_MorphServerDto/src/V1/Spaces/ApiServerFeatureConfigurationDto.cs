/*
 * Declares an empty sealed subtype of the space feature configuration base. It adds no members of
 * its own.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces;

public sealed class ApiServerFeatureConfigurationDto : SpaceFeatureConfigurationBaseDto
{
}
