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

        public DisplayUrl(string url)
        {
            this.url = url;
        }

        public string Url => this.url;
    }
}
