/*
 * Defines two immutable value types for licence data: a restriction that holds either a maximum
 * Version or an expiry DateTime, and a pack record of name, server type, expiry date and spaces
 * number. Both build their equality, hashing and ordering purely from their contents using F# core
 * comparers, so equal contents give equal hashes and a stable sort order. The restriction tells
 * its two cases apart by runtime type, exposed as Tag, and every comparison checks Tag before it
 * looks at the held value. Text output for both comes from F# printf formatting with format
 * strings fetched from StringLookup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
    /// <summary>
    /// Two-case union: a MaxVersion or an ExpirtationDate. Instances come only from NewMaxVersion
    /// and NewExpirtationDate, because every constructor is internal.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class CommandLineWorkerRestriction : IEquatable<CommandLineWorkerRestriction>,
        IStructuralEquatable, IComparable<CommandLineWorkerRestriction>, IComparable, IStructuralComparable
    {
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMaxVersion
        {
            [DebuggerNonUserCode]
            get => this is MaxVersion;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsExpirtationDate
        {
            [DebuggerNonUserCode]
            get => this is ExpirtationDate;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            // Tag is 1 for ExpirtationDate and 0 for anything else, so MaxVersion is 0. CompareTo,
            // Equals and GetHashCode all branch on this value.
            [DebuggerNonUserCode]
            get => this is ExpirtationDate ? 1 : 0;
        }

        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(MaxVersionDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class MaxVersion : CommandLineWorkerRestriction
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Version version;

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public Version Item
            {
                [DebuggerNonUserCode]
                get => this.version;
            }

            [DebuggerNonUserCode]
            internal MaxVersion(Version v)
            {
                this.version = v;
            }
        }

        /// <summary>
        /// Factory for the MaxVersion case; the result is typed as the base class so callers match
        /// on IsMaxVersion, Tag or a type test.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        public static CommandLineWorkerRestriction NewMaxVersion(Version item) =>
            new MaxVersion(item);

        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(ExpirationDateDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ExpirtationDate : CommandLineWorkerRestriction
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DateTime date;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public DateTime Item
            {
                [DebuggerNonUserCode]
                get => this.date;
            }

            [DebuggerNonUserCode]
            internal ExpirtationDate(DateTime v)
            {
                this.date = v;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static CommandLineWorkerRestriction NewExpirtationDate(DateTime item) =>
            new ExpirtationDate(item);

        /// <summary>
        /// Backs the DebuggerDisplay attribute by running an F# printf format, fetched from
        /// StringLookup by key, on this instance.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CommandLineWorkerRestriction, string>>(
            new PrintfFormat<FSharpFunc<CommandLineWorkerRestriction, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528)))
            .Invoke(this);

        /// <summary>
        /// Uses a different lookup key from __DebugDisplay; AdvancedSpacesPack.ToString uses this
        /// same key.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CommandLineWorkerRestriction, string>>(
            new PrintfFormat<FSharpFunc<CommandLineWorkerRestriction, string>, Unit, string, string, CommandLineWorkerRestriction>(StringLookup.LookupString(-1667707898)))
            .Invoke(this);

        /// <summary>
        /// Orders by Tag first, so every MaxVersion sorts before every ExpirtationDate (0 - 1 =
        /// -1). Within one case it compares the held values: Versions with the F# generic comparer,
        /// dates with DateTime.Compare. A null argument sorts before any instance.
        /// </summary>
        public int CompareTo(CommandLineWorkerRestriction obj) => this == null ? (obj == null ? 0 : -1) : (obj == null ? 1 : (this.Tag == obj.Tag ? (!(this is MaxVersion) ? DateTime.Compare(((ExpirtationDate)this).date, ((ExpirtationDate)(object)obj).date) : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(LanguagePrimitives.GenericComparer, ((MaxVersion)this).version, ((MaxVersion)(object)obj).version)) : this.Tag - obj.Tag));

        /// <summary>
        /// A non-null argument that is not a CommandLineWorkerRestriction makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((CommandLineWorkerRestriction)obj);

        /// <summary>
        /// Same ordering as the typed overload, but the given comparer is passed down for the
        /// Version comparison. Dates still use DateTime.Compare.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => this == null ? ((CommandLineWorkerRestriction)obj == null ? 0 : -1) : ((CommandLineWorkerRestriction)obj == null ? 1 : (this.Tag == ((CommandLineWorkerRestriction)obj).Tag ? (!(this is MaxVersion) ? DateTime.Compare(((ExpirtationDate)this).date, ((ExpirtationDate)(object)(CommandLineWorkerRestriction)obj).date) : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comp, ((MaxVersion)this).version, ((MaxVersion)(object)(CommandLineWorkerRestriction)obj).version)) : this.Tag - ((CommandLineWorkerRestriction)obj).Tag));

        /// <summary>
        /// Hash is a constant plus the value's hash plus a per-case term: (0 &lt;&lt; 6) + (0
        /// &gt;&gt; 2) = 0 for MaxVersion, and (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64 for
        /// ExpirtationDate. The two cases therefore differ even when their value hashes match.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => this == null ? 0 : (this is MaxVersion ? -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comp, ((MaxVersion)this).version) + ((0 << 6) + (0 >> 2))) : -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, ((ExpirtationDate)this).date) + ((1 << 6) + (1 >> 2))));

        /// <summary>
        /// Parameterless form defers to the comparer form with the F# generic equality comparer, so
        /// both hashes agree with both Equals overloads.
        /// </summary>
        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Equal only when Tags match and the held values are equal. Versions are compared through
        /// the given comparer and dates through DateTime.Equals.
        /// </summary>
        public bool Equals(CommandLineWorkerRestriction obj, IEqualityComparer comp) => this == null ? obj == null : (obj != null && this.Tag == obj.Tag && (this is MaxVersion ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comp, ((MaxVersion)this).version, ((MaxVersion)(object)obj).version) : DateTime.Equals(((ExpirtationDate)this).date, ((ExpirtationDate)(object)obj).date)));

        public bool Equals(object obj, IEqualityComparer comp) => obj is CommandLineWorkerRestriction && this.Equals((CommandLineWorkerRestriction)obj, comp);

        /// <summary>
        /// Same as the comparer overload, but Versions go through the F# generic equality intrinsic
        /// with no explicit comparer.
        /// </summary>
        public bool Equals(CommandLineWorkerRestriction obj) => this == null ? obj == null : (obj != null && this.Tag == obj.Tag && (this is MaxVersion ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(((MaxVersion)this).version, ((MaxVersion)(object)obj).version) : DateTime.Equals(((ExpirtationDate)this).date, ((ExpirtationDate)(object)obj).date)));

        /// <summary>
        /// Returns false for null or any object of another type, rather than throwing.
        /// </summary>
        public sealed override bool Equals(object obj) => obj is CommandLineWorkerRestriction && this.Equals((CommandLineWorkerRestriction)obj);

        /// <summary>
        /// Internal and empty, which keeps the set of subclasses inside this assembly.
        /// </summary>
        [DebuggerNonUserCode]
        internal CommandLineWorkerRestriction()
        {
        }

        /// <summary>
        /// Registered through DebuggerTypeProxy as the debugger view of a MaxVersion; it only keeps
        /// a reference to the case it shows.
        /// </summary>
        [SpecialName]
        internal sealed class MaxVersionDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal MaxVersion maxVersion;

            [DebuggerNonUserCode]
            public MaxVersionDebugView(MaxVersion v)
            {
                this.maxVersion = v;
            }
        }

        /// <summary>
        /// Debugger proxy for ExpirtationDate, set up the same way as MaxVersionDebugView.
        /// </summary>
        [SpecialName]
        internal sealed class ExpirationDateDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ExpirtationDate expirationDate;

            [DebuggerNonUserCode]
            public ExpirationDateDebugView(ExpirtationDate v)
            {
                this.expirationDate = v;
            }
        }
    }

    /// <summary>
    /// Immutable record of four fields, set once in the constructor. Equality, hashing and ordering
    /// all cover all four fields.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AdvancedSpacesPack : IEquatable<AdvancedSpacesPack>, IStructuralEquatable,
        IComparable<AdvancedSpacesPack>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AdvancedSpacesServerType serverType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime expirationDate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AdvancedSpacesNumber spacesNumber;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name
        {
            [DebuggerNonUserCode]
            get => this.name;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public AdvancedSpacesServerType ServerType
        {
            [DebuggerNonUserCode]
            get => this.serverType;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DateTime ExpirationDate
        {
            [DebuggerNonUserCode]
            get => this.expirationDate;
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public AdvancedSpacesNumber SpacesNumber
        {
            [DebuggerNonUserCode]
            get => this.spacesNumber;
        }

        /// <summary>
        /// No argument checks: a null name is stored as is. CompareOrdinal sorts a null name first,
        /// and GetHashCode hashes it as 0.
        /// </summary>
        public AdvancedSpacesPack(
          string name,
          AdvancedSpacesServerType serverType,
          DateTime expirationDate,
          AdvancedSpacesNumber spacesNumber)
        {
            this.name = name;
            this.serverType = serverType;
            this.expirationDate = expirationDate;
            this.spacesNumber = spacesNumber;
        }

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AdvancedSpacesPack, string>>(new PrintfFormat<FSharpFunc<AdvancedSpacesPack, string>, Unit, string, string, AdvancedSpacesPack>(StringLookup.LookupString(-1667707898))).Invoke(this);

        /// <summary>
        /// Lexicographic order: name (ordinal), then serverType, then expirationDate, then
        /// spacesNumber. Each later field is consulted only when all earlier ones tie.
        /// </summary>
        public int CompareTo(AdvancedSpacesPack obj) {
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            int num = string.CompareOrdinal(this.name, obj.name);
            if (num < 0) return num;
            if (num > 0) return num;
            AdvancedSpacesServerType ownServerType = this.serverType;
            AdvancedSpacesServerType spacesServerType = obj.serverType;
            // Turns the relational result into -1, 0 or 1, so for example a larger serverType
            // returns 1 whatever the gap.
            int x1 = ownServerType > spacesServerType ? 1 : (ownServerType < spacesServerType ? -1 : 0);
            if (x1 < 0) return x1;
            if (x1 > 0) return x1;
            int x2 = DateTime.Compare(this.expirationDate, obj.expirationDate);
            // Only here is spacesNumber compared, with the F# generic comparer passed to its own
            // CompareTo(object, IComparer).
            return x2 < 0 ? x2 : (x2 > 0 ? x2 : this.spacesNumber.CompareTo((object)obj.spacesNumber, LanguagePrimitives.GenericComparer));
        }

        public int CompareTo(object obj) => this.CompareTo((AdvancedSpacesPack)obj);

        /// <summary>
        /// Same field order as the typed overload; only the spacesNumber step receives the caller's
        /// comparer. A non-AdvancedSpacesPack argument makes the cast throw.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            AdvancedSpacesPack advancedSpacesPack = (AdvancedSpacesPack)obj;
            if (this == null)
                return (AdvancedSpacesPack)obj == null ? 0 : -1;
            if ((AdvancedSpacesPack)obj == null)
                return 1;
            int num1 = string.CompareOrdinal(this.name, advancedSpacesPack.name);
            if (num1 < 0) return num1;
            if (num1 > 0) return num1;
            AdvancedSpacesServerType ownServerType = this.serverType;
            AdvancedSpacesServerType spacesServerType = advancedSpacesPack.serverType;
            int num2 = ownServerType > spacesServerType ? 1 : (ownServerType < spacesServerType ? -1 : 0);
            if (num2 < 0) return num2;
            if (num2 > 0) return num2;
            int num3 = DateTime.Compare(this.expirationDate, advancedSpacesPack.expirationDate);
            return num3 < 0 ? num3 : (num3 > 0 ? num3 : this.spacesNumber.CompareTo((object)advancedSpacesPack.spacesNumber, comp));
        }

        /// <summary>
        /// Folds the fields in reverse of the comparison order. Each step adds a constant, the
        /// field hash, and (hash &lt;&lt; 6) + (hash &gt;&gt; 2) of the running value, so the same
        /// values in different fields give different results.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            int hash = 0;
            // Starting from 0, the shift terms are 0, so after this line the hash is the constant
            // plus spacesNumber's hash.
            hash = -1640531527 + (this.spacesNumber.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.expirationDate) + ((hash << 6) + (hash >> 2)));
            // Uses the server type's integer value directly as its hash contribution.
            hash = -1640531527 + ((int)this.serverType + ((hash << 6) + (hash >> 2)));
            // The name's hash comes from string.GetHashCode and ignores comp, which matches the
            // ordinal string.Equals used by both Equals overloads.
            hash = -1640531527 + ((this.name == null ? 0 : this.name.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Checks the fields in declaration order and stops at the first mismatch. Only
        /// spacesNumber receives comp; the name uses ordinal string.Equals and the date uses
        /// DateTime.Equals.
        /// </summary>
        public bool Equals(AdvancedSpacesPack obj, IEqualityComparer comp) => this != null ? obj != null && string.Equals(this.name, obj.name) && this.serverType == obj.serverType && DateTime.Equals(this.expirationDate, obj.expirationDate) && this.spacesNumber.Equals(obj.spacesNumber, comp) : obj == null;

        public bool Equals(object obj, IEqualityComparer comp)
        {
            AdvancedSpacesPack advancedSpacesPack = this;
            // The as test makes any non-pack or null argument return false before the typed
            // overload runs.
            return (object)(obj as AdvancedSpacesPack) != null && advancedSpacesPack.Equals((AdvancedSpacesPack)obj, comp);
        }

        /// <summary>
        /// Same field checks as the comparer overload, but spacesNumber uses its own parameterless
        /// Equals.
        /// </summary>
        public bool Equals(AdvancedSpacesPack obj) => this == null ? obj == null : obj != null && string.Equals(this.name, obj.name) && this.serverType == obj.serverType && DateTime.Equals(this.expirationDate, obj.expirationDate) && this.spacesNumber.Equals(obj.spacesNumber);

        /// <summary>
        /// Returns false for null or any other type, consistent with the comparer form.
        /// </summary>
        public sealed override bool Equals(object obj) => obj is AdvancedSpacesPack && this.Equals((AdvancedSpacesPack)obj);
    }
}
