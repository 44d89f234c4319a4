using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    public class SpacesListItem
    {
        public string SpaceName { get; set; }

        public bool IsPublic { get; set; }
    }

    /// <summary>The spaces a server offers (GET spaces/list).</summary>
    public class SpacesList
    {
        public List<SpacesListItem> Items { get; set; } = new List<SpacesListItem>();
    }
}
