using System.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Parsing;

/// <summary>
/// Ordering, hashing and equality of ParserError by the fields of its case. The callers have
/// already checked that both errors have the same tag; cases without fields compare equal.
/// </summary>
internal static class ParserErrorComparers
{
  internal static int Compare(ParserError a, ParserError b, Unit c) =>
    Compare(LanguagePrimitives.GenericComparer, a, b, c);

  internal static int Compare(IComparer comp, ParserError a, ParserError b, Unit c)
  {
    switch (a)
    {
      case ParserError.UnexpectedTokenType x:
      {
        var y = (ParserError.UnexpectedTokenType)b;
        int r = x._expectedTokenType.CompareTo(y._expectedTokenType, comp);
        return r != 0 ? r : x._actualToken.CompareTo(y._actualToken, comp);
      }
      case ParserError.ExpectedVarToken x:
        return x._actualToken.CompareTo(((ParserError.ExpectedVarToken)b)._actualToken, comp);
      case ParserError.ExpectedOperand x:
        return x._actualToken.CompareTo(((ParserError.ExpectedOperand)b)._actualToken, comp);
      case ParserError.UnknownFunction x:
        return string.CompareOrdinal(x._functionName, ((ParserError.UnknownFunction)b)._functionName);
      case ParserError.DuplicateVariableDeclaration x:
        return string.CompareOrdinal(x._variableName, ((ParserError.DuplicateVariableDeclaration)b)._variableName);
      case ParserError.UnknownVariable x:
        return string.CompareOrdinal(x._variableName, ((ParserError.UnknownVariable)b)._variableName);
      case ParserError.CannotFindSignature x:
      {
        var y = (ParserError.CannotFindSignature)b;
        int r = string.CompareOrdinal(x._functionName, y._functionName);
        if (r != 0)
          return r;
        r = x._actualArgsNumber.CompareTo(y._actualArgsNumber);
        if (r != 0)
          return r;
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x._availableArgsNumber, y._availableArgsNumber);
      }
      default:
        return 0;
    }
  }

  internal static int ComputeHash(IEqualityComparer comp, ParserError e, Unit c)
  {
    int num = e._tag;
    int Mix(int hash) => -1640531527 + (hash + ((num << 6) + (num >> 2)));
    switch (e)
    {
      case ParserError.UnexpectedTokenType x:
        num = Mix(x._actualToken.GetHashCode(comp));
        return Mix(x._expectedTokenType.GetHashCode(comp));
      case ParserError.ExpectedVarToken x:
        return Mix(x._actualToken.GetHashCode(comp));
      case ParserError.ExpectedOperand x:
        return Mix(x._actualToken.GetHashCode(comp));
      case ParserError.UnknownFunction x:
        return Mix(x._functionName?.GetHashCode() ?? 0);
      case ParserError.DuplicateVariableDeclaration x:
        return Mix(x._variableName?.GetHashCode() ?? 0);
      case ParserError.UnknownVariable x:
        return Mix(x._variableName?.GetHashCode() ?? 0);
      case ParserError.CannotFindSignature x:
        num = Mix(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, x._availableArgsNumber));
        num = Mix(x._actualArgsNumber);
        return Mix(x._functionName?.GetHashCode() ?? 0);
      default:
        return num;
    }
  }

  internal static bool AreEqual(ParserError a, ParserError b, IEqualityComparer comp, Unit c)
  {
    switch (a)
    {
      case ParserError.UnexpectedTokenType x:
      {
        var y = (ParserError.UnexpectedTokenType)b;
        return x._expectedTokenType.Equals(y._expectedTokenType, comp) && x._actualToken.Equals(y._actualToken, comp);
      }
      case ParserError.ExpectedVarToken x:
        return x._actualToken.Equals(((ParserError.ExpectedVarToken)b)._actualToken, comp);
      case ParserError.ExpectedOperand x:
        return x._actualToken.Equals(((ParserError.ExpectedOperand)b)._actualToken, comp);
      case ParserError.UnknownFunction x:
        return string.Equals(x._functionName, ((ParserError.UnknownFunction)b)._functionName);
      case ParserError.DuplicateVariableDeclaration x:
        return string.Equals(x._variableName, ((ParserError.DuplicateVariableDeclaration)b)._variableName);
      case ParserError.UnknownVariable x:
        return string.Equals(x._variableName, ((ParserError.UnknownVariable)b)._variableName);
      case ParserError.CannotFindSignature x:
      {
        var y = (ParserError.CannotFindSignature)b;
        return string.Equals(x._functionName, y._functionName) && x._actualArgsNumber == y._actualArgsNumber
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x._availableArgsNumber, y._availableArgsNumber);
      }
      default:
        return true;
    }
  }

  internal static bool AreEqualDefault(ParserError a, ParserError b, Unit c) =>
    AreEqual(a, b, LanguagePrimitives.GenericEqualityComparer, c);
}
