/*
 * Represents a folder reference as a five-case tagged value. Four cases are shared instances told
 * apart only by TagValue, while the Custom case is a FolderCase subclass under tag 2 that carries
 * an EmailFolderDefinition. Equality, hashing and ordering compare the tag first and look at the
 * folder only when both sides are Custom; the comparer-taking overloads pass their comparer on to
 * the folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Engine.Email;

[Serializable]
internal class EmailFolderRef : IEquatable<EmailFolderRef>, IStructuralEquatable, IComparable<EmailFolderRef>, IComparable, IStructuralComparable
{
    /// <summary>
    /// Case discriminator: 0 Unassigned, 1 Standard, 2 Custom, 3 Alternate, 4 Fallback. Every Is*
    /// property and every comparison reads only this value.
    /// </summary>
    internal readonly int TagValue;

    /// <summary>
    /// There is no shared instance for tag 2, because each Custom value is built around its own
    /// folder.
    /// </summary>
    internal static readonly EmailFolderRef Unassigned = new EmailFolderRef(0);
    internal static readonly EmailFolderRef Standard = new EmailFolderRef(1);
    internal static readonly EmailFolderRef Alternate = new EmailFolderRef(3);
    internal static readonly EmailFolderRef Fallback = new EmailFolderRef(4);

    internal EmailFolderRef(int tag)
    {
        TagValue = tag;
    }

    internal static EmailFolderRef Unassigned2
    {
        get { return Unassigned; }
    }

    internal bool IsUnassigned
    {
        get { return CaseTag == 0; }
    }

    internal static EmailFolderRef Standard2
    {
        get { return Standard; }
    }

    internal bool IsStandard
    {
        get { return CaseTag == 1; }
    }

    /// <summary>
    /// Each call returns a new FolderCase, so two Custom refs to equal folders are different
    /// objects that still compare equal.
    /// </summary>
    internal static EmailFolderRef Custom(EmailFolderDefinition folder)
    {
        return new FolderCase(folder);
    }

    internal bool IsCustom
    {
        get { return CaseTag == 2; }
    }

    internal static EmailFolderRef Alternate2
    {
        get { return Alternate; }
    }

    internal bool IsAlternate
    {
        get { return CaseTag == 3; }
    }

    internal static EmailFolderRef Fallback2
    {
        get { return Fallback; }
    }

    internal bool IsFallback
    {
        get { return CaseTag == 4; }
    }

    internal int CaseTag
    {
        get { return TagValue; }
    }

    /// <summary>
    /// Both text forms use F# printf formatting on this instance, with a format string fetched from
    /// StringLookup.
    /// </summary>
    internal object __DebugDisplay()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailFolderRef, string>>(
            new PrintfFormat<FSharpFunc<EmailFolderRef, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
    }

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EmailFolderRef, string>>(
            new PrintfFormat<FSharpFunc<EmailFolderRef, string>, Unit, string, string, EmailFolderRef>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    /// <summary>
    /// Ordering is by tag difference first, so Standard against Fallback gives 1 - 4 = -3, and any
    /// instance sorts after null. Folders are compared only when both tags are 2, which keeps the
    /// FolderCase casts valid.
    /// </summary>
    public int CompareTo(EmailFolderRef other)
    {
        if (other == null)
        {
            return 1;
        }
        int tag = TagValue;
        int otherTag = other.TagValue;
        if (tag != otherTag)
        {
            return tag - otherTag;
        }
        if (CaseTag == 2)
        {
            EmailFolderDefinition folder = ((FolderCase)this).Folder;
            EmailFolderDefinition otherFolder = ((FolderCase)other).Folder;
            return folder.CompareTo(otherFolder, LanguagePrimitives.GenericComparer);
        }
        return 0;
    }

    /// <summary>
    /// The direct cast sends null to the null branch, which returns 1. An object of another type
    /// throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((EmailFolderRef)obj);
    }

    /// <summary>
    /// The order matches CompareTo(EmailFolderRef), but the folder comparison uses the caller's
    /// comparer.
    /// </summary>
    public int CompareTo(object obj, IComparer comparer)
    {
        EmailFolderRef other = (EmailFolderRef)obj;
        if (other == null)
        {
            return 1;
        }
        int tag = TagValue;
        int otherTag = other.TagValue;
        if (tag != otherTag)
        {
            return tag - otherTag;
        }
        if (CaseTag == 2)
        {
            EmailFolderDefinition folder = ((FolderCase)this).Folder;
            EmailFolderDefinition otherFolder = ((FolderCase)other).Folder;
            return folder.CompareTo(otherFolder, comparer);
        }
        return 0;
    }

    /// <summary>
    /// Non-Custom cases hash to their tag, so Fallback gives 4. Custom starts from seed 2, where (2
    /// &lt;&lt; 6) + (2 &gt;&gt; 2) = 128, giving -1640531527 + folderHash + 128.
    /// </summary>
    public int GetHashCode(IEqualityComparer comparer)
    {
        if (CaseTag == 2)
        {
            FolderCase custom = (FolderCase)this;
            int hash = 2;
            hash = -1640531527 + (custom.Folder.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        return TagValue;
    }

    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    internal bool StructurallyEquals(EmailFolderRef other, IEqualityComparer comparer)
    {
        if (other == null)
        {
            return false;
        }
        if (TagValue != other.TagValue)
        {
            return false;
        }
        if (CaseTag == 2)
        {
            EmailFolderDefinition folder = ((FolderCase)this).Folder;
            EmailFolderDefinition otherFolder = ((FolderCase)other).Folder;
            return folder.Equals(otherFolder, comparer);
        }
        return true;
    }

    /// <summary>
    /// Because of the as cast, null or an object of another type returns false instead of throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comparer)
    {
        EmailFolderRef other = obj as EmailFolderRef;
        if (other != null)
        {
            return StructurallyEquals(other, comparer);
        }
        return false;
    }

    /// <summary>
    /// Unlike StructurallyEquals, the folder check here calls the folder's own Equals with no
    /// comparer.
    /// </summary>
    public bool Equals(EmailFolderRef other)
    {
        if (other == null)
        {
            return false;
        }
        if (TagValue != other.TagValue)
        {
            return false;
        }
        if (CaseTag == 2)
        {
            return ((FolderCase)this).Folder.Equals(((FolderCase)other).Folder);
        }
        return true;
    }

    public sealed override bool Equals(object obj)
    {
        EmailFolderRef other = obj as EmailFolderRef;
        if (other != null)
        {
            return Equals(other);
        }
        return false;
    }

    internal sealed class FolderCaseDebugView
    {
        internal FolderCase Value;

        public FolderCaseDebugView(FolderCase value)
        {
            Value = value;
        }
    }

    [Serializable]
    [DebuggerTypeProxy(typeof(FolderCaseDebugView))]
    internal sealed class FolderCase : EmailFolderRef
    {
        internal readonly EmailFolderDefinition Folder;

        /// <summary>
        /// Tag 2 is set through the base constructor, so IsCustom and the Custom branches in
        /// comparison, hashing and equality recognise this subclass.
        /// </summary>
        internal FolderCase(EmailFolderDefinition folder) : base(2)
        {
            Folder = folder;
        }
    }
}
