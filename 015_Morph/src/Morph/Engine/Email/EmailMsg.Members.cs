using System;

namespace Morph.Engine.Email
{
    /// <summary>
    /// The names under which the senders read the record's fields (the camel-case names of the
    /// SMTP sender and the short names of the SMTP request): each returns the field of the same
    /// position.
    /// </summary>
    public sealed partial class EmailMsg
    {
        internal string toList => this.RecipientsValue;
        internal string ccList => this.CcRecipientsValue;
        internal string bccList => this.BccRecipientsValue;
        internal string subject => this.SubjectValue;
        internal string body => this.BodyValue;
        internal bool isBodyHtml => this.IsBodyHtmlValue;
        internal EmailAttachment[] attachments => this.AttachmentList;

        internal string To => this.RecipientsValue;
        internal string Cc => this.CcRecipientsValue;
        internal string Bcc => this.BccRecipientsValue;
        internal bool IsHtml => this.IsBodyHtmlValue;

        /// <summary>The attachments, under the name the Gmail sender (Gmail/Sender.cs) reads.</summary>
        internal EmailAttachment[] ctb => this.AttachmentList;
    }
}
