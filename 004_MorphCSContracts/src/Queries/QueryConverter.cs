using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.Converters.Query
{
    /// <summary>
    /// Brings a saved query element to the format of the current version before it is read.
    /// </summary>
    public static class QueryConverter
    {
        /// <summary>
        /// Reads the format version of data (its "version" attribute, none meaning the first format) into
        /// finalVersion and brings data in place to currentVersion. The format has had one version so far, so
        /// there is no older layout to rewrite. A query saved in a newer format than currentVersion is not
        /// known: false, with a message in messages.
        /// </summary>
        public static bool ParseEnsureQueryVersion(XElement data, int currentVersion, out int finalVersion, out List<string> messages)
        {
            messages = new List<string>();
            finalVersion = currentVersion;
            if (data == null)
            {
                return false;
            }

            if (!int.TryParse((string)data.Attribute("version"), out int version) || version < 1)
            {
                version = 1;
            }

            finalVersion = version;
            if (version > currentVersion)
            {
                messages.Add("The query was saved in a newer format (version " + version + ") than this program reads (version " + currentVersion + ").");
                return false;
            }

            finalVersion = currentVersion;
            return true;
        }

        /// <summary>
        /// Converts data to currentVersion (see ParseEnsureQueryVersion); the messages go to messages.
        /// </summary>
        public static XElement Convert(XElement data, int currentVersion, List<string> messages)
        {
            ParseEnsureQueryVersion(data, currentVersion, out _, out var found);
            messages?.AddRange(found);
            return data;
        }
    }
}
