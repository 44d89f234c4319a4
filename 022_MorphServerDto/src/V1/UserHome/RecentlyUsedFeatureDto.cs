/*
 * Records a space feature's type and last activity time; FeatureType is written as its enum name
 * with a lowered first letter, not a number.
 */
using Morph.Server.Dto.V1.Spaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.UserHome;

public class RecentlyUsedFeatureDto
{
    public string? SpaceName { get; set; }

    [JsonConverter(typeof(StringEnumConverter), true)]
    public SpaceFeatureTypeDto FeatureType { get; set; }

    public DateTime LastActivity { get; set; }
}
