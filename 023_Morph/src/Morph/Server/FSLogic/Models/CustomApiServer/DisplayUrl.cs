using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Represents formatted URL of an endpoint
    /// </summary>
    [Serializable]
    public class DisplayUrl
    {
        /// <summary>
        /// Already formatted text, ready to show as is.
        /// </summary>
        internal string url;
    }
}
