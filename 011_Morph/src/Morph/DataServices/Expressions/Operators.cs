using System;
using System.Collections;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions
{
  /// <summary>
  /// Represents a ternary operator which accepts 3 parameters. This is represented in SQL as     
  /// ( CASE WHEN column1 THEN column2 ELSE column3 END).
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public sealed class TernaryOperator
      : IEquatable<TernaryOperator>, IComparable<TernaryOperator>, IComparable, IStructuralEquatable,
      IStructuralComparable
  {

    /// <summary>
    /// The constructor is internal, so code outside this assembly reaches a value only through If.
    /// </summary>
    [DebuggerNonUserCode]
    internal TernaryOperator() { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static TernaryOperator If
    {
      get
      {
        return Instance;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
      [DebuggerNonUserCode]
      get
      {
        // There is only one case, so the tag is always 0.
        return 0;
      }
    }

    /// <summary>
    /// This name is referenced by the DebuggerDisplay attribute string and must match it.
    /// </summary>
    [DebuggerNonUserCode]
    [System.Runtime.CompilerServices.SpecialName]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TernaryOperator, string>>(
        new PrintfFormat<FSharpFunc<TernaryOperator, string>, Unit, string, string, string>("%+0A"))
        .Invoke(this);

    [DebuggerNonUserCode]
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TernaryOperator, string>>(
        new PrintfFormat<FSharpFunc<TernaryOperator, string>, Unit, string, string, TernaryOperator>("%+A"))
        .Invoke(this);

    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer
    /// that indicates whether the current instance precedes, follows, or occurs in the same
    /// position in the sort order as the other object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns> A value that indicates the relative order of the objects being compared.</returns> 
    public int CompareTo(TernaryOperator obj) =>
        (this is null) ? ((obj is null) ? 0 : -1) :
        (obj is null) ? 1 :
        0;

    /// <summary>
    /// Not available from F#.
    /// </summary>
    /// <param name="obj">Not available from F#.</param>
    /// <returns>Not available from F#.</returns>
    /// <exclude />
    public int CompareTo(object obj) => CompareTo((TernaryOperator)obj);

    [DebuggerNonUserCode]
    public int CompareTo(object obj, IComparer comp)
    {
      // The cast throws InvalidCastException when obj is not a TernaryOperator.
      TernaryOperator obj2 = (TernaryOperator)obj;
      // There is a single case, so any two non-null instances compare as 0.
      return (this is null) ? ((obj is null) ? 0 : -1) :
      (obj2 is null) ? 1 :
      0;
    }

    /// <summary>
    /// Every instance hashes to 0, which matches Equals treating all instances as equal.
    /// </summary>
    [DebuggerNonUserCode]
    public int GetHashCode(IEqualityComparer comp) => (this is null) ? 0 : 0;

    [DebuggerNonUserCode]
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    [DebuggerNonUserCode]
    public bool Equals(object obj, IEqualityComparer comp) =>
        (this is null) ? (obj is null) :
        ((obj is TernaryOperator) ? true : false);

    /// <summary>
    /// Returns a value indicating whether this value is equal to a specified 'TernaryOperator' value.
    /// </summary>
    /// <param name="obj">The value to compare with this value.</param>
    /// <returns>True if the value of this value is equal to 'obj'; false otherwise.</returns>   
    [DebuggerNonUserCode]
    public bool Equals(TernaryOperator obj) => (this is null) ? (obj is null) : ((obj is null) ? false : true);

    [DebuggerNonUserCode]
    public sealed override bool Equals(object obj)
    {
      var that = obj as TernaryOperator;
      // A null obj or one of another type gives false; any two TernaryOperator instances are
      // equal, whether or not they are the same reference.
      return (that != null) && this.Equals(that);
    }

    /// <summary>
    /// This is the shared value handed out by If; equality does not depend on using it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TernaryOperator Instance = new TernaryOperator();

  }

  /// <summary>
  ///  Represents a top-level operation performed.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [CustomEquality, NoComparison]
  public sealed class UnaryOperation
  {

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal UnaryOperationType operationType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpFunc<Expression, Expression> compileFunc;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> evaluateFunc;

    /// <summary>
    /// No argument is checked for null; a null type makes Equals and GetHashCode throw
    /// NullReferenceException.
    /// </summary>
    public UnaryOperation(UnaryOperationType type, FSharpFunc<Expression, Expression> compile, FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> evaluate
    )
    {
      this.operationType = type;
      this.compileFunc = compile;
      this.evaluateFunc = evaluate;
    }

    /// <summary> Indicates the type of a unary operation. </summary>        
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public UnaryOperationType Type { get { return operationType; } }

    /// <summary>
    /// This should not be exposed. 
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpFunc<Expression, Expression> Compile { get { return compileFunc; } }

    /// <summary>
    /// This should not be exposed. 
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> Evaluate { get { return evaluateFunc; } }

    /// <summary>
    /// Not available from F#.
    /// </summary>   
    /// <returns> A string representation of the specified function expression. </returns>        
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnaryOperation, string>>(
            new PrintfFormat<FSharpFunc<UnaryOperation, string>, Unit, string, string, UnaryOperation>(
                "%+A"))
            .Invoke(this);

    /// <summary>
    /// Not available from F#.
    /// </summary>
    /// <exclude />
    public override bool Equals(object yobj)
    {
      var that = yobj as Morph.DataServices.Expressions.UnaryOperation;
      // Equality looks only at the operation type, so two operations with the same type but
      // different compile or evaluate functions count as equal and hash alike.
      return (that != null) && this.operationType.Equals(that.operationType, LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Not available from F#.
    /// </summary>        
    /// <exclude />
    public override int GetHashCode() => this.operationType.GetHashCode();
  }

  /// <summary>
  /// Represents a type of unary operation. It may be an operator or a function.
  ///  </summary> 
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract class UnaryOperationType
      : IEquatable<UnaryOperationType>, IComparable<UnaryOperationType>, IComparable, IStructuralEquatable,
      IStructuralComparable
  {        

    /// <summary>
    /// The constructor is internal, so code outside this assembly gets instances only from
    /// NewFunctionType and NewOperatorType.
    /// </summary>
    [DebuggerNonUserCode]
    internal UnaryOperationType() { }

    /// <summary> Indicates that this UnaryOperationType Type is type "Function". </summary>        
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static UnaryOperationType NewFunctionType(string item) => new UnaryOperationType.FunctionType(item);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsFunctionType
    {
      [DebuggerNonUserCode]
      get
      {
        return this is UnaryOperationType.FunctionType;
      }
    }

    /// <summary> Indicates that this UnaryOperationType Type is type "Operator". </summary>        
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static UnaryOperationType NewOperatorType(UnaryOperator item) => new UnaryOperationType.OperatorType(item);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsOperatorType
    {
      [DebuggerNonUserCode]
      get
      {
        return this is UnaryOperationType.OperatorType;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
      [DebuggerNonUserCode]
      get
      {
        // Any instance that is not an OperatorType reports 0. The comparisons and equality checks
        // below then cast it to FunctionType, so they rely on these two nested classes being the
        // only subclasses.
        return this is UnaryOperationType.OperatorType ? 1 : 0;
      }
    }

    /// <summary>
    /// This name is referenced by the DebuggerDisplay attribute string and must match it.
    /// </summary>
    [DebuggerNonUserCode]
    [System.Runtime.CompilerServices.SpecialName]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnaryOperationType, string>>(
        new PrintfFormat<FSharpFunc<UnaryOperationType, string>, Unit, string, string, string>("%+0A"))
        .Invoke(this);

    [DebuggerNonUserCode]
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnaryOperationType, string>>(
        new PrintfFormat<FSharpFunc<UnaryOperationType, string>, Unit, string, string, UnaryOperationType>("%+A"))
        .Invoke(this);

    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer
    /// that indicates whether the current instance precedes, follows, or occurs in the same
    /// position in the sort order as the other object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns> A value that indicates the relative order of the objects being compared.</returns> 
    public int CompareTo(UnaryOperationType obj) =>
        (this is null) ? ((obj is null) ? 0 : -1) :
        (obj is null) ? 1 :
            this.Tag.CompareTo(obj.Tag) is int c && c != 0 ? c :
            this is UnaryOperationType.FunctionType ? string.CompareOrdinal(((FunctionType)this).item, ((FunctionType)obj).item) : ((OperatorType)this).item.CompareTo(((OperatorType)obj).item, LanguagePrimitives.GenericComparer);

    /// <summary>
    /// Not available from F#.
    /// </summary>
    /// <param name="obj">Not available from F#.</param>
    /// <returns>Not available from F#.</returns>
    /// <exclude />
    public int CompareTo(object obj) => CompareTo((UnaryOperationType)obj);

    /// <summary>
    /// Order is by tag first, so every function sorts before every operator. Function names compare
    /// ordinally, and a null name sorts before any other name. Operators use the given comparer.
    /// </summary>
    [DebuggerNonUserCode]
    public int CompareTo(object obj, IComparer comp)
    {
      // The cast throws InvalidCastException when obj is some other type; a null obj passes the
      // cast and sorts first.
      UnaryOperationType obj2 = (UnaryOperationType)obj;

      return (this is null) ? ((obj is null) ? 0 : -1) :
      (obj2 is null) ? 1 :
          this.Tag.CompareTo(obj2.Tag) is int c && c != 0 ? c :
          this is FunctionType ? string.CompareOrdinal(((FunctionType)this).item, ((FunctionType)obj2).item) : ((OperatorType)this).item.CompareTo(((OperatorType)obj2).item, comp);
    }

    /// <summary>
    /// Both cases start from -1640531527 and the sum wraps on overflow. The operator case adds 64
    /// more, since (1 &lt;&lt; 6) is 64 and (1 &gt;&gt; 2) is 0. A function named by a null string
    /// hashes to -1640531527.
    /// </summary>
    [DebuggerNonUserCode]
    public int GetHashCode(IEqualityComparer comp) => unchecked(
      (this is null) 
        ? 0 
        : this is FunctionType functionType
        ? -1640531527 + ((functionType.item == null) ? 0 : functionType.item.GetHashCode())
        : -1640531527 + (((OperatorType)this).item.GetHashCode(comp) + ((1 << 6) + (1 >> 2))));

    [DebuggerNonUserCode]
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    [DebuggerNonUserCode]
    public bool Equals(object obj, IEqualityComparer comp) {      
      var that = obj as UnaryOperationType;
      // Tags must match before either side is cast, so a function is never cast as an operator.
      // Names are compared with string.Equals, which is ordinal and case-sensitive, and two null
      // names count as equal.
      return (this is null) ? (obj is null) :
      (that != null && this.Tag == that.Tag)
      ? this is FunctionType
        ? string.Equals(((FunctionType)this).item, ((FunctionType)that).item)
        : ((OperatorType)this).item.Equals(((OperatorType)that).item, comp)
      : false;
    }

    /// <summary>
    /// Returns a value indicating whether this value is equal to a specified 'UnaryOperationType' value.
    /// </summary>
    /// <param name="obj">The value to compare with this value.</param>
    /// <returns>True if the value of this value is equal to 'obj'; false otherwise.</returns>   
    [DebuggerNonUserCode]
    public bool Equals(UnaryOperationType obj) => (this is null) ? (obj is null) : ((obj is null) ? false : ((this.Tag == obj.Tag) ? ((this is UnaryOperationType.FunctionType)
      ? string.Equals(((UnaryOperationType.FunctionType)this).item, ((UnaryOperationType.FunctionType)obj).item) 
      : (((UnaryOperationType.OperatorType)this).item.Equals(((UnaryOperationType.OperatorType)obj).item)))
      : false));

    [DebuggerNonUserCode]
    public sealed override bool Equals(object obj)
    {
      var that = obj as UnaryOperationType;
      return (that != null) && this.Equals(that);
    } 

    /// <summary>
    /// This is the proxy named by FunctionType's DebuggerTypeProxy attribute; the debugger shows
    /// this view in place of the instance.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class FunctionTypeDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal UnaryOperationType.FunctionType value;

      [DebuggerNonUserCode]
      public FunctionTypeDebugView(UnaryOperationType.FunctionType value) { this.value = value; }
    }

    /// <summary>
    /// This is the proxy named by OperatorType's DebuggerTypeProxy attribute; the debugger shows
    /// this view in place of the instance.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class OperatorTypeDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal UnaryOperationType.OperatorType value;

      [DebuggerNonUserCode]
      public OperatorTypeDebugView(UnaryOperationType.OperatorType value) { this.value = value; }
    }

    /// <summary>
    /// Represents a function specified by its name.
    /// </summary>    
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerTypeProxy(typeof(UnaryOperationType.FunctionTypeDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class FunctionType : UnaryOperationType
    {            

      /// <summary>
      /// The name is stored as given, so it may be null or empty.
      /// </summary>
      [DebuggerNonUserCode]
      internal FunctionType(string item) { this.item = item; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string item;

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public string Item
      {
        [DebuggerNonUserCode]
        get
        {
          return this.item;
        }
      }
    }    

    /// <summary>
    /// Represents a unary operator.
    /// </summary>     
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerTypeProxy(typeof(UnaryOperationType.OperatorTypeDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class OperatorType : UnaryOperationType
    {           

      [DebuggerNonUserCode]
      internal OperatorType(UnaryOperator item) { this.item = item; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly UnaryOperator item;

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public UnaryOperator Item
      {
        [DebuggerNonUserCode]
        get
        {
          return this.item;
        }
      }

    }
  }
}
