using System.Collections.Generic;

namespace Morph.CSContracts.WpfWrapper
{
    /// <summary>
    /// Objects that the desktop attaches to a model for display (an icon for a list, for
    /// instance), by key. The contracts only hold them; the WPF side reads them through
    /// IWpfBoundModel.
    /// </summary>
    public class WpfExtensionData
    {
        public Dictionary<string, object> WpfObjects { get; } = new Dictionary<string, object>();
    }
}
