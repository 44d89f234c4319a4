/*
 * Provides structural hashing and equality for the AstNode cases tagged 0 through 5. Each method
 * switches on the node's Tag and casts to the matching case type to read its fields. The hash
 * mixes each field hash into an accumulator with a fixed seed and two shifts, starting from the
 * tag, so cases with equal payloads still hash apart. The two equality methods share the same
 * per-case shape: one passes an IEqualityComparer into nested Equals calls and F# generic
 * equality, and the other uses the overloads that take no comparer.
 */
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Parsing;
using Morph.FSContracts;
using System.Collections;

internal static class AstNodeComparer
{
  /// <summary>
  /// Each step computes seed + fieldHash + (acc &lt;&lt; 6) + (acc &gt;&gt; 2), with acc starting
  /// as the tag. For example, a RefField (tag 1) with a null name gives -1640531527 + 0 + 64 + 0,
  /// and a RefParam (tag 2) with a null name gives -1640531527 + 0 + 128 + 0, so the two differ by
  /// 64. C# integer arithmetic is unchecked by default, so overflow wraps.
  /// </summary>
  internal static int GetNodeHashCode(IEqualityComparer comparer, AstNode node, Unit unit)
  {
    int hash = 0;
    switch (node.Tag)
    {
      // Tag 0 and any tag not listed here are read as an Argument. With tag 0 both shift terms are
      // zero, so the result is the seed plus the cell's comparer-based hash.
      case 0:
      default:
        AstNode.Argument argument = (AstNode.Argument) node;
        int argumentTag = 0;
        hash = -1640531527 + argument._value.GetHashCode(comparer) + (argumentTag << 6) + (argumentTag >> 2);
        break;
      case 1:
        AstNode.RefField refField = (AstNode.RefField) node;
        int refFieldTag = 1;
        string fieldName = refField._fieldName;
        // A null name hashes as 0, which fits string.Equals treating two nulls as equal in the
        // equality methods below.
        int fieldHash = fieldName != null ? fieldName.GetHashCode() : 0;
        hash = -1640531527 + fieldHash + (refFieldTag << 6) + (refFieldTag >> 2);
        break;
      case 2:
        AstNode.RefParam refParam = (AstNode.RefParam) node;
        int refParamTag = 2;
        string paramName = refParam._paramName;
        int paramHash = paramName != null ? paramName.GetHashCode() : 0;
        hash = -1640531527 + paramHash + (refParamTag << 6) + (refParamTag >> 2);
        break;
      case 3:
        AstNode.Variable variable = (AstNode.Variable) node;
        int variableTag = 3;
        string variableName = variable._variableName;
        int variableHash = variableName != null ? variableName.GetHashCode() : 0;
        hash = -1640531527 + variableHash + (variableTag << 6) + (variableTag >> 2);
        break;
      case 4:
        AstNode.RegularOperationCall regularOperationCall = (AstNode.RegularOperationCall) node;
        int regularTag = 4;
        AstNodeInfo[] arguments = regularOperationCall._arguments;
        // F# generic hashing hashes the argument array by content, using the supplied comparer.
        // That result becomes the accumulator into which the operation info hash is then mixed.
        int argumentsHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<AstNodeInfo[]>(comparer, arguments);
        int partialHash = -1640531527 + argumentsHash + (regularTag << 6) + (regularTag >> 2);
        OperationCallInfo operationInfo = regularOperationCall._operationInfo;
        int operationHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<OperationCallInfo>(comparer, operationInfo);
        hash = -1640531527 + operationHash + (partialHash << 6) + (partialHash >> 2);
        break;
      case 5:
        AstNode.SpecialOperationCall specialOperationCall = (AstNode.SpecialOperationCall) node;
        int specialTag = 5;
        // The hash mixes in item2 first and item1 second, while equality checks item1 first. Hash
        // order changes only the value, not which nodes compare equal.
        int innerHash = specialOperationCall.item2.GetHashCode(comparer);
        int itemHash = -1640531527 + innerHash + (specialTag << 6) + (specialTag >> 2);
        int functionHash = specialOperationCall.item1.GetHashCode(comparer);
        hash = -1640531527 + functionHash + (itemHash << 6) + (itemHash >> 2);
        break;
    }
    return hash;
  }

  /// <summary>
  /// Precondition: right must be the same case as left. Only left.Tag is switched on, and right is
  /// cast to left's case type, so a right of another case fails the cast with InvalidCastException.
  /// The comparer is passed down to the nested Equals calls and to F# generic equality, the same
  /// comparer the hash uses.
  /// </summary>
  internal static bool NodesEqualWithComparer(AstNode left, AstNode right, IEqualityComparer comparer, Unit unit)
  {
    switch (left.Tag)
    {
      case 0:
      default:
        AstNode.Argument argument1 = (AstNode.Argument) left;
        AstNode.Argument argument2 = (AstNode.Argument) right;
        Cell cell1 = argument1._value;
        Cell cell2 = argument2._value;
        return cell1.Equals(cell2, comparer);
      case 1:
        AstNode.RefField refField1 = (AstNode.RefField) left;
        AstNode.RefField refField2 = (AstNode.RefField) right;
        return string.Equals(refField1._fieldName, refField2._fieldName);
      case 2:
        AstNode.RefParam refParam1 = (AstNode.RefParam) left;
        AstNode.RefParam refParam2 = (AstNode.RefParam) right;
        return string.Equals(refParam1._paramName, refParam2._paramName);
      case 3:
        AstNode.Variable variable1 = (AstNode.Variable) left;
        AstNode.Variable variable2 = (AstNode.Variable) right;
        return string.Equals(variable1._variableName, variable2._variableName);
      case 4:
        AstNode.RegularOperationCall regularOperationCall1 = (AstNode.RegularOperationCall) left;
        AstNode.RegularOperationCall regularOperationCall2 = (AstNode.RegularOperationCall) right;
        // The argument arrays are compared only when the operation infos match. F# generic
        // equality compares arrays element by element, so arrays of different lengths are unequal.
        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<OperationCallInfo>(comparer, regularOperationCall1._operationInfo, regularOperationCall2._operationInfo))
        {
          AstNodeInfo[] arguments1 = regularOperationCall1._arguments;
          AstNodeInfo[] arguments2 = regularOperationCall2._arguments;
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<AstNodeInfo[]>(comparer, arguments1, arguments2);
        }
        return false;
      case 5:
        AstNode.SpecialOperationCall specialOperationCall1 = (AstNode.SpecialOperationCall) left;
        AstNode.SpecialOperationCall specialOperationCall2 = (AstNode.SpecialOperationCall) right;
        SpecialFunction specialFunction1 = specialOperationCall1.item1;
        SpecialFunction specialFunction2 = specialOperationCall2.item1;
        // This short-circuits: item2 is compared only after item1 matches.
        if (specialFunction1.Equals(specialFunction2, comparer))
        {
          AstNodeInfo astNodeInfo1 = specialOperationCall1.item2;
          AstNodeInfo astNodeInfo2 = specialOperationCall2.item2;
          return astNodeInfo1.Equals(astNodeInfo2, comparer);
        }
        return false;
    }
  }

  /// <summary>
  /// Follows the same case-by-case shape and same-tag precondition as NodesEqualWithComparer, but
  /// with no comparer. Cells and the special-call parts use their parameterless Equals, and regular
  /// calls use F#'s GenericEqualityERIntrinsic.
  /// </summary>
  internal static bool NodesEqual(AstNode left, AstNode right, Unit unit)
  {
    switch (left.Tag)
    {
      case 0:
      default:
        AstNode.Argument argument1 = (AstNode.Argument) left;
        AstNode.Argument argument2 = (AstNode.Argument) right;
        Cell cell1 = argument1._value;
        Cell cell2 = argument2._value;
        return cell1.Equals(cell2);
      case 1:
        AstNode.RefField refField1 = (AstNode.RefField) left;
        AstNode.RefField refField2 = (AstNode.RefField) right;
        return string.Equals(refField1._fieldName, refField2._fieldName);
      case 2:
        AstNode.RefParam refParam1 = (AstNode.RefParam) left;
        AstNode.RefParam refParam2 = (AstNode.RefParam) right;
        return string.Equals(refParam1._paramName, refParam2._paramName);
      case 3:
        AstNode.Variable variable1 = (AstNode.Variable) left;
        AstNode.Variable variable2 = (AstNode.Variable) right;
        return string.Equals(variable1._variableName, variable2._variableName);
      case 4:
        AstNode.RegularOperationCall regularOperationCall1 = (AstNode.RegularOperationCall) left;
        AstNode.RegularOperationCall regularOperationCall2 = (AstNode.RegularOperationCall) right;
        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<OperationCallInfo>(regularOperationCall1._operationInfo, regularOperationCall2._operationInfo))
        {
          AstNodeInfo[] arguments1 = regularOperationCall1._arguments;
          AstNodeInfo[] arguments2 = regularOperationCall2._arguments;
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<AstNodeInfo[]>(arguments1, arguments2);
        }
        return false;
      case 5:
        AstNode.SpecialOperationCall specialOperationCall1 = (AstNode.SpecialOperationCall) left;
        AstNode.SpecialOperationCall specialOperationCall2 = (AstNode.SpecialOperationCall) right;
        if (specialOperationCall1.item1.Equals(specialOperationCall2.item1))
          return specialOperationCall1.item2.Equals(specialOperationCall2.item2);
        return false;
    }
  }
}
