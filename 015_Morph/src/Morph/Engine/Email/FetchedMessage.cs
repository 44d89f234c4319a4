using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    /// <summary>
    /// One message as an e-mail fetcher (IMAP, Exchange, Gmail) returns it: every part is optional,
    /// None (null) when the server did not give it. Immutable record with F# structural equality,
    /// ordering and hashing over its fields in declaration order.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FetchedMessage : IEquatable<FetchedMessage>, IStructuralEquatable, IComparable<FetchedMessage>, IComparable, IStructuralComparable
    {
        internal FSharpOption<string> from;
        internal FSharpOption<string> to;
        internal FSharpOption<string> cc;
        internal FSharpOption<DateTime> receivedOn;
        internal FSharpOption<string> subject;
        internal FSharpOption<string> pureTextContent;
        internal FSharpOption<string> htmlContent;
        internal FSharpOption<string> messageId;
        internal FSharpOption<decimal> size;

        public FetchedMessage(FSharpOption<string> from, FSharpOption<string> to, FSharpOption<string> cc, FSharpOption<DateTime> receivedOn, FSharpOption<string> subject, FSharpOption<string> pureTextContent, FSharpOption<string> htmlContent, FSharpOption<string> messageId, FSharpOption<decimal> size)
        {
            this.from = from;
            this.to = to;
            this.cc = cc;
            this.receivedOn = receivedOn;
            this.subject = subject;
            this.pureTextContent = pureTextContent;
            this.htmlContent = htmlContent;
            this.messageId = messageId;
            this.size = size;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<string> From => from;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> To => to;

        /// <summary>Cc and Bcc recipients together.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<string> Cc => cc;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<DateTime> ReceivedOn => receivedOn;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<string> Subject => subject;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<string> PureTextContent => pureTextContent;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<string> HtmlContent => htmlContent;

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpOption<string> MessageId => messageId;

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public FSharpOption<decimal> Size => size;

        /// <summary>
        /// The names DatasetBuilder (the message-to-row code) reads: Date is the received time,
        /// Body the plain-text content. The record carries no folder, so Folder is None and the
        /// folder cell of the row stays empty.
        /// </summary>
        public FSharpOption<DateTime> Date => receivedOn;

        public FSharpOption<string> Body => pureTextContent;

        public FSharpOption<string> Folder => null;

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FetchedMessage, string>, Unit, string, string, FetchedMessage>("%+A")).Invoke(this);

        public int CompareTo(FetchedMessage obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((FetchedMessage)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((FetchedMessage)obj, comp);

        internal int CompareTo(FetchedMessage obj, IComparer comp)
        {
            if (obj == null)
            {
                return 1;
            }
            int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, from, obj.from);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, to, obj.to);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, cc, obj.cc);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, receivedOn, obj.receivedOn);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, subject, obj.subject);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, pureTextContent, obj.pureTextContent);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, htmlContent, obj.htmlContent);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, messageId, obj.messageId);
            if (c != 0) return c;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, size, obj.size);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, size) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, messageId) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, htmlContent) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, pureTextContent) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, subject) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, receivedOn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, cc) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, to) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, from) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(FetchedMessage obj, IEqualityComparer comp)
        {
            return obj != null
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, from, obj.from)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, to, obj.to)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, cc, obj.cc)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, receivedOn, obj.receivedOn)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, subject, obj.subject)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, pureTextContent, obj.pureTextContent)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, htmlContent, obj.htmlContent)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, messageId, obj.messageId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, size, obj.size);
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is FetchedMessage other && Equals(other, comp);

        public bool Equals(FetchedMessage obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public override bool Equals(object obj) => obj is FetchedMessage other && Equals(other);
    }
}
