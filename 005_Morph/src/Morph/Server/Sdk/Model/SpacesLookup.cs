using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    /// <summary>The names of the spaces to look up (POST spaces/list/lookup).</summary>
    public class SpacesLookupRequest
    {
        public List<string> SpaceNames { get; set; } = new List<string>();
    }

    /// <summary>One result per requested space name.</summary>
    public class SpacesLookupResponse
    {
        public List<SpacesLookupResultItem> Values { get; set; } = new List<SpacesLookupResultItem>();
    }

    /// <summary>The space found under the requested name (Data), or why it was not (Error).</summary>
    public class SpacesLookupResultItem
    {
        public string SpaceName { get; set; }

        public SpacesListItem Data { get; set; }

        public SpacesLookupError Error { get; set; }
    }

    public class SpacesLookupError
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
