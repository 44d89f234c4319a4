using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    public class SpacesListItem
    {
        public string SpaceName { get; set; }

        public bool IsPublic { get; set; }

        /// <summary>The sign-in kinds the space offers (the item's AuthenticationProviders).</summary>
        public List<IdPType> SpaceAuthenticationProviderTypes { get; set; } = new List<IdPType>();
    }

    /// <summary>The spaces a server offers (GET spaces/list).</summary>
    public class SpacesList
    {
        public List<SpacesListItem> Items { get; set; } = new List<SpacesListItem>();
    }
}
