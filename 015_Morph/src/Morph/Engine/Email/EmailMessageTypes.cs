/*
 * Models email attachment filtering as a closed set of five shared AttachmentsFilter instances,
 * each marked by an integer tag from 0 to 4. Every Is* property and all equality, hashing and
 * ordering look only at that tag, so two instances with the same tag behave as one value.
 * EmailAttachment pairs a file name with a content stream and reports the size from that stream.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    [Serializable]
    public sealed class AttachmentsFilter : IEquatable<AttachmentsFilter>, IStructuralEquatable, IComparable<AttachmentsFilter>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Set once in the constructor; the shared instances use 0 through 4 in declaration order.
        /// </summary>
        internal readonly int TagValue;
        internal static readonly AttachmentsFilter DisabledValue = new AttachmentsFilter(0);
        internal static readonly AttachmentsFilter HasAnyValue = new AttachmentsFilter(1);
        internal static readonly AttachmentsFilter HasNonImageValue = new AttachmentsFilter(2);
        internal static readonly AttachmentsFilter HasNoneValue = new AttachmentsFilter(3);
        internal static readonly AttachmentsFilter HasNoneOrOnlyImagesValue = new AttachmentsFilter(4);

        /// <summary>
        /// Internal, so code outside the assembly can only reach the five static instances.
        /// </summary>
        internal AttachmentsFilter(int v)
        {
            TagValue = v;
        }

        /// <summary>
        /// No filter
        /// </summary>
        public static AttachmentsFilter Disabled => DisabledValue;
        public bool IsDisabled => Tag == 0;
        /// <summary>
        /// Can have only images and it must have at least 1
        /// </summary>
        public static AttachmentsFilter HasAny => HasAnyValue;
        public bool IsHasAny => Tag == 1;
        /// <summary>
        /// Can't be email without attachments or images only
        /// </summary>
        public static AttachmentsFilter HasNonImage => HasNonImageValue;
        public bool IsHasNonImage => Tag == 2;
        /// <summary>
        /// Only emails without attachments
        /// </summary>
        public static AttachmentsFilter HasNone => HasNoneValue;
        public bool IsHasNone => Tag == 3;
        /// <summary>
        /// Doesn't have attachments or have attachments but images only
        /// </summary>
        public static AttachmentsFilter HasNoneOrOnlyImages => HasNoneOrOnlyImagesValue;
        public bool IsHasNoneOrOnlyImages => Tag == 4;

        public int Tag => TagValue;

        /// <summary>
        /// Formats through an F# printf format string fetched by StringLookup and applies it to
        /// this instance.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AttachmentsFilter, string>>(
                new PrintfFormat<FSharpFunc<AttachmentsFilter, string>, Unit, string, string, AttachmentsFilter>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// A null argument sorts below every filter. Otherwise the result is the tag difference:
        /// HasNone (3) against HasAny (1) gives 2.
        /// </summary>
        public int CompareTo(AttachmentsFilter obj)
        {
            if (obj == null)
                return 1;
            return TagValue == obj.TagValue ? 0 : TagValue - obj.TagValue;
        }

        /// <summary>
        /// A null argument casts to null and yields 1. An object of another type throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((AttachmentsFilter)obj);
        }

        /// <summary>
        /// The comparer is ignored, so ordering is always by tag.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((AttachmentsFilter)obj);
        }

        /// <summary>
        /// The tag itself is the hash, which keeps hashing consistent with tag equality. The
        /// comparer is not used.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return TagValue;
        }

        public override int GetHashCode()
        {
            // The comparer it passes is ignored by the overload above.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(AttachmentsFilter obj, IEqualityComparer comp)
        {
            return obj != null && TagValue == obj.TagValue;
        }

        /// <summary>
        /// Returns false for null and for objects that are not AttachmentsFilter, and never throws.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as AttachmentsFilter;
            return other != null && Equals(other, comp);
        }

        public bool Equals(AttachmentsFilter obj)
        {
            return obj != null && TagValue == obj.TagValue;
        }

        /// <summary>
        /// Same rule as the comparer overload: equal only when the other object is an
        /// AttachmentsFilter with the same tag.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AttachmentsFilter;
            return other != null && Equals(other);
        }
    }

    [Serializable]
    public partial class EmailAttachment
    {
        internal Stream ContentStream;
        internal string FileName;
        public string Name => FileName;
        /// <summary>
        /// You are responsible for disposing this stream
        /// </summary>
        public Stream Content => ContentStream;
        /// <summary>
        /// Reads Stream.Length on every call, so a stream that cannot report its length throws
        /// NotSupportedException here.
        /// </summary>
        public long Size => ContentStream.Length;
    }
}
