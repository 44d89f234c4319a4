using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Models initiator via API endpoint
    /// </summary>
    [Serializable]
    public partial class APICallInitiatorDetail
    {
        /// <summary>
        /// The only detail kept about an API caller is its user agent string.
        /// </summary>
        internal string userAgent;
    }
}
