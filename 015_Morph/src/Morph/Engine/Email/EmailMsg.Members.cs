using System;

namespace Morph.Engine.Email
{
    /// <summary>
    /// The names under which the senders and the hashing read the record's fields (the compiled
    /// field names, the camel-case names of the SMTP sender and the short names of the SMTP
    /// request): each returns the field of the same position.
    /// </summary>
    public sealed partial class EmailMsg
    {
        internal string mal => this.RecipientsValue;
        internal string mam => this.CcRecipientsValue;
        internal string man => this.BccRecipientsValue;
        internal string mao => this.SubjectValue;
        internal string maq => this.BodyValue;
        internal bool mar => this.IsBodyHtmlValue;
        internal EmailAttachment[] mas => this.AttachmentList;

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
