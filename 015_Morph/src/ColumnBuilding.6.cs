/*
 * Defines small record types that hold two, three, five or seven ProtoColumn values, plus F#
 * function objects that act as closures over connector, project and model data. The records expose
 * positional getters, structural equality and hashing through the F# LanguagePrimitives helpers,
 * and a ToColumnArray that lists the fields in constructor order. GroupIterator walks each table
 * of a group through a new TableProcessor, and ColumnsAction hands a project to FillConnectorRows.
 * ModelBuilder builds a Model and evaluates its parameters before returning it. The two filter
 * classes are predicates for string and evaluated-parameter sequences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;


static partial class ColumnBuilding {
  /// <summary>
  /// Record of two ProtoColumn values compared and hashed field by field; the field order set by
  /// the constructor is the order used by equality, hashing and ToColumnArray.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed class ColumnPair2 : global::System.IEquatable<global::ColumnBuilding.ColumnPair2>, global::System.Collections.IStructuralEquatable {
    /// <summary>
    /// Backing field for position 0, read by First, by every equality and hash method here and by
    /// ToColumnArray; it is assigned only in the constructor within this class.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FirstColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SecondColumn;
    /// <summary>
    /// Arguments map positionally: the first becomes FirstColumn and the second SecondColumn, so
    /// swapping them at a call site yields a record that generally compares unequal.
    /// </summary>
    [ProviderBinding(SourceConstructKind.RecordConstructor, typeof(global::ColumnBuilding.ColumnPair2))]
    internal ColumnPair2(global::Morph.FSContracts.ProtoColumn v, global::Morph.FSContracts.ProtoColumn ad) {
      this.FirstColumn = v;
      this.SecondColumn = ad;
      return;
    }

    /// <summary>
    /// The Field index 0 ties this getter to the first constructor argument; Second carries index
    /// 1.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal global::Morph.FSContracts.ProtoColumn First {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FirstColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal global::Morph.FSContracts.ProtoColumn Second {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.SecondColumn; }
    }

    public override string ToString() {
      // Formats the whole record through an F# printf format whose text comes from StringLookup;
      // the other record types in this class use the same lookup key.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnPair2, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnPair2, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::ColumnBuilding.ColumnPair2>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }
    /// <summary>
    /// Folds each field hash into an accumulator, starting from zero and taking the last field
    /// first. The first step has ad equal to 0, so the shifts add nothing: if the comparer hashes
    /// SecondColumn to 10, ad becomes -1640531527 + 10 = -1640531517. The second step adds
    /// FirstColumn's hash to (ad &lt;&lt; 6) + (ad &gt;&gt; 2), so the result depends on field
    /// position and not just on the set of hashes.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer v) {
      if (this != null) {
        int ad = 0;
        // SecondColumn is hashed before FirstColumn, the reverse of the order that equality uses;
        // each field hash goes through the supplied comparer, so the result tracks that comparer.
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.SecondColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.FirstColumn) + ((ad << 6) + (ad >> 2)));
        return ad;
      }

      // Reached only for a null receiver, which gives null records a fixed hash of 0.
      return 0;
    }

    /// <summary>
    /// Uses F#'s generic equality comparer so that the plain hash agrees with the structural hash
    /// used by the F# collections.
    /// </summary>
    public sealed override int GetHashCode() {
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares the fields in declaration order with the given comparer and stops at the first
    /// mismatch, so SecondColumn is never examined when the first columns differ.
    /// </summary>
    internal bool EqualsWith(global::ColumnBuilding.ColumnPair2 v, global::System.Collections.IEqualityComparer ad) {
      if (this != null) {
        if (v != null) {
          // Returns the second comparison's result directly only after the first columns match.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FirstColumn, v.FirstColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.SecondColumn, v.SecondColumn);
          return false;
        }

        return false;
      }

      // With a null receiver, the result is true only when the other record is also null.
      return !(v != null);
    }

    /// <summary>
    /// Any argument that is null or not a ColumnPair2 gives false before the comparer is used;
    /// otherwise it defers to EqualsWith.
    /// </summary>
    public bool Equals(object v, System.Collections.IEqualityComparer ad) {
      global::ColumnBuilding.ColumnPair2 @as = v as global::ColumnBuilding.ColumnPair2;
      if (@as != null) return this.EqualsWith(@as, ad);
      return false;
    }

    /// <summary>
    /// Builds a new two-element array on each call in the order First then Second, so changing the
    /// array does not change the record.
    /// </summary>
    internal global::Morph.FSContracts.ProtoColumn[] ToColumnArray() {
      return new global::Morph.FSContracts.ProtoColumn[] {
                  this.FirstColumn, 
                  this.SecondColumn
                  };
    }

    /// <summary>
    /// Typed equality uses F#'s equivalence-relation comparison, not a caller-supplied comparer.
    /// Under that comparison a value equals itself even where it contains floating NaN, so this
    /// overload and GetHashCode stay consistent for use as dictionary keys.
    /// </summary>
    public bool Equals(global::ColumnBuilding.ColumnPair2 v) {
      if (this != null) {
        if (v != null) {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.FirstColumn, v.FirstColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.SecondColumn, v.SecondColumn);
          return false;
        }

        return false;
      }

      return !(v != null);
    }

    /// <summary>
    /// Casts with 'as', so a null argument or one of another type returns false without throwing.
    /// </summary>
    public sealed override bool Equals(object v) {
      global::ColumnBuilding.ColumnPair2 ad = v as global::ColumnBuilding.ColumnPair2;
      if (ad != null) return this.Equals(ad);
      return false;
    }
  }

  [Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed partial class ColumnTriple2 : global::System.IEquatable<global::ColumnBuilding.ColumnTriple2>, global::System.Collections.IStructuralEquatable {
    /// <summary>
    /// Three-column record, with the same equality and hashing shape as ColumnPair2 but with
    /// ThirdColumn added as the last position.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FirstColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SecondColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn ThirdColumn;
    /// <summary>
    /// The arguments fill First, Second and Third in order; that order fixes equality, hashing and
    /// printing.
    /// </summary>
    [ProviderBinding(SourceConstructKind.RecordConstructor, typeof(global::ColumnBuilding.ColumnTriple2))]
    internal ColumnTriple2(global::Morph.FSContracts.ProtoColumn v, global::Morph.FSContracts.ProtoColumn ad, global::Morph.FSContracts.ProtoColumn @as) {
      this.FirstColumn = v;
      this.SecondColumn = ad;
      this.ThirdColumn = @as;
      return;
    }

    public override string ToString() {
      // Uses the same format lookup as the other records, so a change to that format string
      // affects all of them.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnTriple2, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnTriple2, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::ColumnBuilding.ColumnTriple2>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    /// <summary>
    /// Applies the same accumulation as ColumnPair2 over three fields, hashing ThirdColumn first
    /// and FirstColumn last, so the last step is the one that sees the shifted value of the two
    /// earlier steps.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer v) {
      if (this != null) {
        int ad = 0;
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.ThirdColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.SecondColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.FirstColumn) + ((ad << 6) + (ad >> 2)));
        return ad;
      }

      return 0;
    }

    public sealed override int GetHashCode() {
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Rejects null and non-ColumnTriple2 arguments, then hands the typed value and the comparer to
    /// EqualsWith.
    /// </summary>
    public bool Equals(object v, System.Collections.IEqualityComparer ad) {
      global::ColumnBuilding.ColumnTriple2 @as = v as global::ColumnBuilding.ColumnTriple2;
      if (@as != null) return this.EqualsWith(@as, ad);
      return false;
    }

    /// <summary>
    /// Checks First, then Second, then Third with equivalence-relation equality and returns false
    /// at the first mismatch; a null receiver is equal only to null.
    /// </summary>
    public bool Equals(global::ColumnBuilding.ColumnTriple2 v) {
      if (this != null) {
        if (v != null) {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.FirstColumn, v.FirstColumn)) {
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.SecondColumn, v.SecondColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.ThirdColumn, v.ThirdColumn);
            return false;
          }

          return false;
        }

        return false;
      }

      return !(v != null);
    }

    /// <summary>
    /// Returns false for a null argument or one of another type before the typed Equals runs.
    /// </summary>
    public sealed override bool Equals(object v) {
      global::ColumnBuilding.ColumnTriple2 ad = v as global::ColumnBuilding.ColumnTriple2;
      if (ad != null) return this.Equals(ad);
      return false;
    }
  }

  /// <summary>
  /// F# function from a Group to unit, holding the values every table in the group needs so that
  /// they can be passed along unchanged.
  /// </summary>
  [Serializable]
  internal sealed class GroupIterator : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Group, global::Microsoft.FSharp.Core.Unit> {
    /// <summary>
    /// The connectors, context, project, connector-info set and lazy cell map are set once by the
    /// constructor and then handed, as the same references, to every TableProcessor this object
    /// creates.
    /// </summary>
    public global::Morph.CSContracts.DataConnectors.DataConnectorCollection Connectors;
    public global::ColumnBuilding.ConnectorContext2 Context;
    public global::Morph.CSContracts.Project Project;
    public global::System.Collections.Generic.HashSet<global::Morph.Engine.ModelDependencies.ConnectorInfo> ConnectorInfos;
    public global::System.Lazy<IDictionary<string, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.Cell>>> LazyCells;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal GroupIterator(global::Morph.CSContracts.DataConnectors.DataConnectorCollection v, global::ColumnBuilding.ConnectorContext2 ad, global::Morph.CSContracts.Project @as, global::System.Collections.Generic.HashSet<global::Morph.Engine.ModelDependencies.ConnectorInfo> by, global::System.Lazy<IDictionary<string, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.Cell>>> cm)
      : base() {
      this.Connectors = v;
      this.Context = ad;
      this.Project = @as;
      this.ConnectorInfos = by;
      this.LazyCells = cm;
      return;
    }

    /// <summary>
    /// Reads the group's table collection, then iterates it in enumeration order; an empty
    /// collection makes no TableProcessor calls.
    /// </summary>
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.CSContracts.Group v) {
      global::Morph.CSContracts.TableCollection ad = v.Tables;
      // Creates one TableProcessor per group, not per table, and Seq.iter calls it once for each
      // table; an exception thrown for one table ends the loop for the tables after it.
      global::Microsoft.FSharp.Collections.SeqModule.Iterate<global::Morph.CSContracts.Table>(new global::ColumnBuilding.TableProcessor(this.Connectors, this.Context, this.Project, this.ConnectorInfos, this.LazyCells), (global::System.Collections.Generic.IEnumerable<global::Morph.CSContracts.Table>)ad);
      // Returning null is the F# representation of unit.
      return null;
    }
  }

  /// <summary>
  /// Deferred factory for a Model: nothing is built until Invoke runs, and each call builds a new
  /// Model from the captured Module.
  /// </summary>
  [Serializable]
  internal sealed class ModelBuilder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Morph.Engine.Model> {
    public global::Morph.CSContracts.Module Module;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal ModelBuilder(global::Morph.CSContracts.Module v)
      : base() {
      this.Module = v;
      return;
    }

    public override global::Morph.Engine.Model Invoke(global::Microsoft.FSharp.Core.Unit v) {
      // The Model is created first and Parameters.Evaluate runs on it before it is returned, so
      // callers receive a model whose parameter evaluation has already run.
      global::Morph.Engine.Model ad = new global::Morph.Engine.Model(this.Module);
      global::Morph.Engine.Parameters.Evaluate(ad);
      return ad;
    }
  }

  /// <summary>
  /// Predicate that keeps every string except ExcludedName, for filtering one name out of a
  /// sequence of names.
  /// </summary>
  [Serializable]
  internal sealed class DependentParameterFilter : global::Microsoft.FSharp.Core.FSharpFunc<string, bool> {
    public string ExcludedName;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal DependentParameterFilter(string v) : base() {
      this.ExcludedName = v;
      return;
    }

    public override bool Invoke(string v) {
      // string.Equals(string, string) compares ordinally and case-sensitively and handles nulls,
      // so "Rate" does not exclude "rate", and a null ExcludedName filters out only null entries.
      return !string.Equals(v, this.ExcludedName);
    }
  }

  /// <summary>
  /// Predicate that selects evaluated parameters reporting an evaluation error; it keeps no state,
  /// so one shared instance is enough.
  /// </summary>
  [Serializable]
  internal sealed class EvaluationErrorFilter : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Parameters.EvaluatedParameterInfo, bool> {
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal EvaluationErrorFilter() : base() {
      return;
    }

    /// <summary>
    /// Shared instance, set by the static constructor before any member of this class is first
    /// used.
    /// </summary>
    internal static readonly global::ColumnBuilding.EvaluationErrorFilter Instance;
    public override bool Invoke(global::Morph.Engine.Parameters.EvaluatedParameterInfo v) {
      return v.HasEvaluationError;
    }

    /// <summary>
    /// Fills Instance once, when the type is initialised, so every user of Instance gets the same
    /// object.
    /// </summary>
    static EvaluationErrorFilter() {
      global::ColumnBuilding.EvaluationErrorFilter.Instance = new global::ColumnBuilding.EvaluationErrorFilter();
      return;
    }
  }

  /// <summary>
  /// Five-column record. Apart from having more fields, equality, hashing, getters and
  /// ToColumnArray follow the ColumnPair2 pattern.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed class AssemblerBundle : global::System.IEquatable<global::ColumnBuilding.AssemblerBundle>, global::System.Collections.IStructuralEquatable {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FirstColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SecondColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn ThirdColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FourthColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FifthColumn;
    /// <summary>
    /// The five arguments fill First through Fifth in order; equality, hashing and ToColumnArray
    /// all depend on that position.
    /// </summary>
    [ProviderBinding(SourceConstructKind.RecordConstructor, typeof(global::ColumnBuilding.AssemblerBundle))]
    internal AssemblerBundle(global::Morph.FSContracts.ProtoColumn v, global::Morph.FSContracts.ProtoColumn ad, global::Morph.FSContracts.ProtoColumn @as, global::Morph.FSContracts.ProtoColumn by, global::Morph.FSContracts.ProtoColumn cm) {
      this.FirstColumn = v;
      this.SecondColumn = ad;
      this.ThirdColumn = @as;
      this.FourthColumn = by;
      this.FifthColumn = cm;
      return;
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal global::Morph.FSContracts.ProtoColumn First {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FirstColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal global::Morph.FSContracts.ProtoColumn Second {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.SecondColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    internal global::Morph.FSContracts.ProtoColumn Third {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.ThirdColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    internal global::Morph.FSContracts.ProtoColumn Fourth {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FourthColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    internal global::Morph.FSContracts.ProtoColumn Fifth {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FifthColumn; }
    }

    public override string ToString() {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.AssemblerBundle, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.AssemblerBundle, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::ColumnBuilding.AssemblerBundle>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    /// <summary>
    /// Runs the same fold five times, from FifthColumn back to FirstColumn. Each step adds a field
    /// hash to (ad &lt;&lt; 6) + (ad &gt;&gt; 2) of the previous result, so moving a column to
    /// another position normally changes the final hash even though the set of field hashes is the
    /// same.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer v) {
      if (this != null) {
        int ad = 0;
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.FifthColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.FourthColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.ThirdColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.SecondColumn) + ((ad << 6) + (ad >> 2)));
        ad = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(v, this.FirstColumn) + ((ad << 6) + (ad >> 2)));
        return ad;
      }

      return 0;
    }

    public sealed override int GetHashCode() {
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares First through Fifth with the supplied comparer and exits at the first mismatch;
    /// because the same comparer drives the hash, two records it calls equal get equal hashes.
    /// </summary>
    internal bool EqualsWith(global::ColumnBuilding.AssemblerBundle v, global::System.Collections.IEqualityComparer ad) {
      if (this != null) {
        if (v != null) {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FirstColumn, v.FirstColumn)) {
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.SecondColumn, v.SecondColumn)) {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.ThirdColumn, v.ThirdColumn)) {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FourthColumn, v.FourthColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FifthColumn, v.FifthColumn);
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

      return !(v != null);
    }

    public bool Equals(object v, System.Collections.IEqualityComparer ad) {
      global::ColumnBuilding.AssemblerBundle @as = v as global::ColumnBuilding.AssemblerBundle;
      if (@as != null) return this.EqualsWith(@as, ad);
      return false;
    }

    /// <summary>
    /// Returns a new five-element array in position order on each call.
    /// </summary>
    internal global::Morph.FSContracts.ProtoColumn[] ToColumnArray() {
      return new global::Morph.FSContracts.ProtoColumn[] {
                  this.FirstColumn, 
                  this.SecondColumn, 
                  this.ThirdColumn, 
                  this.FourthColumn, 
                  this.FifthColumn
                  };
    }

    /// <summary>
    /// Typed overload using equivalence-relation equality for all five columns in order and
    /// short-circuiting; a null receiver is equal only to a null argument.
    /// </summary>
    public bool Equals(global::ColumnBuilding.AssemblerBundle v) {
      if (this != null) {
        if (v != null) {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.FirstColumn, v.FirstColumn)) {
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.SecondColumn, v.SecondColumn)) {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.ThirdColumn, v.ThirdColumn)) {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.FourthColumn, v.FourthColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.ProtoColumn>(this.FifthColumn, v.FifthColumn);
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

      return !(v != null);
    }

    public sealed override bool Equals(object v) {
      global::ColumnBuilding.AssemblerBundle ad = v as global::ColumnBuilding.AssemblerBundle;
      if (ad != null) return this.Equals(ad);
      return false;
    }
  }

  /// <summary>
  /// F# function from a Project to unit that applies FillConnectorRows to each project it receives,
  /// using the connectors and context it captured at construction.
  /// </summary>
  [Serializable]
  internal sealed class ColumnsAction : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Project, global::Microsoft.FSharp.Core.Unit> {
    public global::Morph.CSContracts.DataConnectors.DataConnectorCollection Connectors;
    /// <summary>
    /// The attribute hides this context in debugger views, although it is still a public field.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::ColumnBuilding.ConnectorContext2 Context;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal ColumnsAction(global::Morph.CSContracts.DataConnectors.DataConnectorCollection v, global::ColumnBuilding.ConnectorContext2 ad)
      : base() {
      this.Connectors = v;
      this.Context = ad;
      return;
    }

    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.CSContracts.Project v) {
      // Passes the captured connectors and context with the incoming project; the same two
      // references are reused for every project this action is invoked on.
      global::ColumnBuilding.FillConnectorRows(this.Connectors, this.Context, v);
      return null;
    }
  }

  [Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
  internal sealed partial class ColumnBuilders : global::System.IEquatable<global::ColumnBuilding.ColumnBuilders>, global::System.Collections.IStructuralEquatable {
    /// <summary>
    /// Seven-column record; the SeventhColumn position has the highest Field index (6), and the
    /// fields are assigned only by the constructor within this class.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FirstColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SecondColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn ThirdColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FourthColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn FifthColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SixthColumn;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.ProtoColumn SeventhColumn;
    /// <summary>
    /// The seven arguments fill First through Seventh in order.
    /// </summary>
    [ProviderBinding(SourceConstructKind.RecordConstructor, typeof(global::ColumnBuilding.ColumnBuilders))]
    internal ColumnBuilders(global::Morph.FSContracts.ProtoColumn v, global::Morph.FSContracts.ProtoColumn ad, global::Morph.FSContracts.ProtoColumn @as, global::Morph.FSContracts.ProtoColumn by, global::Morph.FSContracts.ProtoColumn cm, global::Morph.FSContracts.ProtoColumn @do, global::Morph.FSContracts.ProtoColumn em) {
      this.FirstColumn = v;
      this.SecondColumn = ad;
      this.ThirdColumn = @as;
      this.FourthColumn = by;
      this.FifthColumn = cm;
      this.SixthColumn = @do;
      this.SeventhColumn = em;
      return;
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal global::Morph.FSContracts.ProtoColumn First {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FirstColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal global::Morph.FSContracts.ProtoColumn Second {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.SecondColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    internal global::Morph.FSContracts.ProtoColumn Third {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.ThirdColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    internal global::Morph.FSContracts.ProtoColumn Fourth {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FourthColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    internal global::Morph.FSContracts.ProtoColumn Fifth {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.FifthColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    internal global::Morph.FSContracts.ProtoColumn Sixth {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.SixthColumn; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    internal global::Morph.FSContracts.ProtoColumn Seventh {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get { return this.SeventhColumn; }
    }

    public override string ToString() {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnBuilders, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::ColumnBuilding.ColumnBuilders, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::ColumnBuilding.ColumnBuilders>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    /// <summary>
    /// Passes the hash of a non-null record, together with a null unit argument, to HashTaggedRow
    /// instead of folding the fields inline; a null receiver returns 0.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer v) {
      if (this != null) return global::ColumnBuilding.HashTaggedRow(v, this, (global::Microsoft.FSharp.Core.Unit)null);
      return 0;
    }

    public sealed override int GetHashCode() {
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares all seven columns in order with the supplied comparer, returning false at the first
    /// column that differs; a null receiver matches only a null argument.
    /// </summary>
    internal bool EqualsWith(global::ColumnBuilding.ColumnBuilders v, global::System.Collections.IEqualityComparer ad) {
      if (this != null) {
        if (v != null) {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FirstColumn, v.FirstColumn)) {
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.SecondColumn, v.SecondColumn)) {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.ThirdColumn, v.ThirdColumn)) {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FourthColumn, v.FourthColumn)) {
                  if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.FifthColumn, v.FifthColumn)) {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.SixthColumn, v.SixthColumn)) return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.ProtoColumn>(ad, this.SeventhColumn, v.SeventhColumn);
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

      return !(v != null);
    }

    public bool Equals(object v, System.Collections.IEqualityComparer ad) {
      global::ColumnBuilding.ColumnBuilders @as = v as global::ColumnBuilding.ColumnBuilders;
      if (@as != null) return this.EqualsWith(@as, ad);
      return false;
    }

    /// <summary>
    /// Returns a new seven-element array in position order, First through Seventh, on each call.
    /// </summary>
    internal global::Morph.FSContracts.ProtoColumn[] ToColumnArray() {
      return new global::Morph.FSContracts.ProtoColumn[] {
                  this.FirstColumn, 
                  this.SecondColumn, 
                  this.ThirdColumn, 
                  this.FourthColumn, 
                  this.FifthColumn, 
                  this.SixthColumn, 
                  this.SeventhColumn
                  };
    }
  }
}
