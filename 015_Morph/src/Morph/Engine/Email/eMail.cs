/*
 * Defines a filter record for email messages and the three-case read-state value it carries. Both
 * types implement structural equality, hashing and ordering, so FSharp.Core's generic comparers
 * can use them. A MessagesFilter holds a read-state case and two optional strings, all set by the
 * constructor and exposed through read-only properties. Its Equals, GetHashCode and CompareTo go
 * through the fields in a fixed order and hand each field to FSharp.Core's generic helpers or to
 * MessagesReadStateFilter's own members. MessagesReadStateFilter reduces each case to an integer
 * tag, so its equality, hashing and ordering all come down to comparing those tags.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class MessagesFilter : IEquatable<MessagesFilter>, IStructuralEquatable, 
                                         IComparable<MessagesFilter>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Read-state case of the filter. Ordering and equality check it first, and hashing mixes
        /// it in last.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal MessagesReadStateFilter readStateFilter;
        /// <summary>
        /// Optional sender text. A null here means None, because FSharp.Core represents None as
        /// null, and Empty relies on that.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> senderFilter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> subjectFilter;

        /// <summary>
        /// The CompilationMapping index gives this property's position among the record's fields: 0
        /// is read state, 1 is sender and 2 is subject. CompareTo and Equals check the fields in
        /// this same order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public MessagesReadStateFilter ReadState
        {
            [DebuggerNonUserCode]
            get
            {
                return this.readStateFilter;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> SenderContains
        {
            [DebuggerNonUserCode]
            get
            {
                return this.senderFilter;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<string> SubjectContains
        {
            [DebuggerNonUserCode]
            get
            {
                return this.subjectFilter;
            }
        }

        /// <summary>
        /// Formats the whole record through an F# printf format fetched from StringLookup by a
        /// numeric key. MessagesReadStateFilter.ToString uses the same key.
        /// </summary>
        public override string ToString()
        {
            PrintfFormat<FSharpFunc<MessagesFilter, string>, Unit, string, string, MessagesFilter> printFormat = new PrintfFormat<FSharpFunc<MessagesFilter, string>, Unit, string, string, MessagesFilter>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessagesFilter, string>>(printFormat).Invoke(this);
        }

        /// <summary>
        /// Stores the arguments as given, with no validation. Pass null for either option to mean
        /// None.
        /// </summary>
        public MessagesFilter(MessagesReadStateFilter readState, FSharpOption<string> senderContains, FSharpOption<string> subjectContains)
        {
            this.readStateFilter = readState;
            this.senderFilter = senderContains;
            this.subjectFilter = subjectContains;
        }

        /// <summary>
        /// Orders the fields lexicographically: read state first, then sender, then subject,
        /// stopping at the first field that differs. For example, Read against Unread yields 1 - 2
        /// = -1 without looking at the strings. A null argument sorts before any instance, so the
        /// result is then 1.
        /// </summary>
        public int CompareTo(MessagesFilter obj)
        {
            int result;
            if (this as MessagesFilter != null)
            {
                if (obj as MessagesFilter != null)
                {
                    IComparer genericComparer = LanguagePrimitives.GenericComparer;
                    MessagesReadStateFilter messagesReadStateFilter = this.readStateFilter;
                    MessagesReadStateFilter messagesReadStateFilter2 = obj.readStateFilter;
                    int num = messagesReadStateFilter.CompareTo(messagesReadStateFilter2, genericComparer);
                    // A negative or positive read-state result is returned as is. Only 0 falls
                    // through to the sender comparison, and the sender result is treated the same
                    // way before the subject is compared.
                    if (num >= 0)
                    {
                        if (num <= 0)
                        {
                            // Options compare by F# generic comparison. None sorts before any Some
                            // value, and two Some values compare their strings.
                            int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.senderFilter, obj.senderFilter);
                            if (num2 >= 0)
                            {
                                if (num2 <= 0)
                                {
                                    FSharpOption<string> fsharpOption = this.subjectFilter;
                                    result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, fsharpOption, obj.subjectFilter);
                                    return result;
                                }
                                return num2;
                            }
                            return num2;
                        }
                        return num;
                    }
                    return num;
                }
                // Reached when obj is null: an existing filter sorts after a missing one.
                result = 1;
            }
            else
            {
                if (obj as MessagesFilter != null)
                {
                    result = -1;
                    return result;
                }
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Casts without a type test. An argument of another type throws InvalidCastException,
        /// while null passes the cast and yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            MessagesFilter obj2 = (MessagesFilter)obj;
            return this.CompareTo(obj2);
        }

        /// <summary>
        /// Uses the same field order as CompareTo(MessagesFilter), but every field comparison uses
        /// the supplied comp rather than the generic comparer. This lets a caller's comparer reach
        /// the option strings and the read-state case. The cast comes before the null check, so an
        /// argument of another type throws.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            MessagesFilter messagesFilter = (MessagesFilter)obj;
            int result;
            if (this as MessagesFilter != null)
            {
                if (obj as MessagesFilter != null)
                {
                    MessagesReadStateFilter messagesReadStateFilter = this.readStateFilter;
                    MessagesReadStateFilter messagesReadStateFilter2 = messagesFilter.readStateFilter;
                    int num = messagesReadStateFilter.CompareTo(messagesReadStateFilter2, comp);
                    if (num >= 0)
                    {
                        if (num <= 0)
                        {
                            int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter, messagesFilter.senderFilter);
                            if (num2 >= 0)
                            {
                                if (num2 <= 0)
                                {
                                    FSharpOption<string> fsharpOption = this.subjectFilter;
                                    result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, fsharpOption, messagesFilter.subjectFilter);
                                    return result;
                                }
                                return num2;
                            }
                            return num2;
                        }
                        return num;
                    }
                    return num;
                }
                result = 1;
            }
            else
            {
                if (obj as MessagesFilter != null)
                {
                    result = -1;
                    return result;
                }
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Mixes the three field hashes in reverse field order: subject, then sender, then read
        /// state. Each step adds a constant, the field hash, and the running value shifted left 6
        /// and right 2. Fields that are equal under comp give equal hashes, which matches
        /// Equals(MessagesFilter, IEqualityComparer).
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this as MessagesFilter != null)
            {
                int num = 0;
                // In the first step num is 0, so both shifts add nothing and num becomes the
                // constant plus the subject hash. Later steps feed that running value through the
                // shifts.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.subjectFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.readStateFilter.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Delegates to the comparer-taking overload, passing FSharp.Core's generic equality
        /// comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Returns true only when all three fields match under comp. The &amp;&amp; chain checks
        /// read state first and stops at the first mismatch. A null obj gives false.
        /// </summary>
        public bool Equals(MessagesFilter obj, IEqualityComparer comp)
        {
            bool result;
            if (this as MessagesFilter != null)
            {
                if (obj as MessagesFilter != null)
                {
                    MessagesReadStateFilter messagesReadStateFilter = this.readStateFilter;
                    MessagesReadStateFilter messagesReadStateFilter2 = obj.readStateFilter;
                    result = (messagesReadStateFilter.Equals(messagesReadStateFilter2, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter, obj.senderFilter) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.subjectFilter, obj.subjectFilter));
                    return result;
                }
                result = false;
            }
            else
            {
                result = ((object)obj as MessagesFilter == null);
            }

            return result;
        }

        /// <summary>
        /// Returns false for null or any object that is not a MessagesFilter, instead of throwing
        /// as CompareTo(object) does.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            MessagesFilter messagesFilter = obj as MessagesFilter;
            return messagesFilter != null && this.Equals(messagesFilter, comp);
        }

        /// <summary>
        /// Builds a new filter on each call, with the Any case and None for both strings. Two
        /// results are Equals and hash alike, though they are distinct objects.
        /// </summary>
        public static MessagesFilter Empty => new MessagesFilter(MessagesReadStateFilter.Any, null, null);

        /// <summary>
        /// Makes the same checks as the comparer-taking overload. The options use FSharp.Core's ER
        /// equality intrinsic instead of a caller's comparer.
        /// </summary>
        public bool Equals(MessagesFilter obj)
        {
            bool result;
            if (this as MessagesFilter != null)
            {
                if (obj as MessagesFilter != null)
                {
                    result = (this.readStateFilter.Equals(obj.readStateFilter) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.senderFilter, obj.senderFilter) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.subjectFilter, obj.subjectFilter));
                    return result;
                }
                result = false;
            }
            else
            {
                result = ((object)obj as MessagesFilter == null);
            }

            return result;
        }

        /// <summary>
        /// Returns false for null or other types, and otherwise defers to the typed Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            MessagesFilter messagesFilter = obj as MessagesFilter;
            return messagesFilter != null && this.Equals(messagesFilter);
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class MessagesReadStateFilter : IEquatable<MessagesReadStateFilter>, IStructuralEquatable, 
                                                  IComparable<MessagesReadStateFilter>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Holds 0 for Any, 1 for Read and 2 for Unread, as set by the shared instances below.
        /// Ordering, equality and hashing read only this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int caseTag;

        /// <summary>
        /// Each case exists as one shared instance, handed out by the Any, Read and Unread
        /// properties. The constructor is internal, so code outside the assembly cannot create
        /// other tags.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MessagesReadStateFilter anyInstance = new MessagesReadStateFilter(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MessagesReadStateFilter readInstance = new MessagesReadStateFilter(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MessagesReadStateFilter unreadInstance = new MessagesReadStateFilter(2);

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static MessagesReadStateFilter Any
        {
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return MessagesReadStateFilter.anyInstance;
            }
        }

        /// <summary>
        /// Tests the tag rather than reference identity, so any instance with tag 0 counts as Any,
        /// even one that is not the shared instance.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAny
        {
            [DebuggerNonUserCode]
            get
            {
                return this.Tag == 0;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static MessagesReadStateFilter Read
        {
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return MessagesReadStateFilter.readInstance;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRead
        {
            [DebuggerNonUserCode]
            get
            {
                return this.Tag == 1;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static MessagesReadStateFilter Unread
        {
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get
            {
                return MessagesReadStateFilter.unreadInstance;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsUnread
        {
            [DebuggerNonUserCode]
            get
            {
                return this.Tag == 2;
            }
        }

        /// <summary>
        /// Exposes caseTag so callers can switch on the case as an integer.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return this.caseTag;
            }
        }

        /// <summary>
        /// Supplies the text for the DebuggerDisplay attribute on this class, whose nq option shows
        /// it without quotes. The text comes from a printf format looked up by key.
        /// </summary>
        [DebuggerNonUserCode]
        [SpecialName]
        internal object __DebugDisplay()
        {
            PrintfFormat<FSharpFunc<MessagesReadStateFilter, string>, Unit, string, string, string> printFormat = new PrintfFormat<FSharpFunc<MessagesReadStateFilter, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessagesReadStateFilter, string>>(printFormat).Invoke(this);
        }

        /// <summary>
        /// Uses the same StringLookup key as MessagesFilter.ToString, formatting this case value.
        /// </summary>
        public override string ToString()
        {
            PrintfFormat<FSharpFunc<MessagesReadStateFilter, string>, Unit, string, string, MessagesReadStateFilter> printFormat = new PrintfFormat<FSharpFunc<MessagesReadStateFilter, string>, Unit, string, string, MessagesReadStateFilter>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessagesReadStateFilter, string>>(printFormat).Invoke(this);
        }

        /// <summary>
        /// Stores the case tag as given. The static instances use only the values 0, 1 and 2.
        /// </summary>
        [DebuggerNonUserCode]
        internal MessagesReadStateFilter(int v)
        {
            this.caseTag = v;
        }

        /// <summary>
        /// Orders cases by tag, so Any &lt; Read &lt; Unread. Differing tags return their
        /// difference, which lies between -2 and 2; for example, Unread against Any gives 2 - 0 =
        /// 2. A null argument sorts first, giving 1.
        /// </summary>
        public int CompareTo(MessagesReadStateFilter obj)
        {
            if (this as MessagesReadStateFilter != null)
            {
                if (obj as MessagesReadStateFilter != null)
                {
                    int num = this.caseTag;
                    int num2 = obj.caseTag;
                    if (num != num2)
                    {
                        return num - num2;
                    }
                    return 0;
                }
                return 1;
            }
            if (obj as MessagesReadStateFilter == null)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Casts without a type test. An argument of another type throws InvalidCastException, and
        /// null yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            MessagesReadStateFilter obj2 = (MessagesReadStateFilter)obj;
            return this.CompareTo(obj2);
        }

        /// <summary>
        /// Compares by tag exactly as CompareTo(MessagesReadStateFilter) does. The cast runs first,
        /// so an argument of another type throws before any check.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            MessagesReadStateFilter messagesReadStateFilter = (MessagesReadStateFilter)obj;
            if (this as MessagesReadStateFilter != null)
            {
                if (obj as MessagesReadStateFilter != null)
                {
                    int num = this.caseTag;
                    int num2 = messagesReadStateFilter.caseTag;
                    if (num != num2)
                    {
                        return num - num2;
                    }
                    return 0;
                }
                return 1;
            }
            if (obj as MessagesReadStateFilter == null)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// The hash is the tag itself (0, 1 or 2), so equal cases hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this as MessagesReadStateFilter != null)
            {
                return this.caseTag;
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Two cases are equal when their tags are equal. A null obj gives false.
        /// </summary>
        public bool Equals(MessagesReadStateFilter obj, IEqualityComparer comp)
        {
            bool result;
            if (this as MessagesReadStateFilter != null)
            {
                if (obj as MessagesReadStateFilter != null)
                {
                    int num = this.caseTag;
                    int num2 = obj.caseTag;
                    result = (num == num2);
                    return result;
                }
                result = false;
            }
            else
            {
                result = ((object)obj as MessagesReadStateFilter == null);
            }

            return result;
        }

        /// <summary>
        /// Returns false for null or an object of another type, and otherwise compares tags.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            MessagesReadStateFilter messagesReadStateFilter = obj as MessagesReadStateFilter;
            return messagesReadStateFilter != null && this.Equals(messagesReadStateFilter, comp);
        }

        /// <summary>
        /// Compares tags without a comparer, giving the same results as
        /// Equals(MessagesReadStateFilter, IEqualityComparer).
        /// </summary>
        public bool Equals(MessagesReadStateFilter obj)
        {
            bool result;
            if (this as MessagesReadStateFilter != null)
            {
                if (obj as MessagesReadStateFilter != null)
                {
                    int num = this.caseTag;
                    int num2 = obj.caseTag;
                    result = (num == num2);
                    return result;
                }
                result = false;
            }
            else
            {
                result = ((object)obj as MessagesReadStateFilter == null);
            }

            return result;
        }

        /// <summary>
        /// Null and objects of other types give false; otherwise tag equality decides.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            MessagesReadStateFilter messagesReadStateFilter = obj as MessagesReadStateFilter;
            return messagesReadStateFilter != null && this.Equals(messagesReadStateFilter);
        }
    }
}
