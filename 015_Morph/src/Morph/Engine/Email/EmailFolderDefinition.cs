/*
 * Models an email folder choice as a two-case union: a shared Inbox case that carries no data, and
 * a Custom case that carries a folder name. Create picks the case from a flag and, for Custom,
 * evaluates the folder text against an action. Callers branch with Tag, IsInbox or IsCustom.
 * Equality, hashing and ordering all split on Tag first and then, for Custom only, compare the
 * folder name ordinally, so Custom values with the same name are interchangeable as keys or sort
 * entries, and Inbox values are all equal.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Represents a set of valid email folders.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class EmailFolderDefinition : 
        IComparable,
        IComparable<EmailFolderDefinition>,
        IEquatable<EmailFolderDefinition>,
        IStructuralEquatable,
        IStructuralComparable
    {
        /// <summary>
        /// One Inbox instance is created when the type loads and is returned by the Inbox property,
        /// so repeated calls give the same reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly EmailFolderDefinition InboxSingleton = new InboxCase();

        /// <summary>
        /// Internal, so cases can only be derived from within this assembly.
        /// </summary>
        [DebuggerNonUserCode]
        internal EmailFolderDefinition()
        {
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static EmailFolderDefinition Inbox
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get
            {
                return InboxSingleton;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsInbox
        {
            [DebuggerNonUserCode]
            get
            {
                // A type test rather than a reference check, so any InboxCase instance counts, not
                // only the singleton.
                return this is InboxCase;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static EmailFolderDefinition NewCustom(string item)
        {
            // Each call allocates a new Custom, so two results with the same name are distinct
            // references that still compare equal through Equals.
            return new Custom(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCustom
        {
            [DebuggerNonUserCode]
            get
            {
                return this is Custom;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                // Any case that is not Custom, Inbox included, reports 0; this number drives the
                // ordering and the non-Custom hash.
                return this is Custom ? 1 : 0;
            }
        }

        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Builds the debugger text by running a format string taken from StringLookup over
            // this value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailFolderDefinition, string>>(
                new PrintfFormat<FSharpFunc<EmailFolderDefinition, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailFolderDefinition, string>>(
                new PrintfFormat<FSharpFunc<EmailFolderDefinition, string>, Unit, string, string, EmailFolderDefinition>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        public int CompareTo(EmailFolderDefinition obj)
        {
            // A null argument sorts before any value, so this returns 1.
            if (obj == null)
            {
                return 1;
            }

            int thisTag = Tag;
            int otherTag = obj.Tag;
            // Different cases order by the tag difference: Inbox against Custom gives 0 - 1 = -1,
            // so Inbox sorts before every Custom folder.
            if (thisTag != otherTag)
            {
                return thisTag - otherTag;
            }

            // Tags are equal at this point, so when this is Custom the cast of obj to Custom
            // cannot fail. The comparison is ordinal and case-sensitive, so "Archive" sorts before
            // "archive" because 'A' (65) is less than 'a' (97).
            if (this is Custom custom)
            {
                return string.CompareOrdinal(custom.FolderName, ((Custom)obj).FolderName);
            }

            // Both values are non-Custom cases and compare as equal.
            return 0;
        }

        public int CompareTo(object obj)
        {
            // A non-null argument of another type makes the cast throw InvalidCastException, while
            // null passes through and yields 1.
            return CompareTo((EmailFolderDefinition)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((EmailFolderDefinition)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // For Custom, hash starts at 1, so (1 << 6) + (1 >> 2) = 64 + 0 = 64 and the result is
            // -1640531527 + folderHash + 64; a null name gives folderHash 0 and a hash of
            // -1640531463.
            if (this is Custom custom)
            {
                int hash = 1;
                string folderName = custom.FolderName;
                int folderHash = folderName == null ? 0 : folderName.GetHashCode();
                hash = -1640531527 + (folderHash + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            // Non-Custom cases hash to their tag, 0, which matches the rule that they are all
            // equal.
            return Tag;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(EmailFolderDefinition obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            EmailFolderDefinition other = obj as EmailFolderDefinition;
            if (other != null)
            {
                return Equals(other, comp);
            }

            return false;
        }

        /// <summary>
        /// Factory method to build concrete `EmailFolderDefinition` instances.
        /// </summary>
        /// <param name="action">Used to evaluate the `folderInput` in the correct binding scope.</param>
        /// <param name="useInbox">Indicates whether a generic inbox folder should be used. If true, then the `folderInput` is not used.</param>
        /// <param name="folderInput">Specified the custom folder to read from. Not used when `useInbox` is true.</param>
        /// <returns></returns>
        [CompilationArgumentCounts(new[] { 1, 1, 1 })]
        public static EmailFolderDefinition Create(ActionBase action, bool useInbox, TypifiedText folderInput)
        {
            // With useInbox set, the folder text is never evaluated, so folderInput can be null on
            // this path without error.
            if (useInbox)
            {
                return EmailFolderDefinition.Inbox;
            }

            // The folder name is resolved in the scope of the given action before it is wrapped as
            // a Custom case.
            var folderName = folderInput.GetTextValue(action);
            return EmailFolderDefinition.NewCustom(folderName);
        }

        public bool Equals(EmailFolderDefinition obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A differing tag means Inbox against Custom, and these are never equal even when the
            // Custom name reads like an inbox.
            if (Tag != obj.Tag)
            {
                return false;
            }

            if (this is Custom custom)
            {
                // string.Equals is ordinal and case-sensitive, so "Inbox" and "INBOX" are
                // different Custom folders; two null names are equal.
                return string.Equals(custom.FolderName, ((Custom)obj).FolderName);
            }

            return true;
        }

        /// <summary>
        /// Anything that is not an EmailFolderDefinition, null included, is unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            EmailFolderDefinition other = obj as EmailFolderDefinition;
            if (other != null)
            {
                return Equals(other);
            }

            return false;
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(InboxDebugView))]
        internal sealed class InboxCase : EmailFolderDefinition
        {
            [DebuggerNonUserCode]
            internal InboxCase()
            {
            }
        }

        /// <summary>
        /// Debugger proxy for Custom; its only field is hidden from the variables view.
        /// </summary>
        internal sealed class CustomDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Custom item;

            [DebuggerNonUserCode]
            public CustomDebugView(Custom item)
            {
                this.item = item;
            }
        }

        internal sealed class InboxDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal InboxCase inbox;

            [DebuggerNonUserCode]
            public InboxDebugView(InboxCase inbox)
            {
                this.inbox = inbox;
            }
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(CustomDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Custom : EmailFolderDefinition
        {
            /// <summary>
            /// Holds the name exactly as it was given, possibly null; Item exposes it publicly.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string FolderName;

            [DebuggerNonUserCode]
            internal Custom(string item)
            {
                this.FolderName = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public string Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return FolderName;
                }
            }
        }
    }
}
