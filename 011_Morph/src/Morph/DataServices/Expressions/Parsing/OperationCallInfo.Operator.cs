using Morph.DataServices.Expressions.Library;

namespace Morph.DataServices.Expressions.Parsing {
  public static partial class OperationCallInfoModule {

    /// <summary>
    /// Create a new OperationCallInfo from an operator of the operator table. Operators read
    /// nothing but their arguments, so they count as constant like the constant functions.
    /// </summary>
    public static OperationCallInfo fromOperator(OperatorMetadata metadata) {
      return new OperationCallInfo(OperationType.NewOperatorType(metadata.operatorValue), metadata.argsCount, true, metadata.compileFunc, metadata.evaluateFunc);
    }
  }
}
