using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library;

namespace Morph.DataServices.Expressions.Parsing {
  public static partial class OperationCallInfoModule {

    /// <summary>
    /// Create a new OperationCallInfo from the signature of a user given function that takes the given number of
    /// arguments. A function with no such signature gives CannotFindSignature, listing the argument counts it has
    /// (in ascending order, as the map enumerates its keys).
    /// </summary>
    public static FSharpResult<OperationCallInfo, ParserError> fromFunctionWithArgs(int argsNumber, FunctionMetadata metadata) {
      FSharpOption<FunctionSignature> signature = metadata.signatures.TryFind(argsNumber);
      if (FSharpOption<FunctionSignature>.get_IsNone(signature)) {
        int[] available = metadata.signatures.Select((KeyValuePair<int, FunctionSignature> s) => s.Key).ToArray();
        return FSharpResult<OperationCallInfo, ParserError>.NewError(
          ParserError.NewCannotFindSignature(metadata.functionName, argsNumber, available));
      }
      return FSharpResult<OperationCallInfo, ParserError>.NewOk(
        new OperationCallInfo(OperationType.NewFunctionType(metadata.functionName), signature.Value.argumentCount, metadata.constant, signature.Value.compileFunc, signature.Value.evaluateFunc));
    }
  }
}
