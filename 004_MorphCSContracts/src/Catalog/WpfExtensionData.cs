using System.Collections.Generic;

namespace Morph.CSContracts.WpfWrapper
{
    /// <summary>
    /// Objects the desktop attaches to a model (an icon, a view state) by key; the model only keeps them.
    /// </summary>
    public class WpfExtensionData
    {
        public Dictionary<string, object> WpfObjects { get; } = new Dictionary<string, object>();
    }
}
