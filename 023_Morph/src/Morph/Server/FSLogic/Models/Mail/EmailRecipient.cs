using System;

namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// One recipient of a server e-mail, by its address (an F# single-case union: EmailRecipient of string).
    /// </summary>
    [Serializable]
    public sealed class EmailRecipient : IEquatable<EmailRecipient>
    {
        internal readonly string item;

        private EmailRecipient(string item)
        {
            this.item = item;
        }

        public static EmailRecipient NewEmailRecipient(string item) => new EmailRecipient(item);

        /// <summary>The recipient's e-mail address.</summary>
        public string Item => this.item;

        public bool Equals(EmailRecipient other) => other is not null && string.Equals(this.item, other.item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as EmailRecipient);

        public override int GetHashCode() => this.item == null ? 0 : StringComparer.Ordinal.GetHashCode(this.item);

        public override string ToString() => this.item;
    }
}
