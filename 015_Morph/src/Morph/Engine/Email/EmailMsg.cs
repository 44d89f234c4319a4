/*
 * Holds one email as an immutable record of recipient, copy and blind-copy lists, subject, body,
 * an HTML flag and attachments, all set once by the constructor and exposed through read-only
 * properties. Equality compares the seven fields in declaration order and stops at the first
 * mismatch. The two Equals paths differ only in how the attachment arrays are compared. Hashing is
 * passed to EmailMsgHashing, with the F# generic comparer used by default.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Represents an email information. This data type and its properties are meant to be used via C#, although
    /// it is CLS compliant and should be usable from all .NET languages.
    /// </summary>
    [SerializableAttribute()]
    [CompilationMappingAttribute(SourceConstructFlags.RecordType)]
    public sealed partial class EmailMsg :
        IEquatable<EmailMsg>,
        IStructuralEquatable
    {
        /// <summary>
        /// The three recipient fields are single strings stored and compared as whole values, so
        /// differing separators or spacing make two messages unequal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string RecipientsValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string CcRecipientsValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string BccRecipientsValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string SubjectValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string BodyValue;

        /// <summary>
        /// Part of equality, so identical body text with a different HTML flag gives unequal
        /// messages.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsBodyHtmlValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal EmailAttachment[] AttachmentList;

        /// <summary>
        /// No argument is checked: nulls are stored as given, and two null strings in the same
        /// field count as equal.
        /// </summary>
        public EmailMsg(string recipients, string ccRecipients, string bccRecipients, string subject, string body, bool isBodyHtml, EmailAttachment[] attachments)
        {
            this.RecipientsValue = recipients;
            this.CcRecipientsValue = ccRecipients;
            this.BccRecipientsValue = bccRecipients;
            this.SubjectValue = subject;
            this.BodyValue = body;
            this.IsBodyHtmlValue = isBodyHtml;
            this.AttachmentList = attachments;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Recipients
        {
            [DebuggerNonUserCode]
            get
            {
                return this.RecipientsValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string CcRecipients
        {
            [DebuggerNonUserCode]
            get
            {
                return this.CcRecipientsValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string BccRecipients
        {
            [DebuggerNonUserCode]
            get
            {
                return this.BccRecipientsValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Subject
        {
            [DebuggerNonUserCode]
            get
            {
                return this.SubjectValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string Body
        {
            [DebuggerNonUserCode]
            get
            {
                return this.BodyValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public bool IsBodyHtml
        {
            [DebuggerNonUserCode]
            get
            {
                return this.IsBodyHtmlValue;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public EmailAttachment[] Attachments
        {
            [DebuggerNonUserCode]
            get
            {
                // Returns the stored array reference itself, so changing its elements changes what
                // Equals sees for this message.
                return this.AttachmentList;
            }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailMsg, string>>(
                new PrintfFormat<FSharpFunc<EmailMsg, string>, Unit, string, string, EmailMsg>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Passes the comparer and this message to EmailMsgHashing, with null as the third
            // argument.
            return EmailMsgHashing.ComputeHashCode(comp, this, null);
        }

        public sealed override int GetHashCode()
        {
            // Uses the F# generic equality comparer so the plain hash goes through the same path
            // as the structural one.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(EmailMsg obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }

            // string.Equals is ordinal and case-sensitive, so a subject of "Hi" does not equal
            // "hi"; the attachment arrays are compared through the supplied comparer.
            return string.Equals(this.RecipientsValue, obj.RecipientsValue)
                && string.Equals(this.CcRecipientsValue, obj.CcRecipientsValue)
                && string.Equals(this.BccRecipientsValue, obj.BccRecipientsValue)
                && string.Equals(this.SubjectValue, obj.SubjectValue)
                && string.Equals(this.BodyValue, obj.BodyValue)
                && this.IsBodyHtmlValue == obj.IsBodyHtmlValue
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<EmailAttachment[]>(comp, this.AttachmentList, obj.AttachmentList);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            EmailMsg other = obj as EmailMsg;
            // A null or non-EmailMsg object gives false without calling the typed overload.
            if (other != null)
            {
                return Equals(other, comp);
            }

            return false;
        }

        public bool Equals(EmailMsg obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Same field checks as the comparer overload, but attachments use F# generic ER
            // equality, which compares arrays element by element rather than by reference.
            return string.Equals(this.RecipientsValue, obj.RecipientsValue)
                && string.Equals(this.CcRecipientsValue, obj.CcRecipientsValue)
                && string.Equals(this.BccRecipientsValue, obj.BccRecipientsValue)
                && string.Equals(this.SubjectValue, obj.SubjectValue)
                && string.Equals(this.BodyValue, obj.BodyValue)
                && this.IsBodyHtmlValue == obj.IsBodyHtmlValue
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<EmailAttachment[]>(this.AttachmentList, obj.AttachmentList);
        }

        public sealed override bool Equals(object obj)
        {
            EmailMsg other = obj as EmailMsg;
            // Routed to the typed Equals, so any object of another type is unequal.
            if (other != null)
            {
                return Equals(other);
            }

            return false;
        }
    }
}
