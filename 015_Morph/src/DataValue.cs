/*
 * Gives the tagged datum type equality, hashing and ordering hooks, plus arithmetic operators that
 * branch on each operand's Tag. Tag 0 holds a double, tags 1 to 3 hold a DateTime, tag 4 holds
 * text, and tag 5 is compared with no payload and acts as a blank operand. Each operator switches
 * on one operand's tag, checks the other operand's tag, and builds the result through FromNumber
 * or FromText. When no case matches, it formats both operands into an InvalidOperationException
 * message. The generic overloads turn a foreign operand into a double or an int, either
 * dynamically or through conversion functions the caller passes in.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

internal static partial class ComparisonHelpers
{
  internal partial class DataValue : IEquatable<DataValue>, IStructuralEquatable, IComparable<DataValue>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Ordering entry point for structural comparison; the real work is done by CompareDatumWith
    /// using the supplied comparer.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      // A direct cast, not as: an object of another type throws InvalidCastException, while null
      // passes the cast and sorts below this value (returns 1).
      DataValue other = (DataValue)obj;
      if (other != null)
        return CompareDatumWith(comp, this, other, null);
      return 1;
    }

    /// <summary>
    /// Hashing uses DatumHash with the caller's comparer, so values that EqualsValue treats as
    /// equal must hash alike there.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      return DatumHash(comp, this, null);
    }

    /// <summary>
    /// The parameterless hash routes through F#'s generic equality comparer, so it matches the
    /// structural overload.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Equality first compares Kind and then compares the payload chosen by Tag. Any tag outside 0
    /// to 4, such as the blank tag 5, counts as equal once the kinds match.
    /// </summary>
    internal bool EqualsValue(DataValue other, IEqualityComparer comp)
    {
      if (other == null)
        return false;
      if (Kind != other.Kind)
        return false;
      // Both values already share Kind, so the casts on other below assume the same Tag implies
      // the same case class.
      switch (Tag)
      {
        case 0:
          return ((DoubleDatum)this).Number == ((DoubleDatum)other).Number;
        case 1:
          return DateTime.Equals(((DateCase)this).Date, ((DateCase)other).Date);
        case 2:
          return DateTime.Equals(((DateSpanValue)this).Date, ((DateSpanValue)other).Date);
        case 3:
          return DateTime.Equals(((DateStampValue)this).Date, ((DateStampValue)other).Date);
        case 4:
          return string.Equals(((TextCase)this).Text, ((TextCase)other).Text);
        default:
          return true;
      }
    }

    /// <summary>
    /// Returns false, not an exception, for null or a non-DataValue object, unlike CompareTo, which
    /// casts.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      DataValue other = obj as DataValue;
      if (other != null)
        return EqualsValue(other, comp);
      return false;
    }

    /// <summary>
    /// Number plus number adds and text plus text concatenates, e.g. "ab" + "cd" gives "abcd". A
    /// tag-5 operand on either side yields the other operand unchanged. Dates and mixed number/text
    /// pairs fall through to the error.
    /// </summary>
    public static DataValue operator +(DataValue left, DataValue right)
    {
      switch (left.Tag)
      {
        case 0:
          if (right.Tag == 0)
            return FromNumber(((DoubleDatum)left).Number + ((DoubleDatum)right).Number);
          if (right.Tag == 5)
            return left;
          break;
        case 4:
          if (right.Tag == 4)
            return FromText(string.Concat(((TextCase)left).Text, ((TextCase)right).Text));
          if (right.Tag == 5)
            return left;
          break;
        // Blank on the left returns the right operand as is, whatever its tag, so it never reaches
        // the error path.
        case 5:
          if (right.Tag == 5)
            return Empty;
          return right;
        default:
          if (right.Tag == 5)
            return left;
          break;
      }

      // Each operator's error path looks up a printf format and passes both operands to a
      // formatter closure to build the exception text.
      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<DataValue, DataValue>>(StringLookup.LookupString(-1667740533)));
      throw new InvalidOperationException(FSharpFunc<DataValue, DataValue>.InvokeFast<string>(new AddErrorFormatter(format), left, right));
    }

    /// <summary>
    /// Number minus number subtracts, and anything minus blank returns the left operand. Blank
    /// minus a number negates it, e.g. blank - 4 gives -4. Blank minus text or a date reaches the
    /// error.
    /// </summary>
    public static DataValue operator -(DataValue left, DataValue right)
    {
      switch (left.Tag)
      {
        case 0:
          if (right.Tag == 0)
            return FromNumber(((DoubleDatum)left).Number - ((DoubleDatum)right).Number);
          if (right.Tag == 5)
            return left;
          break;
        case 5:
          if (right.Tag == 0)
            return FromNumber(-((DoubleDatum)right).Number);
          if (right.Tag == 5)
            return Empty;
          break;
        default:
          if (right.Tag == 5)
            return left;
          break;
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<DataValue, DataValue>>(StringLookup.LookupString(-1667740506)));
      throw new InvalidOperationException(FSharpFunc<DataValue, DataValue>.InvokeFast<string>(new SubtractErrorFormatter(format), left, right));
    }

    /// <summary>
    /// Subtracts a foreign numeric operand converted to double. A blank left side yields the
    /// negated operand, e.g. blank - 3 gives -3.0. Text and date left operands throw.
    /// </summary>
    internal static DataValue op_Subtraction<T>(DataValue left, T right)
    {
      switch (left.Tag)
      {
        case 5:
          // Negation runs on T before the conversion, so it follows T's own negation rules rather
          // than the double's.
          T negated = LanguagePrimitives.UnaryNegationDynamic<T, T>(right);
          return FromNumber(LanguagePrimitives.ExplicitDynamic<T, double>(negated));
        case 0:
          return FromNumber(((DoubleDatum)left).Number - LanguagePrimitives.ExplicitDynamic<T, double>(right));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<T, string>>, Unit, string, string, Tuple<DataValue, T>>(StringLookup.LookupString(-1667740506)));
      throw new InvalidOperationException(FSharpFunc<DataValue, T>.InvokeFast<string>(new SubtractGenericFormatter<T>(format), left, right));
    }

    /// <summary>
    /// Same rules as the generic subtraction, but the caller supplies the negate and to-double
    /// functions instead of dynamic operator lookup.
    /// </summary>
    internal static DataValue ApplyMapped<T>(FSharpFunc<T, double> toNumber, FSharpFunc<T, T> negate, DataValue value, T operand)
    {
      switch (value.Tag)
      {
        case 5:
          T negated = negate.Invoke(operand);
          return FromNumber(toNumber.Invoke(negated));
        case 0:
          return FromNumber(((DoubleDatum)value).Number - toNumber.Invoke(operand));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<T, string>>, Unit, string, string, Tuple<DataValue, T>>(StringLookup.LookupString(-1667740506)));
      throw new InvalidOperationException(FSharpFunc<DataValue, T>.InvokeFast<string>(new MapErrorFormatter<T>(toNumber, negate, format), value, operand));
    }

    /// <summary>
    /// Mirror of the generic subtraction with the foreign value on the left. A blank right side
    /// leaves just the left value as a number, e.g. 7 - blank gives 7.0.
    /// </summary>
    internal static DataValue op_Subtraction<T>(T left, DataValue right)
    {
      switch (right.Tag)
      {
        case 5:
          return FromNumber(LanguagePrimitives.ExplicitDynamic<T, double>(left));
        case 0:
          return FromNumber(LanguagePrimitives.ExplicitDynamic<T, double>(left) - ((DoubleDatum)right).Number);
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740506)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new LeftSubtractFormatter<T>(format), left, right));
    }

    /// <summary>
    /// Explicit-conversion variant of the left-hand subtraction. Here only a to-double function is
    /// needed, since nothing is negated.
    /// </summary>
    internal static DataValue ApplyMappedLeft<T>(FSharpFunc<T, double> toNumber, T left, DataValue right)
    {
      switch (right.Tag)
      {
        case 5:
          return FromNumber(toNumber.Invoke(left));
        case 0:
          return FromNumber(toNumber.Invoke(left) - ((DoubleDatum)right).Number);
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740506)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new LeftMapFormatter<T>(toNumber, format), left, right));
    }

    /// <summary>
    /// Number times number multiplies, and number times text (either order) repeats the text, with
    /// the count cut toward zero by the int cast: 2.9 * "ab" gives "abab". Unlike addition, a blank
    /// on either side makes the result blank.
    /// </summary>
    public static DataValue operator *(DataValue left, DataValue right)
    {
      switch (left.Tag)
      {
        case 0:
          if (right.Tag == 0)
            return FromNumber(((DoubleDatum)left).Number * ((DoubleDatum)right).Number);
          // The count comes from the number operand and the text from the text operand; the
          // mirrored branch at 193 does the same with the sides swapped.
          if (right.Tag == 4)
            return FromText(StringModule.Replicate((int)((DoubleDatum)left).Number, ((TextCase)right).Text));
          if (right.Tag == 5)
            return Empty;
          break;
        case 4:
          if (right.Tag == 0)
            return FromText(StringModule.Replicate((int)((DoubleDatum)right).Number, ((TextCase)left).Text));
          if (right.Tag == 5)
            return Empty;
          break;
        case 5:
          return Empty;
        default:
          if (right.Tag == 5)
            return Empty;
          break;
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<DataValue, DataValue>>(StringLookup.LookupString(-1667740476)));
      throw new InvalidOperationException(FSharpFunc<DataValue, DataValue>.InvokeFast<string>(new MultiplyErrorFormatter(format), left, right));
    }

    /// <summary>
    /// Scales this value by a foreign factor. Numbers multiply by the factor as a double, text
    /// repeats by the factor as an int, and a blank stays blank.
    /// </summary>
    internal static DataValue op_Multiply<T>(DataValue left, T right)
    {
      switch (left.Tag)
      {
        case 5:
          return Empty;
        case 0:
          return FromNumber(((DoubleDatum)left).Number * LanguagePrimitives.ExplicitDynamic<T, double>(right));
        // The factor is converted separately to int for repetition, so its own explicit int
        // conversion decides how fractions are handled.
        case 4:
          return FromText(StringModule.Replicate(LanguagePrimitives.ExplicitDynamic<T, int>(right), ((TextCase)left).Text));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740476)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new RightMultiplyGenericFormatter<T>(format), right, left));
    }

    /// <summary>
    /// Same rules as the generic scale, with caller-supplied to-double and to-int conversions in
    /// place of dynamic ones.
    /// </summary>
    internal static DataValue ScaleBy<T>(FSharpFunc<T, double> toNumber, FSharpFunc<T, int> toCount, DataValue value, T factor)
    {
      switch (value.Tag)
      {
        case 5:
          return Empty;
        case 0:
          return FromNumber(((DoubleDatum)value).Number * toNumber.Invoke(factor));
        case 4:
          return FromText(StringModule.Replicate(toCount.Invoke(factor), ((TextCase)value).Text));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740476)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new ScaleErrorFormatter<T>(toNumber, toCount, format), factor, value));
    }

    /// <summary>
    /// Foreign factor on the left. Dispatch and results match the right-hand version, since
    /// multiplying numbers gives the same result in either order and text repetition takes its
    /// count from the factor.
    /// </summary>
    internal static DataValue op_Multiply<T>(T left, DataValue right)
    {
      switch (right.Tag)
      {
        case 5:
          return Empty;
        case 0:
          return FromNumber(((DoubleDatum)right).Number * LanguagePrimitives.ExplicitDynamic<T, double>(left));
        case 4:
          return FromText(StringModule.Replicate(LanguagePrimitives.ExplicitDynamic<T, int>(left), ((TextCase)right).Text));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740476)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new RightMultiplyFormatter<T>(format), left, right));
    }

    /// <summary>
    /// Left-factor version of ScaleBy; it checks the same tags and gives the same results,
    /// differing only in argument order and error formatter.
    /// </summary>
    internal static DataValue ScaleByLeft<T>(FSharpFunc<T, double> toNumber, FSharpFunc<T, int> toCount, T factor, DataValue value)
    {
      switch (value.Tag)
      {
        case 5:
          return Empty;
        case 0:
          return FromNumber(((DoubleDatum)value).Number * toNumber.Invoke(factor));
        case 4:
          return FromText(StringModule.Replicate(toCount.Invoke(factor), ((TextCase)value).Text));
      }

      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<T, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<T, DataValue>>(StringLookup.LookupString(-1667740476)));
      throw new InvalidOperationException(FSharpFunc<T, DataValue>.InvokeFast<string>(new RightScaleFormatter<T>(toNumber, toCount, format), factor, value));
    }

    /// <summary>
    /// Number over nonzero number divides, e.g. 6 / 3 gives 2. Any divisor that is zero or blank
    /// throws DivideByZeroException, including blank / blank. Blank over a non-blank value gives
    /// blank.
    /// </summary>
    public static DataValue operator /(DataValue left, DataValue right)
    {
      switch (left.Tag)
      {
        case 0:
          if (right.Tag == 0)
          {
            double divisor = ((DoubleDatum)right).Number;
            // Negative zero also equals 0d and is rejected here. A NaN divisor passes the check
            // and produces NaN.
            if (divisor != 0d)
              return FromNumber(((DoubleDatum)left).Number / divisor);
            throw new DivideByZeroException(StringLookup.LookupString(-1667740662));
          }
          if (right.Tag == 5)
            throw new DivideByZeroException(StringLookup.LookupString(-1667740441));
          break;
        // Blank on the left returns blank for any non-blank right operand, including text or
        // dates, which would otherwise reach the error path.
        case 5:
          if (right.Tag == 5)
            throw new DivideByZeroException(StringLookup.LookupString(-1667740441));
          return Empty;
        default:
          if (right.Tag == 5)
            throw new DivideByZeroException(StringLookup.LookupString(-1667740441));
          break;
      }

      // Reached for text or date operands on either side when neither side is blank.
      var format = ExtraTopLevelOperators.PrintFormatToString(
        new PrintfFormat<FSharpFunc<DataValue, FSharpFunc<DataValue, string>>, Unit, string, string, Tuple<DataValue, DataValue>>(StringLookup.LookupString(-1667740631)));
      throw new InvalidOperationException(FSharpFunc<DataValue, DataValue>.InvokeFast<string>(new DivideErrorFormatter(format), left, right));
    }
  }
}
