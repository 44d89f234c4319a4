/*
 * Groups metadata columns into fixed sets of ProtoColumn values and gives each set value equality.
 * GroupDependencyColumns holds two columns and grows them by one Add each whenever a dependency is
 * recorded. GroupMetadataColumns holds three columns. MetadataColumns is a tagged union with one
 * case for each of project, module, group, table, action, connector and parameter column sets, and
 * an integer tag set at construction picks the case. Equality and hashing walk the fields in a
 * fixed order, and GetColumns flattens any set into a new array so a caller can treat every column
 * the same way.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static partial class ProjectMetadata
    {
        internal sealed partial class GroupDependencyColumns : IEquatable<GroupDependencyColumns>, IStructuralEquatable
        {
            /// <summary>
            /// Renders the record through an F# printf format fetched from fp.cja with a fixed key.
            /// GroupMetadataColumns.ToString and MetadataColumns.ToString pass the same key, so all
            /// three types format through one shared format.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GroupDependencyColumns, string>>(new PrintfFormat<FSharpFunc<GroupDependencyColumns, string>, Unit, string, string, GroupDependencyColumns>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Folds the two column hashes into one int, eax first and then eaw. Each step adds
            /// -1640531527, the column's hash, and the previous value shifted left by 6 plus
            /// shifted right by 2. Because each step mixes in the previous value, swapping the two
            /// columns generally changes the result.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // Starting from 0, the shift term is (0 << 6) + (0 >> 2) = 0. After this step
                    // hash is therefore -1640531527 plus the hash of eax, so a column hash of 5
                    // gives -1640531522. In the default unchecked context the additions wrap
                    // around on overflow.
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, eax) + ((hash << 6) + (hash >> 2)));
                    // Mixes eaw into the running value. The right shift of a signed int is
                    // arithmetic, so a negative running hash stays negative in that term before it
                    // is added to the left shift.
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, eaw) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Uses F#'s generic equality comparer so that the parameterless hash follows the same
            /// structural rules as the comparer overload, keeping it consistent with Equals on two
            /// equal records.
            /// </summary>
            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Gives structural equality under a caller-supplied comparer. The result is true only
            /// when obj is a GroupDependencyColumns whose eaw and then eax both compare equal under
            /// comp. A null obj or any other type gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    GroupDependencyColumns groupDependencyColumn = obj as GroupDependencyColumns;
                    if (groupDependencyColumn != null)
                    {
                        // eaw is checked first; if it differs, eax is never compared.
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.eaw, groupDependencyColumn.eaw))
                        {
                            return HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.eax, groupDependencyColumn.eax);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(obj != null);
                }
            }

            /// <summary>
            /// The F# attribute records three separate curried argument groups of one argument
            /// each, which is how F# callers see this method.
            /// </summary>
            [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
            internal void AddDependency(int rowIndex, GroupDependency dependency, bool isOutgoing)
            {
                GroupDependencyColumns self = this;
                // Hands the row index and both current columns to ProjectMetadata.dwr before
                // anything is appended. dwr therefore sees the columns as they stood before this
                // dependency's entries.
                ProjectMetadata.dwr(rowIndex, self.GetColumns());
                // Outgoing and incoming dependencies differ only in the marker string added to
                // eaw. Both branches then add the dependency's group name to eax, so every call
                // makes exactly one Add to each column.
                if (isOutgoing)
                {
                    eaw.Add(fp.cja(-1604470654));
                    eax.Add(dependency.Group.Name);
                    return;
                }
                else
                {
                    eaw.Add(fp.cja(-1604470628));
                    eax.Add(dependency.Group.Name);
                    return;
                }
            }

            /// <summary>
            /// Returns a new two-element array on every call, with eaw first and eax second.
            /// Replacing an element of the returned array does not change this record's fields.
            /// </summary>
            internal ProtoColumn[] GetColumns()
            {
                return new ProtoColumn[] { eaw, eax };
            }

            /// <summary>
            /// Typed equality uses F#'s equivalence-relation comparison, in which a NaN equals
            /// itself, instead of a supplied comparer. It compares eaw before eax and stops at the
            /// first mismatch.
            /// </summary>
            public bool Equals(GroupDependencyColumns other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(eaw, other.eaw))
                        {
                            return HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(eax, other.eax);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(other != null);
                }
            }

            public override sealed bool Equals(object obj)
            {
                // A null obj or an object of another type fails the cast and yields false. A match
                // defers to the typed overload, so the two overloads agree.
                GroupDependencyColumns groupDependencyColumn = obj as GroupDependencyColumns;
                if (groupDependencyColumn != null)
                {
                    return this.Equals(groupDependencyColumn);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds a record of three ProtoColumn values. The F# mapping attributes mark it as a
        /// record with a non-public representation. The field indexes 0 to 2 on the properties fix
        /// the fields' order for F# reflection and printing.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class GroupMetadataColumns : IEquatable<GroupMetadataColumns>, IStructuralEquatable
        {
            /// <summary>
            /// The backing fields are hidden from the debugger, which shows the getter-only
            /// properties below instead. They are plain internal fields, so code inside the
            /// assembly can still reassign them.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ProtoColumn firstColumn;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ProtoColumn secondColumn;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ProtoColumn thirdColumn;

            /// <summary>
            /// Stores the arguments in the order given. That order decides which column is compared
            /// first and where each column lands in GetColumns.
            /// </summary>
            internal GroupMetadataColumns(ProtoColumn protoColumn, ProtoColumn protoColumn1, ProtoColumn protoColumn2)
            {
                this.firstColumn = protoColumn;
                this.secondColumn = protoColumn1;
                this.thirdColumn = protoColumn2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal ProtoColumn FirstColumn
            {
                get
                {
                    return this.firstColumn;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal ProtoColumn SecondColumn
            {
                get
                {
                    return this.secondColumn;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal ProtoColumn ThirdColumn
            {
                get
                {
                    return this.thirdColumn;
                }
            }

            public override string ToString()
            {
                // Uses the same format key as the other ToString overrides in this file.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GroupMetadataColumns, string>>(new PrintfFormat<FSharpFunc<GroupMetadataColumns, string>, Unit, string, string, GroupMetadataColumns>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Hashes thirdColumn first and firstColumn last, the reverse of the order Equals uses.
            /// Equal records still get equal hashes, because both sides combine the same values in
            /// the same order. With C = -1640531527 and the steps unrolled, the result is C + h1 +
            /// shifts of (C + h2 + shifts of (C + h3)).
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.thirdColumn) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.secondColumn) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.firstColumn) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                else
                {
                    return 0;
                }
            }

            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares firstColumn, secondColumn and thirdColumn under comp, stopping at the first
            /// pair that differs. It returns false for a null obj or for any obj that is not a
            /// GroupMetadataColumns.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    GroupMetadataColumns groupMetadataColumn = obj as GroupMetadataColumns;
                    if (groupMetadataColumn != null)
                    {
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.firstColumn, groupMetadataColumn.firstColumn))
                        {
                            if (HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.secondColumn, groupMetadataColumn.secondColumn))
                            {
                                return HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.thirdColumn, groupMetadataColumn.thirdColumn);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(obj != null);
                }
            }

            /// <summary>
            /// Builds a new three-element array in constructor order. MetadataColumns.GetColumns
            /// builds the same array for its group case straight from these fields instead of
            /// calling this method.
            /// </summary>
            internal ProtoColumn[] GetColumns()
            {
                return new ProtoColumn[] { this.firstColumn, this.secondColumn, this.thirdColumn };
            }

            /// <summary>
            /// Uses F# equivalence-relation equality field by field, first to third, rather than a
            /// supplied comparer.
            /// </summary>
            public bool Equals(GroupMetadataColumns other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.firstColumn, other.firstColumn))
                        {
                            if (HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.secondColumn, other.secondColumn))
                            {
                                return HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.thirdColumn, other.thirdColumn);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(other != null);
                }
            }

            public override sealed bool Equals(object obj)
            {
                // Casts and defers to the typed overload; a null or foreign obj is unequal.
                GroupMetadataColumns groupMetadataColumn = obj as GroupMetadataColumns;
                if (groupMetadataColumn != null)
                {
                    return this.Equals(groupMetadataColumn);
                }
                else
                {
                    return false;
                }
            }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract partial class MetadataColumns : IEquatable<MetadataColumns>, IStructuralEquatable
        {
            /// <summary>
            /// Holds the union case number, fixed by the constructor. The cases are 0 project, 1
            /// module, 2 group, 3 table, 4 action, 5 connector and 6 parameter, matching the
            /// UnionCase indexes on the New factories below. Hashing seeds its value with the tag,
            /// and equality requires equal tags before it casts to a case type.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            [DebuggerNonUserCode]
            internal MetadataColumns(int num)
            {
                this._tag = num;
            }

            /// <summary>
            /// Factory for case 0, which wraps a project column set in a ProjectColumns. The
            /// factories below follow the same pattern for indexes 1 to 6, each returning the base
            /// type so that callers switch on Tag or on the Is properties.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static MetadataColumns NewProjectColumns(ProjectMetadataColumns projectMetadataColumn0)
            {
                ProjectColumns projectColumn = new ProjectColumns(projectMetadataColumn0);
                return projectColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsProjectColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    // True when the tag is 0. Each Is property tests its own case number against
                    // the same Tag, so for tags 0 to 6 exactly one of them holds.
                    return 0 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static MetadataColumns NewModuleColumns(ModuleMetadataColumns moduleMetadataColumn0)
            {
                ModuleColumns moduleColumn = new ModuleColumns(moduleMetadataColumn0);
                return moduleColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsModuleColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 1 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            internal static MetadataColumns NewGroupColumns(GroupMetadataColumns groupMetadataColumn0)
            {
                GroupColumns groupColumn = new GroupColumns(groupMetadataColumn0);
                return groupColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsGroupColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 2 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            internal static MetadataColumns NewTableColumns(TableMetadataColumns tableMetadataColumn0)
            {
                TableColumns tableColumn = new TableColumns(tableMetadataColumn0);
                return tableColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsTableColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 3 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            internal static MetadataColumns NewActionColumns(ActionMetadataColumns actionMetadataColumn0)
            {
                ActionColumns actionColumn = new ActionColumns(actionMetadataColumn0);
                return actionColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsActionColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 4 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            internal static MetadataColumns NewConnectorColumns(ConnectorMetadataColumns connectorMetadataColumn0)
            {
                ConnectorColumns connectorColumn = new ConnectorColumns(connectorMetadataColumn0);
                return connectorColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsConnectorColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 5 == this.Tag;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            internal static MetadataColumns NewParameterColumns(ParameterMetadataColumns parameterMetadataColumn0)
            {
                ParameterColumns parameterColumn = new ParameterColumns(parameterMetadataColumn0);
                return parameterColumn;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsParameterColumns
            {
                [DebuggerNonUserCode]
                get
                {
                    return 6 == this.Tag;
                }
            }

            /// <summary>
            /// Returns the tag stored at construction, which every switch in this class reads.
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
            /// Produces the debugger display text named by the DebuggerDisplay attribute, where nq
            /// drops the surrounding quotes. It uses a different format key from ToString.
            /// </summary>
            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MetadataColumns, string>>(new PrintfFormat<FSharpFunc<MetadataColumns, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MetadataColumns, string>>(new PrintfFormat<FSharpFunc<MetadataColumns, string>, Unit, string, string, MetadataColumns>(fp.cja(-1604462969))).Invoke(this);
            }

            [SpecialName]
            internal sealed partial class ActionColumnsClosure
            {
                /// <summary>
                /// Holds a single ActionColumns value and is hidden from the debugger view.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ActionColumns actionColumns;
            }

            /// <summary>
            /// Seeds the running value with the case tag before it folds in the payload's own
            /// structural hash, so cases whose payloads hash alike still end up apart. For tag 2
            /// the shift term is (2 &lt;&lt; 6) + (2 &gt;&gt; 2) = 128 + 0 = 128, which gives
            /// -1640531527 + h + 128. For tag 0 the term is 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    switch (this.Tag)
                    {
                        case 0:
                        // A tag outside 1 to 6 shares case 0's path and is cast to ProjectColumns.
                        // The factories above only create tags 0 to 6.
                        default:
                            MetadataColumns.ProjectColumns element = (MetadataColumns.ProjectColumns)this;
                            num = 0;
                            num = -1640531527 + (element.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 1:
                            MetadataColumns.ModuleColumns moduleColumn = (MetadataColumns.ModuleColumns)this;
                            num = 1;
                            num = -1640531527 + (moduleColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 2:
                            MetadataColumns.GroupColumns groupColumn = (MetadataColumns.GroupColumns)this;
                            num = 2;
                            num = -1640531527 + (groupColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 3:
                            MetadataColumns.TableColumns tableColumn = (MetadataColumns.TableColumns)this;
                            num = 3;
                            num = -1640531527 + (tableColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 4:
                            MetadataColumns.ActionColumns actionColumn = (MetadataColumns.ActionColumns)this;
                            num = 4;
                            num = -1640531527 + (actionColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 5:
                            MetadataColumns.ConnectorColumns connectorColumn = (MetadataColumns.ConnectorColumns)this;
                            num = 5;
                            num = -1640531527 + (connectorColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        case 6:
                            MetadataColumns.ParameterColumns parameterColumn = (MetadataColumns.ParameterColumns)this;
                            num = 6;
                            num = -1640531527 + (parameterColumn.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                    }
                }
                else
                {
                    return 0;
                }
            }

            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    MetadataColumns metadataColumn = obj as MetadataColumns;
                    if (metadataColumn != null)
                    {
                        // Matching tags are what make the cast of metadataColumn to this case's
                        // type valid in each branch below. Different tags give false without
                        // looking at the payloads.
                        if (this._tag == metadataColumn._tag)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                default:
                                    MetadataColumns.ProjectColumns projectColumn = (MetadataColumns.ProjectColumns)this;
                                    // Each case compares its payload with the other payload
                                    // through that payload's own comparer-aware Equals, passing
                                    // comp along.
                                    return projectColumn.item.Equals(((MetadataColumns.ProjectColumns)metadataColumn).item, comp);
                                case 1:
                                    MetadataColumns.ModuleColumns moduleColumn = (MetadataColumns.ModuleColumns)this;
                                    return moduleColumn.item.Equals(((MetadataColumns.ModuleColumns)metadataColumn).item, comp);
                                case 2:
                                    MetadataColumns.GroupColumns groupColumn = (MetadataColumns.GroupColumns)this;
                                    return groupColumn.item.Equals(((MetadataColumns.GroupColumns)metadataColumn).item, comp);
                                case 3:
                                    MetadataColumns.TableColumns tableColumn = (MetadataColumns.TableColumns)this;
                                    return tableColumn.item.Equals(((MetadataColumns.TableColumns)metadataColumn).item, comp);
                                case 4:
                                    MetadataColumns.ActionColumns actionColumn = (MetadataColumns.ActionColumns)this;
                                    return actionColumn.item.Equals(((MetadataColumns.ActionColumns)metadataColumn).item, comp);
                                case 5:
                                    MetadataColumns.ConnectorColumns connectorColumn = (MetadataColumns.ConnectorColumns)this;
                                    return connectorColumn.item.Equals(((MetadataColumns.ConnectorColumns)metadataColumn).item, comp);
                                case 6:
                                    MetadataColumns.ParameterColumns parameterColumn = (MetadataColumns.ParameterColumns)this;
                                    return parameterColumn.item.Equals(((MetadataColumns.ParameterColumns)metadataColumn).item, comp);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(obj != null);
                }
            }

            /// <summary>
            /// Returns the column set of the active case. The module and group cases build the
            /// array here from their fields in field order. The project, table, action, connector
            /// and parameter cases call their payload's own method and return that array unchanged.
            /// </summary>
            internal ProtoColumn[] GetColumns()
            {
                ProtoColumn[] result;
                switch (this.Tag)
                {
                    case 0:
                    default:
                        MetadataColumns.ProjectColumns element = (MetadataColumns.ProjectColumns)this;
                        return element.item.ggd();
                    case 1:
                        MetadataColumns.ModuleColumns moduleColumn = (MetadataColumns.ModuleColumns)this;
                        ModuleMetadataColumns moduleMetadataColumn = moduleColumn.item;
                        // The module case always yields two columns, ecq then ecr.
                        ProtoColumn[] moduleColumns = new ProtoColumn[] { moduleMetadataColumn.ecq, moduleMetadataColumn.ecr };
                        result = moduleColumns;
                        break;
                    case 2:
                        MetadataColumns.GroupColumns groupColumn = (MetadataColumns.GroupColumns)this;
                        GroupMetadataColumns groupMetadataColumn = groupColumn.item;
                        // Builds the same first, second, third order as
                        // GroupMetadataColumns.GetColumns.
                        ProtoColumn[] groupColumns = new ProtoColumn[] { groupMetadataColumn.firstColumn, groupMetadataColumn.secondColumn, groupMetadataColumn.thirdColumn };
                        result = groupColumns;
                        break;
                    case 3:
                        MetadataColumns.TableColumns tableColumn = (MetadataColumns.TableColumns)this;
                        return tableColumn.item.ggf();
                    case 4:
                        MetadataColumns.ActionColumns actionColumn = (MetadataColumns.ActionColumns)this;
                        return actionColumn.item.gfr();
                    case 5:
                        MetadataColumns.ConnectorColumns connectorColumn = (MetadataColumns.ConnectorColumns)this;
                        return connectorColumn.item.gfu();
                    case 6:
                        MetadataColumns.ParameterColumns parameterColumn = (MetadataColumns.ParameterColumns)this;
                        return parameterColumn.item.ggb();
                }
                // Only the module and group cases reach this return; every other case returns from
                // inside the switch.
                return result;
            }

            /// <summary>
            /// Mirrors Equals(object, comp) but calls each payload's typed Equals with no comparer.
            /// Tags must match before the cast, just as in that overload.
            /// </summary>
            public bool Equals(MetadataColumns other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (this._tag == other._tag)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                default:
                                    MetadataColumns.ProjectColumns element = (MetadataColumns.ProjectColumns)this;
                                    return element.item.Equals(((MetadataColumns.ProjectColumns)other).item);
                                case 1:
                                    MetadataColumns.ModuleColumns moduleColumn = (MetadataColumns.ModuleColumns)this;
                                    return moduleColumn.item.Equals(((MetadataColumns.ModuleColumns)other).item);
                                case 2:
                                    MetadataColumns.GroupColumns groupColumn = (MetadataColumns.GroupColumns)this;
                                    return groupColumn.item.Equals(((MetadataColumns.GroupColumns)other).item);
                                case 3:
                                    MetadataColumns.TableColumns tableColumn = (MetadataColumns.TableColumns)this;
                                    return tableColumn.item.Equals(((MetadataColumns.TableColumns)other).item);
                                case 4:
                                    MetadataColumns.ActionColumns actionColumn = (MetadataColumns.ActionColumns)this;
                                    return actionColumn.item.Equals(((MetadataColumns.ActionColumns)other).item);
                                case 5:
                                    MetadataColumns.ConnectorColumns connectorColumn = (MetadataColumns.ConnectorColumns)this;
                                    return connectorColumn.item.Equals(((MetadataColumns.ConnectorColumns)other).item);
                                case 6:
                                    MetadataColumns.ParameterColumns parameterColumn = (MetadataColumns.ParameterColumns)this;
                                    return parameterColumn.item.Equals(((MetadataColumns.ParameterColumns)other).item);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return !(other != null);
                }
            }

            public override sealed bool Equals(object obj)
            {
                // Casts and defers to the typed overload, so a null obj or an object of another
                // type compares unequal.
                MetadataColumns metadataColumn = obj as MetadataColumns;
                if (metadataColumn != null)
                {
                    return this.Equals(metadataColumn);
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
