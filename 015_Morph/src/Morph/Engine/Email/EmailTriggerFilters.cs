/*
 * Holds the four conditions an email trigger uses to pick messages (read state, an optional sender
 * text, an optional subject text, and an attachments rule) as an immutable value with structural
 * equality, ordering and hashing. Equality and comparison check the fields in declaration order
 * and stop at the first difference, while the hash mixes them in reverse order. The
 * comparer-taking overloads pass their IComparer or IEqualityComparer down to every field, and the
 * plain overloads use F#'s default generic comparer or equality. Empty gives the no-restriction
 * value, and MessagesFilter projects the three message-level conditions into a separate filter.
 */
namespace Morph.Engine.Email
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class EmailTriggerFilters : IEquatable<EmailTriggerFilters>, IComparable<EmailTriggerFilters>, IStructuralEquatable, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The four fields have no setter through the public properties, so a value does not change
        /// after construction, which keeps its hash stable while it sits in a hashed collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal MessagesReadStateFilter readStateFilter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> senderFilter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> subjectFilter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AttachmentsFilter attachmentsFilter;

        /// <summary>
        /// Arguments are stored exactly as given, with no checks; an absent sender or subject
        /// condition is F#'s None, which is represented as null, as Empty does.
        /// </summary>
        public EmailTriggerFilters(MessagesReadStateFilter readState, FSharpOption<string> senderContains, FSharpOption<string> subjectContains, AttachmentsFilter attachments)
        {
            this.readStateFilter = readState;
            this.senderFilter = senderContains;
            this.subjectFilter = subjectContains;
            this.attachmentsFilter = attachments;
        }

        /// <summary>
        /// Ordering is lexicographic: read state first, then sender, then subject, then
        /// attachments, and the first non-zero result is returned. For example, two values with
        /// equal read states where one sender is None and the other is Some "a" order by the sender
        /// alone, because F# ranks None below Some.
        /// </summary>
        public int CompareTo(EmailTriggerFilters obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    IComparer genericComparer = LanguagePrimitives.GenericComparer;
                    MessagesReadStateFilter cm = this.readStateFilter;
                    MessagesReadStateFilter otherReadState = obj.readStateFilter;
                    int num = cm.CompareTo(otherReadState, genericComparer);
                    if (num != 0)
                    {
                        return num;
                    }
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.senderFilter, obj.senderFilter);
                    if (num2 != 0)
                    {
                        return num2;
                    }
                    int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.subjectFilter, obj.subjectFilter);
                    if (num3 != 0)
                    {
                        return num3;
                    }
                    genericComparer = LanguagePrimitives.GenericComparer;
                    AttachmentsFilter attachments = this.attachmentsFilter;
                    AttachmentsFilter otherAttachments = obj.attachmentsFilter;
                    return attachments.CompareTo(otherAttachments, genericComparer);
                }
                // A non-null value sorts after a null one.
                return 1;
            }
            // Two nulls compare equal, and null sorts before any value.
            return (obj == null) ? 0 : -1;
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is some other type, and a null obj falls
        /// through to the null rules of the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((EmailTriggerFilters) obj);
        }

        /// <summary>
        /// Same order of fields as the typed overload, but the caller's comparer is used for every
        /// field instead of GenericComparer, so nested structural comparisons follow it.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            EmailTriggerFilters other = (EmailTriggerFilters) obj;
            if (this != null)
            {
                if ((EmailTriggerFilters) obj != null)
                {
                    MessagesReadStateFilter cm = this.readStateFilter;
                    MessagesReadStateFilter otherReadState = other.readStateFilter;
                    int num = cm.CompareTo(otherReadState, comp);
                    if (num != 0)
                    {
                        return num;
                    }
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter, other.senderFilter);
                    if (num2 != 0)
                    {
                        return num2;
                    }
                    int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.subjectFilter, other.subjectFilter);
                    if (num3 != 0)
                    {
                        return num3;
                    }
                    AttachmentsFilter attachments = this.attachmentsFilter;
                    AttachmentsFilter otherAttachments = other.attachmentsFilter;
                    return attachments.CompareTo(otherAttachments, comp);
                }
                return 1;
            }
            return ((EmailTriggerFilters) obj == null) ? 0 : -1;
        }

        /// <summary>
        /// Each step computes num = constant + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)),
        /// starting from attachments and ending with read state. The first step, from num = 0,
        /// therefore yields the constant plus the attachments hash. Values that are equal under
        /// comp hash the same fields the same way, so they get the same result.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + (this.attachmentsFilter.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.subjectFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.readStateFilter.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer, matching the comparer-free Equals below.
        /// </summary>
        public sealed override int GetHashCode() => 
            this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Each field is checked in declaration order with the supplied comparer, and false is
        /// returned as soon as one differs.
        /// </summary>
        public bool Equals(EmailTriggerFilters obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    MessagesReadStateFilter readState = this.readStateFilter;
                    MessagesReadStateFilter otherReadState = obj.readStateFilter;
                    if (readState.Equals(otherReadState, comp))
                    {
                        if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.senderFilter, obj.senderFilter))
                        {
                            return false;
                        }
                        if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.subjectFilter, obj.subjectFilter))
                        {
                            return false;
                        }
                        AttachmentsFilter attachments = this.attachmentsFilter;
                        AttachmentsFilter otherAttachments = obj.attachmentsFilter;
                        return attachments.Equals(otherAttachments, comp);
                    }
                    return false;
                }
                return false;
            }
            // Two nulls count as equal.
            return (obj == null);
        }

        /// <summary>
        /// The as cast yields null for a null obj or another type, so both give false without
        /// reaching the typed overload.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            EmailTriggerFilters objB = obj as EmailTriggerFilters;
            return (objB != null) && this.Equals(objB, comp);
        }

        /// <summary>
        /// Same field order as the comparer overload, but the fields' own Equals is used and
        /// options go through F#'s default generic equality.
        /// </summary>
        public bool Equals(EmailTriggerFilters obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (!this.readStateFilter.Equals(obj.readStateFilter))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.senderFilter, obj.senderFilter))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.subjectFilter, obj.subjectFilter))
                    {
                        return false;
                    }
                    return this.attachmentsFilter.Equals(obj.attachmentsFilter);
                }
                return false;
            }
            return (obj == null);
        }

        public sealed override bool Equals(object obj)
        {
            EmailTriggerFilters objB = obj as EmailTriggerFilters;
            return (objB != null) && this.Equals(objB);
        }

        /// <summary>
        /// Builds the text from an F# printf-style format fetched through StringLookup and applied
        /// to this value.
        /// </summary>
        public override string ToString() => 
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailTriggerFilters, string>>(new PrintfFormat<FSharpFunc<EmailTriggerFilters, string>, Unit, string, string, EmailTriggerFilters>(StringLookup.LookupString(-1667707898))).Invoke(this);

        /// <summary>
        /// A new value on each read: any read state, no sender or subject condition, and
        /// attachments filtering disabled.
        /// </summary>
        public static EmailTriggerFilters Empty =>
            new EmailTriggerFilters(MessagesReadStateFilter.Any, null, null, AttachmentsFilter.Disabled);

        /// <summary>
        /// The CompilationMapping index gives each property's position among the record's fields, 0
        /// to 3, in the same order as the constructor parameters.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public MessagesReadStateFilter ReadState
        {
            [DebuggerNonUserCode]
            get => this.readStateFilter;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> SenderContains
        {
            [DebuggerNonUserCode]
            get => this.senderFilter;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<string> SubjectContains
        {
            [DebuggerNonUserCode]
            get => this.subjectFilter;
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public AttachmentsFilter Attachments
        {
            [DebuggerNonUserCode]
            get => this.attachmentsFilter;
        }

        /// <summary>
        /// Drops the attachments rule and passes on the other three conditions unchanged.
        /// </summary>
        public MessagesFilter MessagesFilter =>
            new MessagesFilter(this.readStateFilter, this.senderFilter, this.subjectFilter);
    }
}
