using System.Linq;

namespace Morph.CSContracts.Actions
{
    public partial class WebRequestAction
    {
        /// <summary>
        /// The class's hidden string table (names and texts, read by index). Stand-in: each entry is the marker
        /// "_" + index; no text is decoded.
        /// </summary>
        private static readonly string[] eWEBREQUESTACTION0 = Enumerable.Range(0, 204).Select(i => "_" + i).ToArray();
    }
}
