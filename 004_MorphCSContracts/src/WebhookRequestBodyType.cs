/*
 * Two webhook enums: whether a request body is stored in a column value or saved to a file, and
 * whether received messages are confirmed as processed or not processed.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum WebhookRequestBodyType
    {
        AsColumnValue = 0,
        SaveToFile = 1,
    }

    public enum WebhookMessagesConfirmationOption
    {
        [Description("Processed")]
        Processed = 0,
        [Description("Not processed")]
        NotProcessed = 1,
    }
}
