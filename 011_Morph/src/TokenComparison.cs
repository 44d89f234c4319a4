/*
 * Supplies ordering, equality and hashing for Token values, plus a shared string transform
 * function fetched once in the static constructor. Each method switches on the first token's tag
 * and reads the matching payload from both tokens, so callers must pass only pairs whose tags
 * already match. Tags without a listed case have nothing compared: they order as equal, test as
 * equal and hash to their raw tag.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Lexing;

internal static class TokenComparison
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpFunc<string, string> StringTransform;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int SeedValue;


  static TokenComparison()
  {
    // Fetched once here so that every caller shares the same function instance.
    TokenComparison.StringTransform = TokenModule.StringTransformer.Instance;
  }

  /// <summary>
  /// Numbers and dates are compared by value and every string payload ordinally by UTF-16 code
  /// unit, so "B" sorts before "a" (66 &lt; 97) and a null string sorts before any non-null one. A
  /// string result may exceed 1 in magnitude, so test only its sign.
  /// </summary>
  internal static int CompareTokens(Token a, Token b, Unit c)
  {
    switch (a.Tag)
    {
      case Token.Tags.Number:
        // b is cast to a's case without checking its tag; a pair with different tags makes this
        // cast throw InvalidCastException.
        Token.Number obj = (Token.Number)a;
        Token.Number obj2 = (Token.Number)b;
        // decimal.Compare is numeric, so 1.0m and 1.00m return 0 despite their different scale.
        return decimal.Compare(obj._value, obj2._value);
      case Token.Tags.Date:
        Token.Date date = (Token.Date)a;
        Token.Date date2 = (Token.Date)b;
        // DateTime.Compare looks only at ticks, so equal ticks with different Kind compare as
        // equal.
        return DateTime.Compare(date._date, date2._date);
      case Token.Tags.Text:
        Token.Text text = (Token.Text)a;
        Token.Text text2 = (Token.Text)b;
        return string.CompareOrdinal(text._content, text2._content);
      case Token.Tags.Field:
        Token.Field field = (Token.Field)a;
        Token.Field field2 = (Token.Field)b;
        return string.CompareOrdinal(field._fieldName, field2._fieldName);
      case Token.Tags.Parameter:
        Token.Parameter parameter = (Token.Parameter)a;
        Token.Parameter parameter2 = (Token.Parameter)b;
        return string.CompareOrdinal(parameter._parameterName, parameter2._parameterName);
      case Token.Tags.Function:
        Token.Function function = (Token.Function)a;
        Token.Function function2 = (Token.Function)b;
        return string.CompareOrdinal(function._functionName, function2._functionName);
      case Token.Tags.Variable:
        Token.Variable variable = (Token.Variable)a;
        Token.Variable variable2 = (Token.Variable)b;
        return string.CompareOrdinal(variable._variableName, variable2._variableName);
      case Token.Tags.Comment:
        Token.Comment comment = (Token.Comment)a;
        Token.Comment comment2 = (Token.Comment)b;
        return string.CompareOrdinal(comment.item, comment2.item);
      // Any other tag returns 0, so two such tokens of the same tag order as equal.
      default:
        return 0;
    }
  }


  /// <summary>
  /// Uses the same rules as CompareTokens case for case, so the two give the same result for any
  /// matched pair; keep them in step when editing either.
  /// </summary>
  internal static int CompareTokenContents(Token a, Token b, Unit c)
  {
    switch (a.Tag)
    {
      case Token.Tags.Number:
        Token.Number obj = (Token.Number)a;
        Token.Number obj2 = (Token.Number)b;
        return decimal.Compare(obj._value, obj2._value);
      case Token.Tags.Date:
        Token.Date date = (Token.Date)a;
        Token.Date date2 = (Token.Date)b;
        return DateTime.Compare(date._date, date2._date);
      case Token.Tags.Text:
        Token.Text text = (Token.Text)a;
        Token.Text text2 = (Token.Text)b;
        return string.CompareOrdinal(text._content, text2._content);
      case Token.Tags.Field:
        Token.Field field = (Token.Field)a;
        Token.Field field2 = (Token.Field)b;
        return string.CompareOrdinal(field._fieldName, field2._fieldName);
      case Token.Tags.Parameter:
        Token.Parameter parameter = (Token.Parameter)a;
        Token.Parameter parameter2 = (Token.Parameter)b;
        return string.CompareOrdinal(parameter._parameterName, parameter2._parameterName);
      case Token.Tags.Function:
        Token.Function function = (Token.Function)a;
        Token.Function function2 = (Token.Function)b;
        return string.CompareOrdinal(function._functionName, function2._functionName);
      case Token.Tags.Variable:
        Token.Variable variable = (Token.Variable)a;
        Token.Variable variable2 = (Token.Variable)b;
        return string.CompareOrdinal(variable._variableName, variable2._variableName);
      case Token.Tags.Comment:
        Token.Comment comment = (Token.Comment)a;
        Token.Comment comment2 = (Token.Comment)b;
        return string.CompareOrdinal(comment.item, comment2.item);
      default:
        return 0;
    }
  }


  /// <summary>
  /// Mixes a per-tag seed into the payload hash as -1640531527 + payloadHash + (seed &lt;&lt; 6) +
  /// (seed &gt;&gt; 2). For a Number the seed is 2, adding 128 + 0 = 128; for a Comment it is 30,
  /// adding 1920 + 7 = 1927.
  /// </summary>
  internal static int HashToken(IEqualityComparer a, Token b, Unit c)
  {
    int num = 0;
    switch (b.Tag)
    {
      case Token.Tags.Number:
        Token.Number number = (Token.Number)b;
        num = 2;
        // Decimal and DateTime payloads are hashed through the supplied comparer a, while string
        // payloads below use their own GetHashCode and do not consult a.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(a, number._value) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Date:
        Token.Date date = (Token.Date)b;
        num = 3;
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(a, date._date) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Text:
        Token.Text text2 = (Token.Text)b;
        num = 4;
        // A null string contributes 0, so a Text with null content hashes to -1640531527 + 0 +
        // (256 + 1).
        num = -1640531527 + (((text2._content != null) ? text2._content.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Field:
        Token.Field field = (Token.Field)b;
        num = 5;
        num = -1640531527 + (((field._fieldName != null) ? field._fieldName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Parameter:
        Token.Parameter parameter = (Token.Parameter)b;
        num = 6;
        num = -1640531527 + (((parameter._parameterName != null) ? parameter._parameterName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Function:
        Token.Function function = (Token.Function)b;
        num = 7;
        num = -1640531527 + (((function._functionName != null) ? function._functionName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Variable:
        Token.Variable variable = (Token.Variable)b;
        num = 8;
        num = -1640531527 + (((variable._variableName != null) ? variable._variableName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      case Token.Tags.Comment:
        Token.Comment comment = (Token.Comment)b;
        // The seed offsets for the string tags come to 257, 321, 385, 449, 514 and 1927, all
        // different, so the same string under two different tags gets two different hashes.
        num = 30;
        num = -1640531527 + (((comment.item != null) ? comment.item.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
        return num;
      default:
        // Tags without a payload case hash to their raw tag number, which fits TokensEqual
        // treating any such pair as equal.
        return b._tag;
    }
  }


  /// <summary>
  /// Compares numbers with decimal ==, dates by ticks and strings with ordinal string.Equals, which
  /// returns true when both are null and false when only one is.
  /// </summary>
  internal static bool TokensEqual(Token a, Token b, Unit c)
  {
    switch (a.Tag)
    {
      case Token.Tags.Number:
        Token.Number obj = (Token.Number)a;
        Token.Number obj2 = (Token.Number)b;
        return obj._value == obj2._value;
      case Token.Tags.Date:
        Token.Date date = (Token.Date)a;
        Token.Date date2 = (Token.Date)b;
        return DateTime.Equals(date._date, date2._date);
      case Token.Tags.Text:
        Token.Text text = (Token.Text)a;
        Token.Text text2 = (Token.Text)b;
        return string.Equals(text._content, text2._content);
      case Token.Tags.Field:
        Token.Field field = (Token.Field)a;
        Token.Field field2 = (Token.Field)b;
        return string.Equals(field._fieldName, field2._fieldName);
      case Token.Tags.Parameter:
        Token.Parameter parameter = (Token.Parameter)a;
        Token.Parameter parameter2 = (Token.Parameter)b;
        return string.Equals(parameter._parameterName, parameter2._parameterName);
      case Token.Tags.Function:
        Token.Function function = (Token.Function)a;
        Token.Function function2 = (Token.Function)b;
        return string.Equals(function._functionName, function2._functionName);
      case Token.Tags.Variable:
        Token.Variable variable = (Token.Variable)a;
        Token.Variable variable2 = (Token.Variable)b;
        return string.Equals(variable._variableName, variable2._variableName);
      case Token.Tags.Comment:
        Token.Comment comment = (Token.Comment)a;
        Token.Comment comment2 = (Token.Comment)b;
        return string.Equals(comment.item, comment2.item);
      default:
        // Unlisted tags have no payload to check, so a matched pair counts as equal.
        return true;
    }
  }


  /// <summary>
  /// Uses the same rules as TokensEqual case for case, so both return the same answer for any
  /// matched pair; keep them in step when editing either.
  /// </summary>
  internal static bool TokensEquivalent(Token a, Token b, Unit c)
  {
    switch (a.Tag)
    {
      case Token.Tags.Number:
        Token.Number obj = (Token.Number)a;
        Token.Number obj2 = (Token.Number)b;
        return obj._value == obj2._value;
      case Token.Tags.Date:
        Token.Date date = (Token.Date)a;
        Token.Date date2 = (Token.Date)b;
        return DateTime.Equals(date._date, date2._date);
      case Token.Tags.Text:
        Token.Text text = (Token.Text)a;
        Token.Text text2 = (Token.Text)b;
        return string.Equals(text._content, text2._content);
      case Token.Tags.Field:
        Token.Field field = (Token.Field)a;
        Token.Field field2 = (Token.Field)b;
        return string.Equals(field._fieldName, field2._fieldName);
      case Token.Tags.Parameter:
        Token.Parameter parameter = (Token.Parameter)a;
        Token.Parameter parameter2 = (Token.Parameter)b;
        return string.Equals(parameter._parameterName, parameter2._parameterName);
      case Token.Tags.Function:
        Token.Function function = (Token.Function)a;
        Token.Function function2 = (Token.Function)b;
        return string.Equals(function._functionName, function2._functionName);
      case Token.Tags.Variable:
        Token.Variable variable = (Token.Variable)a;
        Token.Variable variable2 = (Token.Variable)b;
        return string.Equals(variable._variableName, variable2._variableName);
      case Token.Tags.Comment:
        Token.Comment comment = (Token.Comment)a;
        Token.Comment comment2 = (Token.Comment)b;
        return string.Equals(comment.item, comment2.item);
      default:
        return true;
    }
  }
}
