/*
 * Exposes an initiator type and its authentication as read-only properties; only code in this
 * assembly can set the internal fields.
 */
using System;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public partial class UserProtoContext
    {
        internal InitiatorType initiatorType;
        internal InitiatorAuthentication initiatorAuthentication;

        public InitiatorType Initiator
        {
            get { return this.initiatorType; }
        }

        public InitiatorAuthentication InitiatorAuthentication
        {
            get { return this.initiatorAuthentication; }
        }
    }
}
