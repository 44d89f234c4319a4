using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    /// <summary>A space as the signed-in user sees it (GET spaces/{space}/status).</summary>
    public class SpaceStatus
    {
        public string SpaceName { get; set; }

        public bool IsPublic { get; set; }

        public string SpaceDescription { get; set; }

        public List<UserSpacePermission> UserPermissions { get; set; } = new List<UserSpacePermission>();
    }
}
