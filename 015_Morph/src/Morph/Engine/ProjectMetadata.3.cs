/*
 * Bundles the ProtoColumn instances behind several project metadata tables into F# record-style
 * classes, one column object per output column, and exposes each bundle as a column array in a
 * fixed order. CallDependencyColumns and ConnectorDependencyColumns fill their columns one row at
 * a time. Their AddRow first passes the row index and the column array to ProjectMetadata.dwr,
 * then appends one string to each column, so every column grows by exactly one entry per call. The
 * selector classes are stateless F# function objects with a shared Instance that map a record to
 * its column array, so code that takes an FSharpFunc can get the columns of any record kind.
 * Equality and hashing follow F# structural rules: they compare or mix the column fields one by
 * one, using either a supplied IEqualityComparer or F#'s generic comparer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.FSContracts;
namespace Morph.Engine
{
  internal static partial class ProjectMetadata
  {
    internal sealed partial class ActionMetadataColumns : IEquatable<ProjectMetadata.ActionMetadataColumns>, IStructuralEquatable
    {
      /// <summary>
      /// Column1 through Column12 return the fields dwu to dxf in order. The field dwt has no
      /// getter among them, although it comes first in ToColumns and in both Equals overloads.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal ProtoColumn Column1
      {
        get
        {
          return this.dwu;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal ProtoColumn Column2
      {
        get
        {
          return this.dwv;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal ProtoColumn Column3
      {
        get
        {
          return this.dww;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      internal ProtoColumn Column4
      {
        get
        {
          return this.dwx;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      internal ProtoColumn Column5
      {
        get
        {
          return this.dwy;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      internal ProtoColumn Column6
      {
        get
        {
          return this.dwz;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 7)]
      internal ProtoColumn Column7
      {
        get
        {
          return this.dxa;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 8)]
      internal ProtoColumn Column8
      {
        get
        {
          return this.dxb;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 9)]
      internal ProtoColumn Column9
      {
        get
        {
          return this.dxc;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 10)]
      internal ProtoColumn Column10
      {
        get
        {
          return this.dxd;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 11)]
      internal ProtoColumn Column11
      {
        get
        {
          return this.dxe;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 12)]
      internal ProtoColumn Column12
      {
        get
        {
          return this.dxf;
        }
      }

      /// <summary>
      /// Builds an F# printf format from the text returned by fp.cja(-1604462969), then applies the
      /// resulting function to this record. The other two records' ToString methods use the same
      /// key.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ActionMetadataColumns, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.ActionMetadataColumns, string>, Unit, string, string, ProjectMetadata.ActionMetadataColumns>(fp.cja(-1604462969))).Invoke((ProjectMetadata.ActionMetadataColumns)this);
      }

      /// <summary>
      /// A null receiver hashes to 0. Otherwise the comparer and this record are handed to
      /// ProjectMetadata.dwr, and its result is returned unchanged.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          return ProjectMetadata.dwr(comp, this, (Unit) null);
        }
      }

      /// <summary>
      /// Routes through the comparer overload with F#'s GenericEqualityComparer, so both hash
      /// methods agree for the same record when that comparer is used.
      /// </summary>
      public override sealed int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// A null argument, or one that is not an ActionMetadataColumns, gives false. Otherwise dwt,
      /// dwu, dwv, dww and dwx are compared with comp in that order, stopping at the first
      /// mismatch. Only when all five match does ProjectMetadata.dwr get this record, the other
      /// record and comp to make the final decision.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ProjectMetadata.ActionMetadataColumns o = obj as ProjectMetadata.ActionMetadataColumns;
          if (o != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dwt, o.dwt))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dwu, o.dwu))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dwv, o.dwv))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dww, o.dww))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dwx, o.dwx))
                    {
                      return ProjectMetadata.dwr(this, o, comp, (Unit) null);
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
          // With a null receiver, equality holds only when the argument is also null.
          return (object) null == obj;
        }
      }

      /// <summary>
      /// Returns a new 13-element array on each call: dwt first, then the twelve fields behind
      /// Column1 to Column12 in order. Any caller that indexes into the array depends on this
      /// order.
      /// </summary>
      internal ProtoColumn[] ToColumns()
      {
        return new ProtoColumn[13]{this.dwt, this.dwu, this.dwv, this.dww, this.dwx, this.dwy, this.dwz, this.dxa, this.dxb, this.dxc, this.dxd, this.dxe, this.dxf};
      }

      /// <summary>
      /// Compares dwt, dwu and dwv with F# generic equality, short-circuiting at the first
      /// difference. If all three match, ProjectMetadata.dwr receives both records and decides the
      /// result. A null argument gives false.
      /// </summary>
      public bool Equals(ProjectMetadata.ActionMetadataColumns obj)
      {
        if (this != null)
        {
          if ((object) obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.dwt, obj.dwt))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.dwu, obj.dwu))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.dwv, obj.dwv))
                {
                  return ProjectMetadata.dwr(this, obj, (Unit) null);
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
            return false;
          }
        }
        else
        {
          return (object) null == obj;
        }
      }

      /// <summary>
      /// Null, or any object that is not an ActionMetadataColumns, is unequal. Otherwise the typed
      /// Equals decides.
      /// </summary>
      public override sealed bool Equals(object obj)
      {
        ProjectMetadata.ActionMetadataColumns local = obj as ProjectMetadata.ActionMetadataColumns;
        if (local != null)
        {
          return this.Equals(local);
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Four-column record for call dependencies. The fields are internal so that AddRow and the
    /// selector classes read them directly, and each AddRow call writes one row across all four
    /// columns.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class CallDependencyColumns : IEquatable<ProjectMetadata.CallDependencyColumns>, IStructuralEquatable
    {
      /// <summary>
      /// For every call dependency row, this column receives the same value, from
      /// fp.cja(-1604470741).
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn dependencyKind;

      /// <summary>
      /// Receives the callable unit's type name with its first letter uppercased.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn unitType;

      /// <summary>
      /// Receives one of two values, chosen by whether the dependency is defined by a parameter.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn detail;

      /// <summary>
      /// Receives the project file name for project units and the module name for every other unit
      /// type.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn name;

      /// <summary>
      /// Stores the four columns exactly as passed in; none of them is checked for null.
      /// </summary>
      internal CallDependencyColumns(ProtoColumn dependencyKind, ProtoColumn unitType, ProtoColumn detail, ProtoColumn name)
      {
        this.dependencyKind = dependencyKind;
        this.unitType = unitType;
        this.detail = detail;
        this.name = name;
      }

      /// <summary>
      /// Read-only access to the four fields, numbered 0 to 3 in the CompilationMapping attributes,
      /// which is also the order ToColumns uses.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal ProtoColumn DependencyKind
      {
        get
        {
          return this.dependencyKind;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal ProtoColumn UnitType
      {
        get
        {
          return this.unitType;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal ProtoColumn Detail
      {
        get
        {
          return this.detail;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal ProtoColumn Name
      {
        get
        {
          return this.name;
        }
      }

      /// <summary>
      /// Uses the same formatting scheme and the same fp.cja key as ActionMetadataColumns.ToString.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.CallDependencyColumns, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.CallDependencyColumns, string>, Unit, string, string, ProjectMetadata.CallDependencyColumns>(fp.cja(-1604462969))).Invoke((ProjectMetadata.CallDependencyColumns)this);
      }

      /// <summary>
      /// A null receiver hashes to 0; otherwise the four field hashes are mixed with comp.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          // Starts at 0 and folds in the fields in reverse declaration order: name, detail,
          // unitType, dependencyKind. Each step adds the field hash plus h shifted left by 6 and
          // right by 2 to -1640531527. Example: the first step, with h at 0, gives -1640531527
          // plus the hash of name, because both shifts of 0 are 0.
          int h = 0;
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.name) + ((h << 6) + (h >> 2)));
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.detail) + ((h << 6) + (h >> 2)));
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.unitType) + ((h << 6) + (h >> 2)));
          // Int arithmetic wraps on overflow in C#'s default unchecked context, so large field
          // hashes still produce a result instead of an exception.
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.dependencyKind) + ((h << 6) + (h >> 2)));
          return h;
         }
      }

      /// <summary>
      /// Delegates to the comparer overload with F#'s GenericEqualityComparer, matching the
      /// behaviour of the other records here.
      /// </summary>
      public override sealed int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares dependencyKind, unitType, detail and name with comp in that order, returning true
      /// only when all four match. A null argument, or one of a different type, gives false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ProjectMetadata.CallDependencyColumns o = obj as ProjectMetadata.CallDependencyColumns;
          if (o != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dependencyKind, o.dependencyKind))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.unitType, o.unitType))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.detail, o.detail))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.name, o.name))
                  {
                      return true;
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
          return (object) null == obj;
        }
      }

      /// <summary>
      /// The CompilationArgumentCounts value {1, 1} marks rowIndex and cd as two separate curried
      /// argument groups for F# callers. The body passes the current columns to
      /// ProjectMetadata.dwr, then appends one value to each of the four columns.
      /// </summary>
      [CompilationArgumentCounts(new int[] {1, 1})]
      internal void AddRow(int rowIndex, CallDependency cd)
      {
        ProjectMetadata.CallDependencyColumns local = this;
        // Runs before any value is appended, so dwr sees the columns as they stood before this row
        // was added.
        ProjectMetadata.dwr(rowIndex, local.ToColumns());
        // The callable unit's TypeName goes through StringUtil.UppercaseFirst before it is stored.
        string str = StringUtil.UppercaseFirst(cd.CallableUnitDefinition.TypeName);
        this.unitType.Add(str);
        this.dependencyKind.Add(fp.cja(-1604470741));
        // When cd.DefinedByParameter is true the detail is fp.cja(-1604470722), otherwise
        // fp.cja(-1604470578). ConnectorDependencyColumns.AddRow picks between these same two keys
        // based on the connector type.
        string str1 = !cd.DefinedByParameter ? fp.cja(-1604470578) : fp.cja(-1604470722);
        this.detail.Add(str1);
        ProtoColumn protoColumn = this.name;
        string str2;
        // Units of type CallableUnitType.Project are named by ProjectFileName.Value; every other
        // unit type is named by ModuleName.Value.
        if (cd.CallableUnitDefinition.Type == CallableUnitType.Project)
          str2 = cd.CallableUnitDefinition.ProjectFileName.Value;
        else
          str2 = cd.CallableUnitDefinition.ModuleName.Value;
        protoColumn.Add(str2);
      }

      /// <summary>
      /// Returns a new array in the order dependencyKind, unitType, detail, name.
      /// CallColumnsSelector delegates here, so it inherits this order.
      /// </summary>
      internal ProtoColumn[] ToColumns()
      {
        return new ProtoColumn[4]{this.dependencyKind, this.unitType, this.detail, this.name};
      }
      /// <summary>
      /// Compares the four fields in declaration order with F# generic equality. Once the first
      /// three match, the comparison of name is the result. A null argument gives false.
      /// </summary>
      public bool Equals(ProjectMetadata.CallDependencyColumns obj)
      {
        if (this != null)
        {
          if ((object) obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.dependencyKind, obj.dependencyKind))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.unitType, obj.unitType))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.detail, obj.detail))
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.name, obj.name);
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
            return false;
          }
        }
        else
        {
          return (object) null == obj;
        }
      }

      /// <summary>
      /// Null, or any object that is not a CallDependencyColumns, is unequal; otherwise the typed
      /// Equals decides.
      /// </summary>
      public override sealed bool Equals(object obj)
      {
        ProjectMetadata.CallDependencyColumns local = obj as ProjectMetadata.CallDependencyColumns;
        if (local != null)
        {
          return this.Equals(local);
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// F# function from CallDependencyColumns to its column array. It holds no state, so the shared
    /// Instance can serve every caller.
    /// </summary>
    [Serializable]
    internal sealed class CallColumnsSelector : FSharpFunc<ProjectMetadata.CallDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal CallColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.CallColumnsSelector Instance = new ProjectMetadata.CallColumnsSelector();

      /// <summary>
      /// Returns whatever ToColumns returns, including that method's column order.
      /// </summary>
      public override ProtoColumn[] Invoke(ProjectMetadata.CallDependencyColumns l)
      {
        return l.ToColumns();
      }
    }

    /// <summary>
    /// F# function from ConnectorDependencyColumns to its column array, exposed through one shared
    /// Instance.
    /// </summary>
    [Serializable]
    internal sealed class ConnectorColumnsSelector : FSharpFunc<ProjectMetadata.ConnectorDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal ConnectorColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.ConnectorColumnsSelector Instance = new ProjectMetadata.ConnectorColumnsSelector();

      /// <summary>
      /// Builds the array inline rather than calling ConnectorDependencyColumns.ToColumns, but uses
      /// the same order: dependencyKind, detail, name. A change to either order has to be made in
      /// both places to keep them aligned.
      /// </summary>
      public override ProtoColumn[] Invoke(ProjectMetadata.ConnectorDependencyColumns l)
      {
        return new ProtoColumn[3]{l.dependencyKind, l.detail, l.name};
      }
    }

    /// <summary>
    /// F# function with one shared Instance that maps a FileFoldersDependencyColumns to an array of
    /// its fields.
    /// </summary>
    [Serializable]
    internal sealed class FileFoldersColumnsSelector : FSharpFunc<ProjectMetadata.FileFoldersDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal FileFoldersColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.FileFoldersColumnsSelector Instance = new ProjectMetadata.FileFoldersColumnsSelector();

      public override ProtoColumn[] Invoke(ProjectMetadata.FileFoldersDependencyColumns l)
      {
        // Returns a new three-element array holding eag, eah and eai, in that order.
        return new ProtoColumn[3]{l.eag, l.eah, l.eai};
      }
    }

    /// <summary>
    /// F# function with one shared Instance that maps a ProgramDependencyColumns to a new
    /// two-element array holding edi and then edj.
    /// </summary>
    [Serializable]
    internal sealed class ProgramColumnsSelector : FSharpFunc<ProjectMetadata.ProgramDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal ProgramColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.ProgramColumnsSelector Instance = new ProjectMetadata.ProgramColumnsSelector();

      public override ProtoColumn[] Invoke(ProjectMetadata.ProgramDependencyColumns l)
      {
        return new ProtoColumn[2]{l.edi, l.edj};
      }
    }

    /// <summary>
    /// F# function with one shared Instance that maps a TableDependencyColumns to a new two-element
    /// array holding eff and then efg.
    /// </summary>
    [Serializable]
    internal sealed class TableColumnsSelector : FSharpFunc<ProjectMetadata.TableDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal TableColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.TableColumnsSelector Instance = new ProjectMetadata.TableColumnsSelector();

      public override ProtoColumn[] Invoke(ProjectMetadata.TableDependencyColumns l)
      {
        return new ProtoColumn[2]{l.eff, l.efg};
      }
    }

    /// <summary>
    /// F# function with one shared Instance that maps a GroupDependencyColumns to a new two-element
    /// array holding eaw and then eax.
    /// </summary>
    [Serializable]
    internal sealed class GroupColumnsSelector : FSharpFunc<ProjectMetadata.GroupDependencyColumns, ProtoColumn[]>
    {
      [DebuggerNonUserCode]
      internal GroupColumnsSelector()
      {
      }

      internal static readonly ProjectMetadata.GroupColumnsSelector Instance = new ProjectMetadata.GroupColumnsSelector();

      public override ProtoColumn[] Invoke(ProjectMetadata.GroupDependencyColumns l)
      {
        return new ProtoColumn[2]{l.eaw, l.eax};
      }
    }

    /// <summary>
    /// Three-column record for data connector dependencies, filled one row per AddRow call, like
    /// CallDependencyColumns but without a unit type column.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class ConnectorDependencyColumns : IEquatable<ProjectMetadata.ConnectorDependencyColumns>, IStructuralEquatable
    {
      /// <summary>
      /// For every connector row, this column receives the same value, from fp.cja(-1604470566).
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn dependencyKind;

      /// <summary>
      /// Receives one of two values, chosen by whether the connector definition's type is Source.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn detail;

      /// <summary>
      /// Receives the connector definition's Name as it is.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn name;

      /// <summary>
      /// Stores the three columns exactly as passed in; none of them is checked for null.
      /// </summary>
      internal ConnectorDependencyColumns(ProtoColumn dependencyKind, ProtoColumn detail, ProtoColumn name)
      {
        this.dependencyKind = dependencyKind;
        this.detail = detail;
        this.name = name;
      }

      /// <summary>
      /// Read-only access to the three fields, numbered 0 to 2, which matches the order of
      /// ToColumns and ConnectorColumnsSelector.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal ProtoColumn DependencyKind
      {
        get
        {
          return this.dependencyKind;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal ProtoColumn Detail
      {
        get
        {
          return this.detail;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal ProtoColumn Name
      {
        get
        {
          return this.name;
        }
      }

      /// <summary>
      /// Uses the same fp.cja format key as the other records' ToString methods.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ConnectorDependencyColumns, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.ConnectorDependencyColumns, string>, Unit, string, string, ProjectMetadata.ConnectorDependencyColumns>(fp.cja(-1604462969))).Invoke((ProjectMetadata.ConnectorDependencyColumns)this);
      }

      /// <summary>
      /// A null receiver hashes to 0; otherwise the three field hashes are mixed with comp.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          // Folds in name, detail and dependencyKind in that order, using the same constant and
          // shifts as CallDependencyColumns. Example: the first step, with h at 0, yields
          // -1640531527 plus the hash of name.
          int h = 0;
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.name) + ((h << 6) + (h >> 2)));
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.detail) + ((h << 6) + (h >> 2)));
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comp, this.dependencyKind) + ((h << 6) + (h >> 2)));
          return h;
        }
      }

      public override sealed int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares dependencyKind, detail and name with comp in that order. Once the first two
      /// match, the comparison of name is the result; null or foreign-typed arguments give false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ProjectMetadata.ConnectorDependencyColumns o = obj as ProjectMetadata.ConnectorDependencyColumns;
          if (o != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.dependencyKind, o.dependencyKind))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.detail, o.detail))
              {
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comp, this.name, o.name);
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
          return (object) null == obj;
        }
      }

      /// <summary>
      /// Same two curried groups as CallDependencyColumns.AddRow. It hands the current columns to
      /// ProjectMetadata.dwr, then appends exactly one value to each of the three columns.
      /// </summary>
      [CompilationArgumentCounts(new int[] {1, 1})]
      internal void AddRow(int rowIndex, ConnectorDependency cd)
      {
        ProjectMetadata.ConnectorDependencyColumns local = this;
        // Called before any append, so dwr receives the columns as they stood before this row.
        ProjectMetadata.dwr(rowIndex, local.ToColumns());
        this.dependencyKind.Add(fp.cja(-1604470566));
        // Source connectors get fp.cja(-1604470722), and every other DataConnectorDefinitionType
        // gets fp.cja(-1604470578).
        string str = cd.DataConnectorDefinition.Type != DataConnectorDefinitionType.Source ? fp.cja(-1604470578) : fp.cja(-1604470722);
        this.detail.Add(str);
        this.name.Add(cd.DataConnectorDefinition.Name);
      }

      /// <summary>
      /// Returns a new array in the order dependencyKind, detail, name. This order is repeated
      /// inline in ConnectorColumnsSelector.
      /// </summary>
      internal ProtoColumn[] ToColumns()
      {
        return new ProtoColumn[3]{this.dependencyKind, this.detail, this.name};
      }
      /// <summary>
      /// Compares the three fields in declaration order with F# generic equality, stopping at the
      /// first difference. A null argument gives false.
      /// </summary>
      public bool Equals(ProjectMetadata.ConnectorDependencyColumns obj)
      {
        if (this != null)
        {
          if ((object) obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.dependencyKind, obj.dependencyKind))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.detail, obj.detail))
              {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.name, obj.name);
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
          return (object) null == obj;
        }
      }

      /// <summary>
      /// Null, or any object that is not a ConnectorDependencyColumns, is unequal; otherwise the
      /// typed Equals decides.
      /// </summary>
      public override sealed bool Equals(object obj)
      {
        ProjectMetadata.ConnectorDependencyColumns local = obj as ProjectMetadata.ConnectorDependencyColumns;
        if (local != null)
        {
          return this.Equals(local);
        }
        else
        {
          return false;
        }
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed partial class ConnectorMetadataColumns : IEquatable<ProjectMetadata.ConnectorMetadataColumns>, IStructuralEquatable
    {
      /// <summary>
      /// Seven-column record. The fields column0 to column6 are set once by the constructor and
      /// read through Column0 to Column6.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column0;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column1;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column2;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column3;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column4;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column5;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column6;

      /// <summary>
      /// Assigns each argument to the field of the same index, with no null checks.
      /// </summary>
      internal ConnectorMetadataColumns(ProtoColumn column0, ProtoColumn column1, ProtoColumn column2, ProtoColumn column3, ProtoColumn column4, ProtoColumn column5, ProtoColumn column6)
      {
        this.column0 = column0;
        this.column1 = column1;
        this.column2 = column2;
        this.column3 = column3;
        this.column4 = column4;
        this.column5 = column5;
        this.column6 = column6;
      }

      /// <summary>
      /// Getters numbered 0 to 6 in CompilationMapping, matching the field and constructor
      /// parameter order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal ProtoColumn Column0
      {
        get
        {
          return this.column0;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal ProtoColumn Column1
      {
        get
        {
          return this.column1;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal ProtoColumn Column2
      {
        get
        {
          return this.column2;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal ProtoColumn Column3
      {
        get
        {
          return this.column3;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      internal ProtoColumn Column4
      {
        get
        {
          return this.column4;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      internal ProtoColumn Column5
      {
        get
        {
          return this.column5;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      internal ProtoColumn Column6
      {
        get
        {
          return this.column6;
        }
      }
    }
  }
}
