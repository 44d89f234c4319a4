// The constructor the e-mail attachment code calls (MailAttachmentWorkflow, EmailAttachmentHelpers):
// the message names the quoted value (the e-mail's subject, cut to 20 characters) and the message text.
using System;

internal sealed partial class QuotedValueException
{
    internal QuotedValueException(string value, string message, Exception innerException)
        : base(BuildTruncatedMessage(value, message), innerException)
    {
    }
}
