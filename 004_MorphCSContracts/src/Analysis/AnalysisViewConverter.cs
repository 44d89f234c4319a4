using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.Converters.AnalysisView
{
    /// <summary>
    /// Brings a saved analysis view element to the format of the current version before it is read.
    /// </summary>
    public static class AnalysisViewConverter
    {
        /// <summary>
        /// Converts data (an AnalysisView element, its format version in the "version" attribute, none meaning
        /// the first format) in place to currentVersion. The format has had one version so far, so there is no
        /// older layout to rewrite; a view saved in a newer format than currentVersion is left as it is and a
        /// message says so in messages.
        /// </summary>
        public static void Convert(XElement data, int currentVersion, List<string> messages)
        {
            if (data == null)
            {
                return;
            }

            int.TryParse((string)data.Attribute("version"), out int version);
            if (version > currentVersion)
            {
                messages?.Add("The analysis view was saved in a newer format (version " + version + ") than this program reads (version " + currentVersion + "); parts of it may be lost.");
            }
        }
    }
}
