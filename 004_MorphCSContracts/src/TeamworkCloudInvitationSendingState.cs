/*
 * Sending state of an invitation, from not yet sent, to sent and expected, to sent but not
 * returned.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum TeamworkCloudInvitationSendingState
    {
        [Description("Not yet sent")]
        NotYetSent = 0,
        [Description("Sent, expected")]
        SentExpected = 1,
        [Description("Sent, sent, not returned")]
        SentNotReturned = 2
    }
}
