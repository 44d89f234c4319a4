namespace Morph.DataServices.Expressions.Parsing {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Morph.DataServices.Expressions.Library;
  using Morph.FSContracts;
  
  /// <summary>
  /// Provide information about a particular operation invocation, including its type, number of arguments, constant flag, function compilation and evaluation implementation.
  /// </summary>
  [Serializable, CustomEquality, NoComparison, CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class OperationCallInfo {
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal OperationType operationType;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int argumentCount;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool isConstantValue;

    /// <summary>
    /// A function that compiles this operation (from DLR objects) while building the final lambda function body.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpFunc<global::System.Linq.Expressions.Expression[], global::System.Linq.Expressions.Expression> 
      compileFunction;

    /// <summary>
    /// A function that evaluates the current operation.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpFunc<Cell[], Cell> evaluateFunction;

    /// <summary>
    /// Stores each argument exactly as given, with no checks, so a null function only fails when it
    /// is invoked.
    /// </summary>
    public OperationCallInfo(OperationType type, int argsNumber, bool isConstant, FSharpFunc<global::System.Linq.Expressions.Expression[], global::System.Linq.Expressions.Expression> compile, FSharpFunc<Cell[], Cell> evaluate) {
      this.operationType = type;
      this.argumentCount = argsNumber;
      this.isConstantValue = isConstant;
      this.compileFunction = compile;
      this.evaluateFunction = evaluate;
    }

    /// <summary>
    /// The indices 0 to 4 follow the constructor's parameter order.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public OperationType Type {
      [DebuggerNonUserCode]
      get {
        return this.operationType;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int ArgsNumber {
      [DebuggerNonUserCode]
      get {
        return this.argumentCount;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public bool IsConstant {
      [DebuggerNonUserCode]
      get {
        return this.isConstantValue;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public FSharpFunc<global::System.Linq.Expressions.Expression[], global::System.Linq.Expressions.Expression> Compile {
      [DebuggerNonUserCode]
      get {
        return this.compileFunction;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public FSharpFunc<Cell[], Cell> Evaluate {
      [DebuggerNonUserCode]
      get {
        return this.evaluateFunction;
      }
    }

    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OperationCallInfo, string>>(new PrintfFormat<FSharpFunc<OperationCallInfo, string>, Unit, string, string, OperationCallInfo>(FormatStringSource.awh(-1288353767))).Invoke(this);
    }

    /// <summary>
    /// Equality looks only at the operation type, so two infos with the same type are equal even
    /// when their argument count, constant flag or functions differ.
    /// </summary>
    public override bool Equals(object yobj) {
      OperationCallInfo other = yobj as OperationCallInfo;
      if (other != null) {
        OperationType thisType = this.operationType;
        OperationType otherType = other.operationType;
        return thisType.Equals(otherType, LanguagePrimitives.GenericEqualityComparer);
      }
      return false;
    }

    /// <summary>
    /// Hashes the same single field that Equals compares, so equal instances always share a hash
    /// code.
    /// </summary>
    public override int GetHashCode() {
      return this.operationType.GetHashCode();
    }
  }

  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class OperationCallInfoModule {

    /// <summary>
    /// Create a new OperationCallInfo from a user given implementation function.
    /// </summary>
    public static OperationCallInfo fromFunction(FunctionMetadata metadata) {
      FunctionSignature signature;
      FSharpMap<int, FunctionSignature> signatures = metadata.signatures;
      // An F# map enumerates in ascending key order, so this takes the signature with the smallest
      // key. An empty map makes Head throw, so metadata.signatures needs at least one entry.
      signature = SeqModule.Head<KeyValuePair<int, FunctionSignature>>(signatures).Value;
      // The argument count, compile function and evaluate function all come from that one
      // signature, and the constant flag comes from the metadata.
      return new OperationCallInfo(OperationType.NewFunctionType(metadata.functionName), signature.argumentCount, metadata.constant, signature.compileFunc, signature.evaluateFunc);
    }
  }
}
