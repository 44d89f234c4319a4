using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A runtime execution identity.
    /// </summary>
    [Serializable]
    public class GatewayUserIdentity
    {
        // ReSharper disable InconsistentNaming
        internal string email;
        // ReSharper restore InconsistentNaming

        public string Email => email;
    }
}
