/*
 * Holds a named operation that takes no operands, as a record with two deferred functions: one
 * builds a LINQ expression tree and one computes a Cell directly, plus a flag marking the result
 * as constant. Equality and hashing use only the name.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [CustomEquality]
  [NoComparison]
  public sealed class NullaryOperation
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly string Label;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly FSharpFunc<Unit, Expression> CompileFunction;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly FSharpFunc<Unit, Cell> EvaluateFunction;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly bool IsConstantValue;

    /// <summary>
    /// Stores each argument unchanged without checking for null, so the record keeps exactly what
    /// the caller passed.
    /// </summary>
    public NullaryOperation(string name, FSharpFunc<Unit, Expression> compile, FSharpFunc<Unit, Cell> evaluate, bool isConstant)
    {
      this.Label = name;
      this.CompileFunction = compile;
      this.EvaluateFunction = evaluate;
      this.IsConstantValue = isConstant;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Name => this.Label;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpFunc<Unit, Expression> Compile => this.CompileFunction;

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpFunc<Unit, Cell> Evaluate => this.EvaluateFunction;

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public bool IsConstant => this.IsConstantValue;

    /// <summary>
    /// Fetches an F# printf format from KeyResolver.aop and applies it to this instance to produce
    /// the text.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<NullaryOperation, string>>((PrintfFormat<FSharpFunc<NullaryOperation, string>, Unit, string, string>) new PrintfFormat<FSharpFunc<NullaryOperation, string>, Unit, string, string, NullaryOperation>(KeyResolver.aop(925073453))).Invoke(this);

    public override bool Equals(object yobj)
    {
      NullaryOperation nullaryOperation = yobj as NullaryOperation;
      // Compares names only, ordinally, so two operations with one name but different functions
      // count as equal; null or another type gives false.
      return nullaryOperation != null && string.Equals(this.Label, nullaryOperation.Label);
    }

    /// <summary>
    /// Matches Equals by hashing only Label; a null Label throws here.
    /// </summary>
    public override int GetHashCode() => this.Label.GetHashCode();
  }
}
