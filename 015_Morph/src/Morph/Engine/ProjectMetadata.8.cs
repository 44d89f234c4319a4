/*
 * Provides structural equality, ordering, hashing and text display for a tagged mode value and for
 * two small records: a five-flag table configuration and a pair of columns. Each mode instance
 * carries an integer tag. The nested subclasses for tags 2, 3 and 4 also hold a dependencies
 * configuration record, and the other tags hold no data. Every comparison, equality and hash
 * method on the mode checks the tag first. Only when both tags match and the case has a payload
 * does it cast both sides to the matching subclass and hand the work to the payload record's own
 * method.
 */
namespace Morph.Engine
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    internal static partial class ProjectMetadata
    {
        internal partial class ProjectMetadataMode : IEquatable<ProjectMetadata.ProjectMetadataMode>, IStructuralEquatable, IComparable<ProjectMetadata.ProjectMetadataMode>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// True for any instance whose stored tag is 5. The check reads only the integer and
            /// never the runtime subclass.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsCase5
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 5;
                }
            }

            /// <summary>
            /// Returns the instance held in eee and does not build a new one on each read. Tag 6
            /// has no payload, so Equals treats any two tag-6 values as equal, even when they are
            /// different objects.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static ProjectMetadata.ProjectMetadataMode Case6
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
                get
                {
                    return eee;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsCase6
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 6;
                }
            }

            /// <summary>
            /// The single source of the case tag for every switch below. It is set once through the
            /// base constructor that each subclass calls with its fixed number.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            /// <summary>
            /// Target of the DebuggerDisplay attribute on the case subclasses ("nq" drops the
            /// quotes). It builds a printf-style format from the string that fp.cja returns,
            /// applies it to this instance, and returns the resulting text.
            /// </summary>
            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ProjectMetadataMode, string>>(
                    new PrintfFormat<FSharpFunc<ProjectMetadata.ProjectMetadataMode, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
            }

            /// <summary>
            /// Works the same way as __DebugDisplay but passes a different argument to fp.cja. The
            /// output therefore depends entirely on the format string returned for that argument.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ProjectMetadataMode, string>>(
                    new PrintfFormat<FSharpFunc<ProjectMetadata.ProjectMetadataMode, string>, Unit, string, string, ProjectMetadata.ProjectMetadataMode>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Orders first by tag and then, only for tags 2 to 4, by payload. Instances of
            /// different cases never reach their payloads.
            /// </summary>
            public int CompareTo(ProjectMetadata.ProjectMetadataMode other)
            {
                // A null argument sorts before any instance, so the method returns a positive
                // value.
                if (other == null)
                {
                    return 1;
                }
                int thisTag = this._tag;
                int otherTag = other._tag;
                // Different tags settle the order by their difference. For example, Modules (tag
                // 2) against Tables (tag 4) gives 2 - 4 = -2, so Modules sorts first.
                if (thisTag != otherTag)
                {
                    return thisTag - otherTag;
                }
                // Both tags are equal at this point, so casting other to the same subclass as this
                // cannot fail for tags 2 to 4.
                switch (this.Tag)
                {
                    case 2:
                        // The Modules payloads are compared with the F# generic comparer, because
                        // this overload takes no comparer from the caller.
                        return ((ProjectMetadata.ProjectMetadataMode.Modules)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Modules)other)._config, LanguagePrimitives.GenericComparer);
                    case 3:
                        return ((ProjectMetadata.ProjectMetadataMode.Groups)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Groups)other)._config, LanguagePrimitives.GenericComparer);
                    case 4:
                        return ((ProjectMetadata.ProjectMetadataMode.Tables)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Tables)other)._config, LanguagePrimitives.GenericComparer);
                    // Tags other than 2, 3 and 4 carry no data, so two instances with the same
                    // such tag compare as equal.
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Casts and forwards to the typed overload. A null argument returns 1 there, and an
            /// object of another type throws InvalidCastException at the cast.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((ProjectMetadata.ProjectMetadataMode)obj);
            }

            /// <summary>
            /// Follows the same steps as the typed CompareTo, except that the caller's comparer is
            /// passed on to the payload's CompareTo.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ProjectMetadata.ProjectMetadataMode other = (ProjectMetadata.ProjectMetadataMode)obj;
                if (other == null)
                {
                    return 1;
                }
                int thisTag = this._tag;
                int otherTag = other._tag;
                if (thisTag != otherTag)
                {
                    return thisTag - otherTag;
                }
                switch (this.Tag)
                {
                    case 2:
                        return ((ProjectMetadata.ProjectMetadataMode.Modules)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Modules)other)._config, comp);
                    case 3:
                        return ((ProjectMetadata.ProjectMetadataMode.Groups)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Groups)other)._config, comp);
                    case 4:
                        return ((ProjectMetadata.ProjectMetadataMode.Tables)this)._config.CompareTo(((ProjectMetadata.ProjectMetadataMode.Tables)other)._config, comp);
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Hashes payload cases by mixing the tag into the payload hash. Payload-free cases
            /// just return their tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash;
                switch (this.Tag)
                {
                    case 2:
                        // Worked example for tag 2: (2 << 6) + (2 >> 2) = 128 + 0 = 128. The hash
                        // is therefore -1640531527 + payloadHash + 128. For tag 3 the added term
                        // is 192, and for tag 4 it is 256 + 1 = 257.
                        hash = 2;
                        return -1640531527 + (((ProjectMetadata.ProjectMetadataMode.Modules)this)._config.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    case 3:
                        hash = 3;
                        return -1640531527 + (((ProjectMetadata.ProjectMetadataMode.Groups)this)._config.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    case 4:
                        hash = 4;
                        return -1640531527 + (((ProjectMetadata.ProjectMetadataMode.Tables)this)._config.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    // Two instances with the same payload-free tag, for example 5, both hash to 5.
                    // This matches Equals, which treats them as equal.
                    default:
                        return this._tag;
                }
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so it gives the same result as calling
            /// GetHashCode(comp) with that comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for null, for a non-mode object (the as cast yields null) and for a
            /// different tag. The tag is checked before any cast to a subclass is attempted.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                ProjectMetadata.ProjectMetadataMode other = obj as ProjectMetadata.ProjectMetadataMode;
                if (other == null || this._tag != other._tag)
                {
                    return false;
                }
                switch (this.Tag)
                {
                    case 2:
                        // Passes the caller's comparer into the payload's structural Equals, so
                        // custom equality reaches the configuration fields.
                        return ((ProjectMetadata.ProjectMetadataMode.Modules)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Modules)other)._config, comp);
                    case 3:
                        return ((ProjectMetadata.ProjectMetadataMode.Groups)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Groups)other)._config, comp);
                    case 4:
                        return ((ProjectMetadata.ProjectMetadataMode.Tables)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Tables)other)._config, comp);
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same tag-then-payload logic as the comparer overload, but it uses the payload's
            /// typed Equals.
            /// </summary>
            public bool Equals(ProjectMetadata.ProjectMetadataMode other)
            {
                if (other == null || this._tag != other._tag)
                {
                    return false;
                }
                switch (this.Tag)
                {
                    case 2:
                        return ((ProjectMetadata.ProjectMetadataMode.Modules)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Modules)other)._config);
                    case 3:
                        return ((ProjectMetadata.ProjectMetadataMode.Groups)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Groups)other)._config);
                    case 4:
                        return ((ProjectMetadata.ProjectMetadataMode.Tables)this)._config.Equals(((ProjectMetadata.ProjectMetadataMode.Tables)other)._config);
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Other types and null give false without throwing. Mode objects are handed to the
            /// typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ProjectMetadata.ProjectMetadataMode other = obj as ProjectMetadata.ProjectMetadataMode;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }

            /// <summary>
            /// The DebuggerTypeProxy named on Groups points here. It stores the wrapped Groups
            /// value in a field that is itself hidden from the debugger.
            /// </summary>
            [SpecialName]
            internal sealed class GroupsDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ProjectMetadata.ProjectMetadataMode.Groups _obj;

                [DebuggerNonUserCode]
                public GroupsDebugView(ProjectMetadata.ProjectMetadataMode.Groups obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// The debugger proxy object for Modules, holding the wrapped value in the same way as
            /// GroupsDebugView.
            /// </summary>
            [SpecialName]
            internal sealed class ModulesDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ProjectMetadata.ProjectMetadataMode.Modules _obj;

                [DebuggerNonUserCode]
                public ModulesDebugView(ProjectMetadata.ProjectMetadataMode.Modules obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// The debugger proxy object for Tables, holding the wrapped value in the same way as
            /// the other two views.
            /// </summary>
            [SpecialName]
            internal sealed class TablesDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ProjectMetadata.ProjectMetadataMode.Tables _obj;

                [DebuggerNonUserCode]
                public TablesDebugView(ProjectMetadata.ProjectMetadataMode.Tables obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// The tag-3 case, carrying a group dependencies configuration. The switches in the
            /// base class cast to this type only when the tag is 3.
            /// </summary>
            [Serializable, SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(ProjectMetadata.ProjectMetadataMode.GroupsDebugView))]
            internal sealed class Groups : ProjectMetadata.ProjectMetadataMode
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly ProjectMetadata.GroupDependenciesConfig _config;

                [DebuggerNonUserCode]
                internal Groups(ProjectMetadata.GroupDependenciesConfig @_config) : base(3)
                {
                    this._config = @_config;
                }

                [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                internal ProjectMetadata.GroupDependenciesConfig Config
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._config;
                    }
                }
            }

            /// <summary>
            /// The tag-2 case, carrying a module dependencies configuration.
            /// </summary>
            [Serializable, SpecialName, DebuggerTypeProxy(typeof(ProjectMetadata.ProjectMetadataMode.ModulesDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Modules : ProjectMetadata.ProjectMetadataMode
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly ProjectMetadata.ModuleDependenciesConfig _config;

                [DebuggerNonUserCode]
                internal Modules(ProjectMetadata.ModuleDependenciesConfig @_config) : base(2)
                {
                    this._config = @_config;
                }

                [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                internal ProjectMetadata.ModuleDependenciesConfig Config
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._config;
                    }
                }
            }

            /// <summary>
            /// The tag-4 case, carrying a table dependencies configuration.
            /// </summary>
            [Serializable, SpecialName, DebuggerTypeProxy(typeof(ProjectMetadata.ProjectMetadataMode.TablesDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Tables : ProjectMetadata.ProjectMetadataMode
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly ProjectMetadata.TableDependenciesConfig _config;

                [DebuggerNonUserCode]
                internal Tables(ProjectMetadata.TableDependenciesConfig @_config) : base(4)
                {
                    this._config = @_config;
                }

                [CompilationMapping(SourceConstructFlags.Field, 4, 0), DebuggerNonUserCode]
                internal ProjectMetadata.TableDependenciesConfig Config
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._config;
                    }
                }
            }
        }

        /// <summary>
        /// An immutable-by-API record of five flags. It has structural equality over all five, an
        /// ordering that starts from the first flag, and a hash that folds in every flag.
        /// </summary>
        [Serializable, CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class TableDependenciesConfig : IEquatable<ProjectMetadata.TableDependenciesConfig>, IStructuralEquatable, IComparable<ProjectMetadata.TableDependenciesConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The five flags can be read only through the Setting getters. Nothing in this class
            /// assigns them after construction.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _setting1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _setting2;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _setting3;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _setting4;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _setting5;

            /// <summary>
            /// Stores each argument in the field with the same number. No validation is done, and
            /// every combination of flags is accepted.
            /// </summary>
            internal TableDependenciesConfig(bool setting1, bool setting2, bool setting3, bool setting4, bool setting5)
            {
                this._setting1 = setting1;
                this._setting2 = setting2;
                this._setting3 = setting3;
                this._setting4 = setting4;
                this._setting5 = setting5;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal bool Setting1
            {
                get
                {
                    return this._setting1;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal bool Setting2
            {
                get
                {
                    return this._setting2;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal bool Setting3
            {
                get
                {
                    return this._setting3;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal bool Setting4
            {
                get
                {
                    return this._setting4;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            internal bool Setting5
            {
                get
                {
                    return this._setting5;
                }
            }

            /// <summary>
            /// Formats the record through the same fp.cja-based format that the mode's ToString
            /// uses.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.TableDependenciesConfig, string>>(
                    new PrintfFormat<FSharpFunc<ProjectMetadata.TableDependenciesConfig, string>, Unit, string, string, ProjectMetadata.TableDependenciesConfig>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Orders by _setting1 first. A null argument sorts first, so the method returns 1.
            /// </summary>
            public int CompareTo(ProjectMetadata.TableDependenciesConfig other)
            {
                if (other == null)
                {
                    return 1;
                }
                // bool.CompareTo places false before true. For example, this true and other false
                // gives 1, so this sorts after other.
                int result = this._setting1.CompareTo(other._setting1);
                if (result != 0)
                {
                    return result;
                }
                // When the first flags are equal, the rest of the ordering is decided by dwr,
                // which receives both records and a null comparer.
                return ProjectMetadata.dwr(this, other, null);
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((ProjectMetadata.TableDependenciesConfig)obj);
            }

            /// <summary>
            /// Casts the argument, so a non-record object throws InvalidCastException. A null
            /// argument returns 1.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ProjectMetadata.TableDependenciesConfig other = (ProjectMetadata.TableDependenciesConfig)obj;
                if (other == null)
                {
                    return 1;
                }
                int result = this._setting1.CompareTo(other._setting1);
                if (result != 0)
                {
                    return result;
                }
                // Tied first flags are passed to dws along with both records and null, not the
                // comp argument.
                return ProjectMetadata.dws(this, other, null);
            }

            /// <summary>
            /// Folds the flags into the hash in reverse order, from _setting5 down to _setting1.
            /// Each step adds the flag as 1 or 0 plus the previous hash shifted both ways. comp is
            /// not used because the fields are plain bools.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Worked example: with hash starting at 0, a false _setting5 gives -1640531527 + 0
                // + 0 = -1640531527, and a true one gives -1640531526.
                hash = -1640531527 + ((this._setting5 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this._setting4 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this._setting3 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this._setting2 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this._setting1 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// A non-record or null argument gives false. Otherwise the flags are compared in
            /// order, and the check stops at the first one that differs.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                ProjectMetadata.TableDependenciesConfig other = obj as ProjectMetadata.TableDependenciesConfig;
                if (other == null)
                {
                    return false;
                }
                return this._setting1 == other._setting1
                    && this._setting2 == other._setting2
                    && this._setting3 == other._setting3
                    && this._setting4 == other._setting4
                    && this._setting5 == other._setting5;
            }

            /// <summary>
            /// Same field-by-field check as the comparer overload. Two records are equal only when
            /// all five flags match.
            /// </summary>
            public bool Equals(ProjectMetadata.TableDependenciesConfig other)
            {
                if (other == null)
                {
                    return false;
                }
                return this._setting1 == other._setting1
                    && this._setting2 == other._setting2
                    && this._setting3 == other._setting3
                    && this._setting4 == other._setting4
                    && this._setting5 == other._setting5;
            }

            /// <summary>
            /// Hands any matching record to the typed Equals. Every other argument, including null,
            /// gives false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ProjectMetadata.TableDependenciesConfig other = obj as ProjectMetadata.TableDependenciesConfig;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        [Serializable, CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed partial class TableDependencyColumns : IEquatable<ProjectMetadata.TableDependencyColumns>, IStructuralEquatable
        {
            /// <summary>
            /// The first of the two columns. Both are set only by the constructor.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Morph.FSContracts.ProtoColumn _firstColumn;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Morph.FSContracts.ProtoColumn _secondColumn;

            /// <summary>
            /// Stores the two columns as given, in order. No null or duplicate check is made, so
            /// the same column may appear in both slots.
            /// </summary>
            internal TableDependencyColumns(Morph.FSContracts.ProtoColumn firstColumn, Morph.FSContracts.ProtoColumn secondColumn)
            {
                this._firstColumn = firstColumn;
                this._secondColumn = secondColumn;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal Morph.FSContracts.ProtoColumn FirstColumn
            {
                get
                {
                    return this._firstColumn;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal Morph.FSContracts.ProtoColumn SecondColumn
            {
                get
                {
                    return this._secondColumn;
                }
            }

            /// <summary>
            /// Formats the pair through the same fp.cja-based format used by the other ToString
            /// methods.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.TableDependencyColumns, string>>(
                    new PrintfFormat<FSharpFunc<ProjectMetadata.TableDependencyColumns, string>, Unit, string, string, ProjectMetadata.TableDependencyColumns>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Hashes _secondColumn first and then _firstColumn, using the caller's comparer for
            /// each column. Swapping the two columns therefore normally changes the hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ProtoColumn>(comp, this._secondColumn) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ProtoColumn>(comp, this._firstColumn) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            /// <summary>
            /// Uses the F# generic equality comparer for both column hashes.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
