/*
 * Holds one outgoing email (recipients, subject, body, HTML flag and an optional attachment) as a
 * value whose equality and hash code depend on all five properties. The object overload of Equals
 * forwards to the typed Equals. The comparer-taking overloads implement IStructuralEquatable by
 * handing the supplied comparer to the F# helpers for the attachment. The parameterless
 * GetHashCode passes F#'s generic equality comparer into the structural overload.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    [Serializable]
    public sealed class EmailMessage : IEquatable<EmailMessage>, IStructuralEquatable
    {
        /// <summary>
        /// Added to the result of every CombineHash step.
        /// </summary>
        private const int HashSeed = -1640531527;

        public EmailMessage(string recepients, string subject, string body, bool isBodyHtml, FSharpOption<EmailAttachment> attachment)
        {
            Recepients = recepients;
            Subject = subject;
            Body = body;
            IsBodyHtml = isBodyHtml;
            Attachment = attachment;
        }

        public string Recepients { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public bool IsBodyHtml { get; private set; }
        public FSharpOption<EmailAttachment> Attachment { get; private set; }

        /// <summary>
        /// Starts at 0 and folds the properties in reverse declaration order, with the attachment
        /// first. Null strings contribute 0, and only the attachment hash uses the supplied
        /// comparer.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Attachment));
            hash = CombineHash(hash, IsBodyHtml ? 1 : 0);
            hash = CombineHash(hash, Body == null ? 0 : Body.GetHashCode());
            hash = CombineHash(hash, Subject == null ? 0 : Subject.GetHashCode());
            hash = CombineHash(hash, Recepients == null ? 0 : Recepients.GetHashCode());
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            EmailMessage other = obj as EmailMessage;
            if (other == null)
            {
                return false;
            }
            // Strings are compared with ordinal string.Equals, and only the attachment comparison
            // goes through the supplied comparer.
            return string.Equals(Recepients, other.Recepients)
                && string.Equals(Subject, other.Subject)
                && string.Equals(Body, other.Body)
                && IsBodyHtml == other.IsBodyHtml
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Attachment, other.Attachment);
        }

        public bool Equals(EmailMessage obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Uses F# equivalence-relation equality for the attachment, since no comparer is given
            // here.
            return string.Equals(Recepients, obj.Recepients)
                && string.Equals(Subject, obj.Subject)
                && string.Equals(Body, obj.Body)
                && IsBodyHtml == obj.IsBodyHtml
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Attachment, obj.Attachment);
        }

        public override bool Equals(object obj)
        {
            EmailMessage other = obj as EmailMessage;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Mixes the running hash with shifts before adding the value. For example, with hash 4 and
        /// value 0, (4 &lt;&lt; 6) + (4 &gt;&gt; 2) = 256 + 1 = 257, so the result is HashSeed +
        /// 257.
        /// </summary>
        private static int CombineHash(int hash, int value)
        {
            return HashSeed + (value + ((hash << 6) + (hash >> 2)));
        }
    }
}
