using System.Collections.Generic;
using System.Linq;

namespace Morph
{
    internal sealed partial class ActionCatalogConfiguration
    {
        /// <summary>
        /// The catalog entries of the hidden action types (the hidden actions dialog lists them to restore).
        /// </summary>
        public List<ActionInfo> GetCurrentMappings()
            => HiddenActions.Select(ActionRegistry.GetActionByName).Where(b => b != null).ToList();
    }
}
