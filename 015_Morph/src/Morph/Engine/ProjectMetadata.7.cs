/*
 * Defines the case classes of the MetadataColumns union, each wrapping one column record (project,
 * module, group, table, action, connector or parameter) and handing a fixed integer tag to the
 * base constructor. Each case has a small debugger proxy class that holds the case, so debugger
 * views show the proxy instead of the case's own fields. The file also holds three records:
 * ModuleDependenciesConfig with four flags, ModuleMetadataColumns with two ProtoColumn values, and
 * ParameterMetadataColumns with seven. The records give structural equality and hashing by
 * comparing or mixing their fields one at a time. ModuleDependenciesConfig also supports ordering,
 * which it hands to ProjectMetadata.dwr and ProjectMetadata.dws once null cases are settled. Every
 * field is set once in a constructor, and the code here only reads it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System.Diagnostics;
namespace Morph.Engine
{
  internal static partial class ProjectMetadata
  {
    internal abstract partial class MetadataColumns : IEquatable<ProjectMetadata.MetadataColumns>, IStructuralEquatable
    {
      internal sealed partial class biq
      {
        /// <summary>
        /// Debugger proxy for ActionColumns, as named by the DebuggerTypeProxy attribute on that
        /// class. The debugger builds one from the inspected case, and it stores that case in ebn.
        /// </summary>
        [DebuggerNonUserCode]
        public biq(ProjectMetadata.MetadataColumns.ActionColumns a)
        {
          this.ebn = a;
        }
      }

      /// <summary>
      /// Debugger proxy for ConnectorColumns, named by that class's DebuggerTypeProxy attribute.
      /// The debugger builds it from the inspected case and shows it in place of the case's own
      /// fields.
      /// </summary>
      [SpecialName]
      internal sealed class ConnectorColumnsView
      {
        /// <summary>
        /// Holds the case this proxy was built from. It is hidden from the debugger's member list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.ConnectorColumns columns;

        [DebuggerNonUserCode]
        public ConnectorColumnsView(ProjectMetadata.MetadataColumns.ConnectorColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Debugger proxy for GroupColumns; it works the same way as the other views, wrapping the
      /// single case instance passed to its constructor.
      /// </summary>
      [SpecialName]
      internal sealed class GroupColumnsView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.GroupColumns columns;

        [DebuggerNonUserCode]
        public GroupColumnsView(ProjectMetadata.MetadataColumns.GroupColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Debugger proxy for ParameterColumns; it holds the case the debugger is inspecting.
      /// </summary>
      [SpecialName]
      internal sealed class ParameterColumnsView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.ParameterColumns columns;

        [DebuggerNonUserCode]
        public ParameterColumnsView(ProjectMetadata.MetadataColumns.ParameterColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Debugger proxy for ModuleColumns; it holds the case the debugger is inspecting.
      /// </summary>
      [SpecialName]
      internal sealed class ModuleColumnsView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.ModuleColumns columns;

        [DebuggerNonUserCode]
        public ModuleColumnsView(ProjectMetadata.MetadataColumns.ModuleColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Debugger proxy for ProjectColumns; it holds the case the debugger is inspecting.
      /// </summary>
      [SpecialName]
      internal sealed class ProjectColumnsView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.ProjectColumns columns;

        [DebuggerNonUserCode]
        public ProjectColumnsView(ProjectMetadata.MetadataColumns.ProjectColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Debugger proxy for TableColumns; it holds the case the debugger is inspecting.
      /// </summary>
      [SpecialName]
      internal sealed class TableColumnsView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ProjectMetadata.MetadataColumns.TableColumns columns;

        [DebuggerNonUserCode]
        public TableColumnsView(ProjectMetadata.MetadataColumns.TableColumns a)
        {
          this.columns = a;
        }
      }

      /// <summary>
      /// Union case carrying a GroupMetadataColumns. The tags across the cases are Project 0,
      /// Module 1, Group 2, Table 3, Action 4, Connector 5 and Parameter 6. Each case passes its
      /// number to the base constructor, and the same number appears in the CompilationMapping
      /// attribute on its Item property, so changing one without the other puts them out of step.
      /// </summary>
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.GroupColumnsView))]
      internal sealed class GroupColumns : ProjectMetadata.MetadataColumns
      {
        /// <summary>
        /// The payload is readonly, so a case's content is fixed once it is constructed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.GroupMetadataColumns item;

        /// <summary>
        /// The payload is exposed only through this getter; the attribute's 2 is the same tag given
        /// to the base constructor below.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        internal ProjectMetadata.GroupMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Stores the payload as given, with no null check, and passes tag 2 up to MetadataColumns.
        /// </summary>
        [DebuggerNonUserCode]
        internal GroupColumns(ProjectMetadata.GroupMetadataColumns a)
          : base(2)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying a ProjectMetadataColumns. It uses tag 0 in both its base call and its
      /// Item mapping.
      /// </summary>
      [Serializable]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.ProjectColumnsView))]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class ProjectColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.ProjectMetadataColumns item;

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        internal ProjectMetadata.ProjectMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 0 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal ProjectColumns(ProjectMetadata.ProjectMetadataColumns a)
          : base(0)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying a ModuleMetadataColumns, under tag 1.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.ModuleColumnsView))]
      internal sealed class ModuleColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.ModuleMetadataColumns item;

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        internal ProjectMetadata.ModuleMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 1 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal ModuleColumns(ProjectMetadata.ModuleMetadataColumns a)
          : base(1)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying a TableMetadataColumns, under tag 3.
      /// </summary>
      [Serializable]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.TableColumnsView))]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class TableColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.TableMetadataColumns item;

        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        [DebuggerNonUserCode]
        internal ProjectMetadata.TableMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 3 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal TableColumns(ProjectMetadata.TableMetadataColumns a)
          : base(3)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying an ActionMetadataColumns, under tag 4. Its debugger proxy is biq
      /// rather than a class named after the case.
      /// </summary>
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.biq))]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [Serializable]
      internal sealed class ActionColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.ActionMetadataColumns item;

        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        [DebuggerNonUserCode]
        internal ProjectMetadata.ActionMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 4 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal ActionColumns(ProjectMetadata.ActionMetadataColumns a)
          : base(4)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying a ConnectorMetadataColumns, under tag 5.
      /// </summary>
      [Serializable]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.ConnectorColumnsView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      internal sealed class ConnectorColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.ConnectorMetadataColumns item;

        [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
        [DebuggerNonUserCode]
        internal ProjectMetadata.ConnectorMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 5 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal ConnectorColumns(ProjectMetadata.ConnectorMetadataColumns a)
          : base(5)
        {
          this.item = a;
        }
      }

      /// <summary>
      /// Union case carrying a ParameterMetadataColumns, under tag 6, the highest tag in this set.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (ProjectMetadata.MetadataColumns.ParameterColumnsView))]
      internal sealed class ParameterColumns : ProjectMetadata.MetadataColumns
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ProjectMetadata.ParameterMetadataColumns item;

        [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
        [DebuggerNonUserCode]
        internal ProjectMetadata.ParameterMetadataColumns Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }

        /// <summary>
        /// Passes tag 6 to the base constructor and keeps the payload unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal ParameterColumns(ProjectMetadata.ParameterMetadataColumns a)
          : base(6)
        {
          this.item = a;
        }
      }
    }

    /// <summary>
    /// Record of four flags with structural equality, hashing and ordering. Two instances are equal
    /// exactly when all four flags match pairwise.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    [Serializable]
    internal sealed class ModuleDependenciesConfig : IEquatable<ProjectMetadata.ModuleDependenciesConfig>, IStructuralEquatable, IComparable<ProjectMetadata.ModuleDependenciesConfig>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool flag1;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool flag2;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool flag3;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool flag4;
      /// <summary>
      /// Arguments a to d map in order onto flag1 to flag4. Equals compares the flags in that same
      /// order, so swapping arguments gives a different record.
      /// </summary>
      internal ModuleDependenciesConfig(bool a, bool b, bool c, bool d)
      {
        this.flag1 = a;
        this.flag2 = b;
        this.flag3 = c;
        this.flag4 = d;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal bool Flag1
      {
        get
        {
          return this.flag1;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal bool Flag2
      {
        get
        {
          return this.flag2;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal bool Flag3
      {
        get
        {
          return this.flag3;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal bool Flag4
      {
        get
        {
          return this.flag4;
        }
      }

      /// <summary>
      /// Builds a printf-style format from the string fp.cja returns for this argument, then
      /// applies it to this record. The two other records here use the same call with the same
      /// argument.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ModuleDependenciesConfig, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.ModuleDependenciesConfig, string>, Unit, string, string, ProjectMetadata.ModuleDependenciesConfig>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// Settles null cases itself: a non-null record against null gives 1, null against non-null
      /// gives -1, and both null give 0. Only when both are present does it ask ProjectMetadata.dwr
      /// for the order.
      /// </summary>
      public int CompareTo(ProjectMetadata.ModuleDependenciesConfig a)
      {
        if (this != null)
        {
          if (a != null)
            return ProjectMetadata.dwr(this, a, null);
          return 1;
        }
        if (a != null)
          return -1;
        return 0;
      }

      /// <summary>
      /// Casts the argument with a plain cast, so an object of another type throws
      /// InvalidCastException, while null casts cleanly and yields 1.
      /// </summary>
      public int CompareTo(object a)
      {
        return this.CompareTo((ProjectMetadata.ModuleDependenciesConfig) a);
      }

      /// <summary>
      /// Same null rules as the typed CompareTo, but both present goes to ProjectMetadata.dws. The
      /// comparer b is not passed on; dws receives null in its place.
      /// </summary>
      public int CompareTo(object a, IComparer b)
      {
        ProjectMetadata.ModuleDependenciesConfig other = (ProjectMetadata.ModuleDependenciesConfig) a;
        if (this != null)
        {
          if (other != null)
            return ProjectMetadata.dws(this, other, null);
          return 1;
        }
        if (other != null)
          return -1;
        return 0;
      }

      /// <summary>
      /// Folds the flags from flag4 down to flag1, each step adding the flag (1 or 0) to the
      /// running value shifted left 6 plus shifted right 2, and then adding the constant. For
      /// example, with flag4 true the first step gives -1640531527 + (1 + 0) = -1640531526. Because
      /// later steps shift earlier results, records whose true flags sit in different places
      /// usually hash differently.
      /// </summary>
      public int GetHashCode(IEqualityComparer a)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + ((this.flag4 ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.flag3 ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.flag2 ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.flag1 ? 1 : 0) + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      /// <summary>
      /// Routes through F#'s generic equality comparer, so the plain override and the
      /// comparer-taking overload give the same value. Equal records therefore hash alike.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// The comparer b is not consulted, since every field is a bool compared directly. An
      /// argument of another type, or null, gives false. The flags are checked from flag1 onward
      /// and stop at the first mismatch.
      /// </summary>
      public bool Equals(object a, IEqualityComparer b)
      {
        if (this != null)
        {
          ProjectMetadata.ModuleDependenciesConfig other = a as ProjectMetadata.ModuleDependenciesConfig;
          if (other != null)
          {
            if (this.flag1 == other.flag1)
            {
              if (this.flag2 == other.flag2)
              {
                if (this.flag3 == other.flag3)
                  return this.flag4 == other.flag4;
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return a == null;
      }

      /// <summary>
      /// Typed equality with the same flag-by-flag order as the comparer form. It returns false at
      /// the first flag that differs.
      /// </summary>
      public bool Equals(ProjectMetadata.ModuleDependenciesConfig a)
      {
        if (this != null)
        {
          if (a != null)
          {
            if (this.flag1 == a.flag1)
            {
              if (this.flag2 == a.flag2)
              {
                if (this.flag3 == a.flag3)
                  return this.flag4 == a.flag4;
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return a == null;
      }

      /// <summary>
      /// Anything that is not a ModuleDependenciesConfig, null included, is unequal. A match goes
      /// to the typed Equals.
      /// </summary>
      public sealed override bool Equals(object a)
      {
        ProjectMetadata.ModuleDependenciesConfig that = a as ProjectMetadata.ModuleDependenciesConfig;
        if (that != null)
          return this.Equals(that);
        return false;
      }
    }

    /// <summary>
    /// Record pairing two ProtoColumn values, with structural equality and hashing but no ordering.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class ModuleMetadataColumns : IEquatable<ProjectMetadata.ModuleMetadataColumns>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn firstColumn;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn secondColumn;
      /// <summary>
      /// a becomes firstColumn and b becomes secondColumn. gga and Equals both rely on this order.
      /// </summary>
      internal ModuleMetadataColumns(ProtoColumn a, ProtoColumn b)
      {
        this.firstColumn = a;
        this.secondColumn = b;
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

      /// <summary>
      /// Formats the record with the same fp.cja-derived printf format that the other records use.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ModuleMetadataColumns, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.ModuleMetadataColumns, string>, Unit, string, string, ProjectMetadata.ModuleMetadataColumns>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// Mixes secondColumn first and firstColumn second, each hashed through the supplied comparer
      /// a, with the same shift-and-add step used by ModuleDependenciesConfig. Two records with the
      /// columns swapped generally hash differently.
      /// </summary>
      public int GetHashCode(IEqualityComparer a)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(a, this.secondColumn) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(a, this.firstColumn) + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      /// <summary>
      /// Uses F#'s generic equality comparer so this hash lines up with the default equality.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Unlike ModuleDependenciesConfig, the comparer b is used for both column comparisons.
      /// firstColumn is checked before secondColumn.
      /// </summary>
      public bool Equals(object a, IEqualityComparer b)
      {
        if (this != null)
        {
          ProjectMetadata.ModuleMetadataColumns that = a as ProjectMetadata.ModuleMetadataColumns;
          if (that != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(b, this.firstColumn, that.firstColumn))
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(b, this.secondColumn, that.secondColumn);
            return false;
          }
          return false;
        }
        return a == null;
      }

      /// <summary>
      /// Returns a new two-element array on each call, holding firstColumn then secondColumn.
      /// Storing into the array leaves the record's fields as they were.
      /// </summary>
      internal ProtoColumn[] gga()
      {
        return new ProtoColumn[2] {this.firstColumn, this.secondColumn};
      }

      /// <summary>
      /// Compares the columns with F#'s equality-relation form instead of a supplied comparer;
      /// secondColumn is checked only if firstColumn matches.
      /// </summary>
      public bool Equals(ProjectMetadata.ModuleMetadataColumns a)
      {
        if (this != null)
        {
          if (a != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.firstColumn, a.firstColumn))
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(this.secondColumn, a.secondColumn);
            return false;
          }
          return false;
        }
        return a == null;
      }

      /// <summary>
      /// Non-matching types and null give false; otherwise the typed Equals decides.
      /// </summary>
      public sealed override bool Equals(object a)
      {
        ProjectMetadata.ModuleMetadataColumns that = a as ProjectMetadata.ModuleMetadataColumns;
        if (that != null)
          return this.Equals(that);
        return false;
      }
    }

    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    [Serializable]
    internal sealed partial class ParameterMetadataColumns : IEquatable<ProjectMetadata.ParameterMetadataColumns>, IStructuralEquatable
    {
      /// <summary>
      /// Seven ProtoColumn fields of ParameterMetadataColumns, each hidden from the debugger and
      /// read through the matching ColumnN property. They are set only by the constructor shown
      /// below.
      /// </summary>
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
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ProtoColumn column7;
      /// <summary>
      /// Arguments a to g map in order onto column1 to column7. Any code that reads these columns
      /// by position depends on this order.
      /// </summary>
      internal ParameterMetadataColumns(ProtoColumn a, ProtoColumn b, ProtoColumn c, ProtoColumn d, ProtoColumn e, ProtoColumn f, ProtoColumn g)
      {
        this.column1 = a;
        this.column2 = b;
        this.column3 = c;
        this.column4 = d;
        this.column5 = e;
        this.column6 = f;
        this.column7 = g;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal ProtoColumn Column1
      {
        get
        {
          return this.column1;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal ProtoColumn Column2
      {
        get
        {
          return this.column2;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal ProtoColumn Column3
      {
        get
        {
          return this.column3;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal ProtoColumn Column4
      {
        get
        {
          return this.column4;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      internal ProtoColumn Column5
      {
        get
        {
          return this.column5;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      internal ProtoColumn Column6
      {
        get
        {
          return this.column6;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      internal ProtoColumn Column7
      {
        get
        {
          return this.column7;
        }
      }

      /// <summary>
      /// Formats the record through the same fp.cja-derived printf format as the two records above.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectMetadata.ParameterMetadataColumns, string>>(new PrintfFormat<FSharpFunc<ProjectMetadata.ParameterMetadataColumns, string>, Unit, string, string, ProjectMetadata.ParameterMetadataColumns>(fp.cja(-1604462969))).Invoke(this);
      }

      /// <summary>
      /// A non-null record takes its hash from ProjectMetadata.dwr, which gets the comparer a first
      /// and the record second. The null branch returns 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer a)
      {
        if (this != null)
          return ProjectMetadata.dwr(a, this, null);
        return 0;
      }

      /// <summary>
      /// Supplies F#'s generic equality comparer so the default hash follows the same path as the
      /// comparer-taking overload.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
    }
  }
}
