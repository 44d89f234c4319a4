/*
 * Defines value-equality types that describe which column groups a project-metadata dependency
 * carries and which kind of dependency it is. DependencyColumns is an F# record of six optional
 * column groups, and its AllColumns flattens whichever groups are present into one de-duplicated
 * ProtoColumn array. ConnectorMetadataColumns adds formatting, hashing, equality and a fixed
 * seven-column AllColumns over its seven ProtoColumn fields. DependencyInfo is a six-case F# union
 * whose integer tag selects the case. Its equality compares tags first and hands same-tag pairs to
 * ProjectMetadata.dwr. Hashing and equality on all three types go through FSharp.Core's generic
 * hash and equality intrinsics.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Morph.Engine
{
  internal static partial class ProjectMetadata
  {
    /// <summary>
    /// The CompilationMapping attribute marks this as an F# record, so the structural equality,
    /// hashing and printing below cover all six fields.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class DependencyColumns : IEquatable<DependencyColumns>, IStructuralEquatable
    {
      /// <summary>
      /// Each group is optional. None means the dependency has no columns of that kind, and
      /// AllColumns turns it into an empty array.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<CallDependencyColumns> callColumns;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<ConnectorDependencyColumns> connectorColumns;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<FileFoldersDependencyColumns> fileFoldersColumns;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<ProgramDependencyColumns> programColumns;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<TableDependencyColumns> tableColumns;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<GroupDependencyColumns> groupColumns;

      /// <summary>
      /// Stores the six options as given without checking any of them, so callers decide which
      /// groups are Some.
      /// </summary>
      internal DependencyColumns(FSharpOption<CallDependencyColumns> call, FSharpOption<ConnectorDependencyColumns> connector, FSharpOption<FileFoldersDependencyColumns> fileFolders, FSharpOption<ProgramDependencyColumns> program, FSharpOption<TableDependencyColumns> table, FSharpOption<GroupDependencyColumns> group)
      {
        callColumns = call;
        connectorColumns = connector;
        fileFoldersColumns = fileFolders;
        programColumns = program;
        tableColumns = table;
        groupColumns = group;
      }

      /// <summary>
      /// Field index 0. The indices 0 to 5 on these properties fix the record's field order for F#
      /// reflection and printing, and they match the constructor's parameter order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal FSharpOption<CallDependencyColumns> Call
      {
        get
        {
          return callColumns;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal FSharpOption<ConnectorDependencyColumns> Connector
      {
        get
        {
          return connectorColumns;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal FSharpOption<FileFoldersDependencyColumns> FileFolders
      {
        get
        {
          return fileFoldersColumns;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal FSharpOption<ProgramDependencyColumns> Program
      {
        get
        {
          return programColumns;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      internal FSharpOption<TableDependencyColumns> Table
      {
        get
        {
          return tableColumns;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      internal FSharpOption<GroupDependencyColumns> Group
      {
        get
        {
          return groupColumns;
        }
      }

      /// <summary>
      /// Formats the whole record with F# printf-style formatting, using the format that fp.cja
      /// returns for this key. The other two ToString methods here pass the same key.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DependencyColumns, string>>(new PrintfFormat<FSharpFunc<DependencyColumns, string>, Unit, string, string, DependencyColumns>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// Folds the field hashes from the last field (group) back to the first (call). Each step
      /// adds a fixed int constant, the field hash, and the running value shifted left 6 plus the
      /// running value shifted right 2. Starting from 0, the first step yields the constant plus
      /// the group hash, and each later step feeds that running value back in.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer)
      {
        if (this != null)
        {
          int num = 0;
          // The caller's comparer is passed through, so it also governs how the option contents
          // are hashed.
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<GroupDependencyColumns>>(comparer, groupColumns) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<TableDependencyColumns>>(comparer, tableColumns) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ProgramDependencyColumns>>(comparer, programColumns) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<FileFoldersDependencyColumns>>(comparer, fileFoldersColumns) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ConnectorDependencyColumns>>(comparer, connectorColumns) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<CallDependencyColumns>>(comparer, callColumns) + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      /// <summary>
      /// Delegates to the comparer overload with FSharp.Core's GenericEqualityComparer, so both
      /// hash paths run the same algorithm.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares fields in declaration order, from call to group, with the caller's comparer and
      /// stops at the first difference. An object of any other type gives false, and two None
      /// options count as equal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj is DependencyColumns other)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<CallDependencyColumns>>(comp, callColumns, other.callColumns))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ConnectorDependencyColumns>>(comp, connectorColumns, other.connectorColumns))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<FileFoldersDependencyColumns>>(comp, fileFoldersColumns, other.fileFoldersColumns))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ProgramDependencyColumns>>(comp, programColumns, other.programColumns))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<TableDependencyColumns>>(comp, tableColumns, other.tableColumns))
                    {
                      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<GroupDependencyColumns>>(comp, groupColumns, other.groupColumns);
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// Returns the columns of all present groups as one array. Example: call gives [a, b], table
      /// gives [b, c] and the other four are None. The slots become [a, b], [], [], [], [b, c], [],
      /// and the result is [a, b, c].
      /// </summary>
      internal ProtoColumn[] AllColumns()
      {
        var columnSets = new ProtoColumn[6][];
        // Map applies the bid.dyb function only when callColumns is Some. DefaultValue substitutes
        // an empty array for None, so every slot of columnSets holds an array before Concat.
        columnSets[0] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<CallDependencyColumns, ProtoColumn[]>(ProjectMetadata.bid.dyb, callColumns));
        columnSets[1] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<ConnectorDependencyColumns, ProtoColumn[]>(ProjectMetadata.bie.dyc, connectorColumns));
        columnSets[2] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<FileFoldersDependencyColumns, ProtoColumn[]>(ProjectMetadata.bif.dyd, fileFoldersColumns));
        // Slot 3 is program and slot 4 is table, following the field order. The union below uses a
        // different order for these two kinds.
        columnSets[3] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<ProgramDependencyColumns, ProtoColumn[]>(ProjectMetadata.big.dye, programColumns));
        columnSets[4] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<TableDependencyColumns, ProtoColumn[]>(ProjectMetadata.bih.dyf, tableColumns));
        columnSets[5] = OptionModule.DefaultValue(new ProtoColumn[0], OptionModule.Map<GroupDependencyColumns, ProtoColumn[]>(ProjectMetadata.bii.dyg, groupColumns));
        // Concat joins the six arrays in slot order. Distinct then drops repeats using F# generic
        // equality and keeps each column's first occurrence, so the output follows group order.
        return ArrayModule.Distinct(ArrayModule.Concat<ProtoColumn>(columnSets));
      }

      /// <summary>
      /// Typed equality uses FSharp.Core's ER equality intrinsic instead of a supplied comparer.
      /// Its field order and early exit match the comparer overload.
      /// </summary>
      public bool Equals(DependencyColumns obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<CallDependencyColumns>>(callColumns, obj.callColumns))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ConnectorDependencyColumns>>(connectorColumns, obj.connectorColumns))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<FileFoldersDependencyColumns>>(fileFoldersColumns, obj.fileFoldersColumns))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ProgramDependencyColumns>>(programColumns, obj.programColumns))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<TableDependencyColumns>>(tableColumns, obj.tableColumns))
                    {
                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<GroupDependencyColumns>>(groupColumns, obj.groupColumns);
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// A value that is not a DependencyColumns, null included, is unequal; otherwise the typed
      /// overload decides.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj is DependencyColumns dependencyColumns)
        {
          return Equals(dependencyColumns);
        }
        return false;
      }
    }

    internal sealed partial class ConnectorMetadataColumns : IEquatable<ConnectorMetadataColumns>, IStructuralEquatable
    {
      /// <summary>
      /// Uses the same formatting key as DependencyColumns.ToString, applied to this class.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectorMetadataColumns, string>>(new PrintfFormat<FSharpFunc<ConnectorMetadataColumns, string>, Unit, string, string, ConnectorMetadataColumns>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// The hash comes from the ProjectMetadata.dwr overload that takes the comparer and this
      /// instance, with the Unit argument passed as null.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer)
      {
        if (this != null)
        {
          return ProjectMetadata.dwr(comparer, this, (Unit)null);
        }
        return 0;
      }

      /// <summary>
      /// Delegates to the comparer overload with FSharp.Core's GenericEqualityComparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares the seven ProtoColumn fields dyn through dyt in that order with the supplied
      /// comparer. It returns false at the first mismatch or when obj is not a
      /// ConnectorMetadataColumns.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj is ConnectorMetadataColumns other)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyn, other.dyn))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyo, other.dyo))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyp, other.dyp))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyq, other.dyq))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyr, other.dyr))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dys, other.dys))
                      {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, dyt, other.dyt);
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// Returns the seven columns in field order dyn to dyt. Unlike DependencyColumns.AllColumns
      /// it neither removes duplicates nor skips any field, so the array length is always seven.
      /// </summary>
      internal ProtoColumn[] AllColumns()
      {
        return new ProtoColumn[]
        {
          dyn,
          dyo,
          dyp,
          dyq,
          dyr,
          dys,
          dyt
        };
      }

      /// <summary>
      /// Makes the same seven comparisons in the same order as the comparer overload, but with the
      /// ER equality intrinsic.
      /// </summary>
      public bool Equals(ConnectorMetadataColumns obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyn, obj.dyn))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyo, obj.dyo))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyp, obj.dyp))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyq, obj.dyq))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyr, obj.dyr))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dys, obj.dys))
                      {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(dyt, obj.dyt);
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// Any argument that is not a ConnectorMetadataColumns gives false; otherwise the typed
      /// overload decides.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj is ConnectorMetadataColumns connectorMetadataColumns)
        {
          return Equals(connectorMetadataColumns);
        }
        return false;
      }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal abstract partial class DependencyInfo : IEquatable<DependencyInfo>, IStructuralEquatable
    {
      /// <summary>
      /// Case index of this union value, read through Tag. As the Is* properties read it: CallInfo
      /// 0, ConnectorInfo 1, PathInfo 2, TableInfo 3, GroupInfo 4, ProgramInfo 5. Here table
      /// precedes program, the reverse of DependencyColumns' field order.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// The tag is readonly, so a value never changes case after construction.
      /// </summary>
      [DebuggerNonUserCode]
      internal DependencyInfo(int tag)
      {
        _tag = tag;
      }

      /// <summary>
      /// Factory for union case 0, wrapping a CallDependency in a CallInfo.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      internal static DependencyInfo NewCallInfo(CallDependency dependency)
      {
        return new CallInfo(dependency);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsCallInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      internal static DependencyInfo NewConnectorInfo(ConnectorDependency dependency)
      {
        return new ConnectorInfo(dependency);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsConnectorInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      /// <summary>
      /// Factory for case 2, wrapping a PathDependency. There is no path group in
      /// DependencyColumns.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      internal static DependencyInfo NewPathInfo(PathDependency dependency)
      {
        return new PathInfo(dependency);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsPathInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      /// <summary>
      /// Factory for case 3. The table case is one of two cases that carry a bool alongside the
      /// dependency.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      internal static DependencyInfo NewTableInfo(TableDependency dependency, bool flag)
      {
        return new TableInfo(dependency, flag);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsTableInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 3;
        }
      }

      /// <summary>
      /// Factory for case 4. Like the table case, it carries a bool next to the dependency.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      internal static DependencyInfo NewGroupInfo(GroupDependency dependency, bool flag)
      {
        return new GroupInfo(dependency, flag);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsGroupInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 4;
        }
      }

      /// <summary>
      /// Factory for case 5, the last index, even though program comes before table in
      /// DependencyColumns.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
      internal static DependencyInfo NewProgramInfo(ProgramDependency dependency)
      {
        return new ProgramInfo(dependency);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsProgramInfo
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 5;
        }
      }

      /// <summary>
      /// Every Is* property tests this number rather than the runtime type, so the stored tag alone
      /// decides which case a value reports.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      /// <summary>
      /// Called through the DebuggerDisplay attribute on the class, where nq shows the text without
      /// quotes. It uses a different format key from ToString.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DependencyInfo, string>>(new PrintfFormat<FSharpFunc<DependencyInfo, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DependencyInfo, string>>(new PrintfFormat<FSharpFunc<DependencyInfo, string>, Unit, string, string, DependencyInfo>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// Hashing of the case contents is delegated to the ProjectMetadata.dwr overload that takes
      /// the comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer)
      {
        if (this != null)
        {
          return ProjectMetadata.dwr(comparer, this, (Unit)null);
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Tags are compared first, so values of different cases are unequal without their contents
      /// being inspected. Same-case pairs go to the dwr overload that takes the comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj is DependencyInfo other)
          {
            int num = _tag;
            int num2 = other._tag;
            if (num == num2)
            {
              return ProjectMetadata.dwr(this, other, comp, (Unit)null);
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// Typed form of the tag-first check; same-case pairs go to the dwr overload without a
      /// comparer.
      /// </summary>
      public bool Equals(DependencyInfo obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num = _tag;
            int num2 = obj._tag;
            if (num == num2)
            {
              return ProjectMetadata.dwr(this, obj, (Unit)null);
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// Sealed, so every case type shares this behaviour: any argument that is not a
      /// DependencyInfo gives false, and otherwise the typed overload decides.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        if (obj is DependencyInfo dependencyInfo)
        {
          return Equals(dependencyInfo);
        }
        return false;
      }
    }
  }
}
