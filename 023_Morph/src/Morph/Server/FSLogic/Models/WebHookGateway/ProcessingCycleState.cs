/*
 * Models a processing cycle's state as a payload-free F# union with three cases: Running, Drained
 * and Failed, tagged 0, 1 and 2. Each case is a static singleton returned by its property, and the
 * IsX properties test the tag. Equality, hashing and ordering all use the tag alone, so cases sort
 * Running < Drained < Failed. Two distinct objects with the same tag are equal.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Unit = Microsoft.FSharp.Core.Unit;
namespace Morph.Server.FSLogic.Models.WebHookGateway
{
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [RequireQualifiedAccess]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public sealed class ProcessingCycleState : IEquatable<ProcessingCycleState>, 
  IStructuralEquatable, 
  System.IComparable<ProcessingCycleState>, 
  IComparable, 
  IStructuralComparable
  {
    /// <summary>
    /// This case number is the only instance field.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// The singletons are created once at type initialization, and each case property returns the
    /// same instance on every call.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ProcessingCycleState _unique_Running = new ProcessingCycleState(0);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ProcessingCycleState _unique_Drained = new ProcessingCycleState(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ProcessingCycleState _unique_Failed = new ProcessingCycleState(2);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ProcessingCycleState Running
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get
      {
        return ProcessingCycleState._unique_Running;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsRunning
    {
      [DebuggerNonUserCode]
      get
      {
        // The IsX properties test the tag, not the reference, so any instance with tag 0 counts as
        // Running.
        return this.Tag == 0;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ProcessingCycleState Drained
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get
      {
        return ProcessingCycleState._unique_Drained;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDrained
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 1;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ProcessingCycleState Failed
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      get
      {
        return ProcessingCycleState._unique_Failed;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsFailed
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 2;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
      [DebuggerNonUserCode]
      get
      {
        return this._tag;
      }
    }

    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (ProcessingCycleState))]
    [DebuggerNonUserCode]
    internal ProcessingCycleState(int _tag)
    {
      this._tag = _tag;
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      // Backs the type's DebuggerDisplay attribute, where nq drops the quotes around the string.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ProcessingCycleState, string>, Unit, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ProcessingCycleState, string>, Unit, string, string, ProcessingCycleState>("%+A")).Invoke(this);
    }

    public int CompareTo(ProcessingCycleState obj)
    {
      // A null receiver equals null and sorts before any non-null value, while a null argument
      // sorts after this one. Otherwise the tags decide, so Running (0) against Failed (2) gives a
      // negative result.
      if (this == null)
        return obj == null ? 0 : -1;
      if (obj == null)
        return 1;
      int tag1 = this._tag;
      int tag2 = obj._tag;
      if (tag1 == tag2)
        return 0;
      return Operators.Compare(tag1, tag2);
    }

    public int CompareTo(object obj)
    {
      // A non-null object of another type throws InvalidCastException here, while null reaches the
      // null branch and returns 1.
      return this.CompareTo((ProcessingCycleState) obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // The comparer is ignored, since only int tags are compared.
      ProcessingCycleState processingCycleState = (ProcessingCycleState) obj;
      if (this == null)
        return processingCycleState == null ? 0 : -1;
      if (processingCycleState == null)
        return 1;
      int tag1 = this._tag;
      int tag2 = processingCycleState._tag;
      if (tag1 == tag2)
        return 0;
      return Operators.Compare(tag1, tag2);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      // Hashing returns the tag (0, 1 or 2), which keeps it consistent with tag equality.
      return this == null ? 0 : this._tag;
    }

    public override sealed int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(ProcessingCycleState obj, IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      if (obj == null)
        return false;
      int tag1 = this._tag;
      int tag2 = obj._tag;
      return tag1 == tag2;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      // Null or an object of another type gives false.
      ProcessingCycleState obj1 = obj as ProcessingCycleState;
      if (obj1 != null)
        return this.Equals(obj1, comp);
      return false;
    }

    public bool Equals(ProcessingCycleState obj)
    {
      if (this == null)
        return obj == null;
      if (obj == null)
        return false;
      int tag1 = this._tag;
      int tag2 = obj._tag;
      return tag1 == tag2;
    }

    public override sealed bool Equals(object obj)
    {
      ProcessingCycleState obj1 = obj as ProcessingCycleState;
      if (obj1 != null)
        return this.Equals(obj1);
      return false;
    }
  }
}
