using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.StringModule;

namespace Morph.Engine.Sas
{
  internal static partial class Core
  {
    internal partial class Value : IEquatable<Core.Value>, IStructuralEquatable, IComparable<Core.Value>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Renders the value through an F# printf format fetched from StringTable, with this value as
      /// its only argument.
      /// </summary>
      public override string ToString() => PrintFormatToString<FSharpFunc<Core.Value, string>>(new PrintfFormat<FSharpFunc<Core.Value, string>, Unit, string, string, Core.Value>(StringTable.Get(-1604462969))).Invoke(this);

      /// <summary>
      /// Orders values first by tag and only then by payload, so mixed kinds never reach the
      /// payload comparison.
      /// </summary>
      public int CompareTo(Core.Value other)
      {
        if (this != null)
        {
          if (other != null)
          {
            int tag1 = this._tag;
            int tag2 = other._tag;
            int num;
            // The tag difference is the result, so a Number (tag 0) compared with a Character (tag
            // 4) gives -4, and every number sorts before every string.
            if (tag1 != tag2)
              num = tag1 - tag2;
            else
              num = CompareValues(this, other, (Unit) null);
            return num;
          }
          else
            return 1;
        }
        else
          return other != null ? -1 : 0;
      }

      /// <summary>
      /// The cast throws InvalidCastException when obj is not a Value.
      /// </summary>
      public int CompareTo(object obj) => this.CompareTo((Core.Value) obj);

      public int CompareTo(object obj, IComparer comparer)
      {
        Core.Value other = (Core.Value) obj;
        // Same null ordering as the typed overload, but it skips the tag test and passes the
        // caller's comparer straight to CompareValues.
        return this == null ? (other == null ? 0 : -1) : (other != null ? CompareValues(comparer, this, other, (Unit) null) : 1);
      }

      /// <summary>
      /// A null value hashes to 0; otherwise HashValue computes the hash with the given comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer)
      {
        if (this != null)
          return HashValue(comparer, this, (Unit) null);
        return 0;
      }

      /// <summary>
      /// Hashes with F#'s generic equality comparer so that the hash agrees with structural
      /// equality.
      /// </summary>
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Equal only when both sides have the same tag and equal payloads; a null this equals only a
      /// null obj.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comparer)
      {
        int num;
        if (this != null)
        {
          Core.Value other = obj as Core.Value;
          if (other != null)
          {
            int tag1 = this._tag;
            int tag2 = other._tag;
            // Different tags are never equal, even when the payloads would convert to the same
            // value.
            if (tag1 == tag2)
            {
              switch (this.Tag)
              {
                case 0:
                  Core.Value.Number number1 = (Core.Value.Number) this;
                  Core.Value.Number number2 = (Core.Value.Number) other;
                  // Plain double equality, so two NaN numbers are not equal here.
                  return number1.item == number2.item;
                case 1:
                  Core.Value.DateAndTime dateAndTime1 = (Core.Value.DateAndTime) this;
                  Core.Value.DateAndTime dateAndTime2 = (Core.Value.DateAndTime) other;
                  return DateTime.Equals(dateAndTime1.item, dateAndTime2.item);
                case 2:
                  Core.Value.Date date1 = (Core.Value.Date) this;
                  Core.Value.Date date2 = (Core.Value.Date) other;
                  return DateTime.Equals(date1.item, date2.item);
                case 3:
                  Core.Value.Time time1 = (Core.Value.Time) this;
                  Core.Value.Time time2 = (Core.Value.Time) other;
                  return DateTime.Equals(time1.item, time2.item);
                case 4:
                  Core.Value.Character character1 = (Core.Value.Character) this;
                  Core.Value.Character character2 = (Core.Value.Character) other;
                  return string.Equals(character1.item, character2.item);
              }
              // Tags outside 0 to 4 carry no payload to compare, so two values with the same such
              // tag are equal.
              num = 1;
            }
            else
              num = 0;
          }
          else
            num = 0;
        }
        else
          num = obj == null ? 1 : 0;
        return num != 0;
      }

      /// <summary>
      /// Numbers add, strings concatenate, and a tag-5 side yields the other side unchanged. For
      /// example 2 + 3 gives Number 5, "ab" + "cd" gives "abcd", and Number 7 plus a tag-5 value
      /// gives Number 7.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Addition(Core.Value left, Core.Value right)
      {
        switch (left.Tag)
        {
          case 0:
            Core.Value.Number number = (Core.Value.Number) left;
            switch (right.Tag)
            {
              case 0:
                return MakeValue(number.item + ((Core.Value.Number) right).item);
              case 5:
                return left;
            }
            break;
          case 4:
            Core.Value.Character character = (Core.Value.Character) left;
            switch (right.Tag)
            {
              case 4:
                return MakeValue(string.Concat(character.item, ((Core.Value.Character) right).item));
              case 5:
                return left;
            }
            break;
          // Both sides tag 5 gives Missing; otherwise the right operand is returned as it is.
          case 5:
            if (right.Tag == 5)
              return Core.Value.Missing;
            return right;
          // The date and time tags only combine with a tag-5 operand; Number plus Character also
          // falls through to the throw.
          default:
            if (right.Tag == 5)
              return left;
            break;
        }
        // Reached by every unhandled pairing; the message is printed with both operands in
        // left-then-right order.
        FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<Core.Value, Core.Value>>(StringTable.Get(-1604497888)));
        throw new InvalidOperationException(FSharpFunc<Core.Value, Core.Value>.InvokeFast<string>(new AddErrorMessage(format), left, right));
      }

      /// <summary>
      /// Adds a plain T to a Value, using F# dynamic explicit conversion to turn T into a double.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Addition<T>(Core.Value left, T right)
      {
        switch (left.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) left).item;
            return MakeValue(dbl1 + LanguagePrimitives.ExplicitDynamic<T, double>(right));
          case 4:
            string item = ((Core.Value.Character) left).item;
            string str1 = item;
            // Boxing lets a T that implements IFormattable format with the invariant culture, so
            // 1.5 appends "1.5" whatever the thread culture is; a null T appends nothing.
            object obj = (object) right;
            string str2;
            if (obj is IFormattable formattable)
              str2 = formattable.ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture);
            else if (obj != null)
              str2 = right.ToString();
            else
              str2 = string.Empty;
            return MakeValue(str1 + str2);
          case 5:
            // A tag-5 left side yields the converted right operand as a new Number, not Missing.
            return MakeValue(LanguagePrimitives.ExplicitDynamic<T, double>(right));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497888)));
            // This message helper receives the operands as (right, left) to match the format's
            // T-then-Value argument order.
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new AddRightErrorMessage<T>(format), right, left));
        }
      }

      [SpecialName]
      internal static Core.Value AddConverted<T>(FSharpFunc<T, double> toDouble, Core.Value left, T right)
      {
        switch (left.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) left).item;
            return MakeValue(dbl1 + toDouble.Invoke(right));
          case 4:
            string item = ((Core.Value.Character) left).item;
            string str1 = item;
            object obj = (object) right;
            string str2;
            if (obj is IFormattable formattable)
              str2 = formattable.ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture);
            else
              str2 = obj != null ? right.ToString() : string.Empty;
            return MakeValue(str1 + str2);
          case 5:
            return MakeValue(toDouble.Invoke(right));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497888)));
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new AddRightConvertedErrorMessage<T>(toDouble, format), right, left));
        }
      }

      /// <summary>
      /// Mirror of Value-plus-T with T on the left; for a Character the formatted T comes first, so
      /// 5 + "x" gives "5x".
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Addition<T>(T left, Core.Value right)
      {
        switch (right.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) right).item;
            return MakeValue(dbl1 + LanguagePrimitives.ExplicitDynamic<T, double>(left));
          case 4:
            string item = ((Core.Value.Character) right).item;
            object obj = (object) left;
            string str1;
            if (obj is IFormattable formattable)
              str1 = formattable.ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture);
            else
              str1 = obj != null ? left.ToString() : string.Empty;
            return MakeValue(str1 + item);
          case 5:
            return MakeValue(LanguagePrimitives.ExplicitDynamic<T, double>(left));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497888)));
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new AddLeftErrorMessage<T>(format), left, right));
        }
      }

      [SpecialName]
      internal static Core.Value AddConverted<T>(
        FSharpFunc<T, double> toDouble,
        T left,
        Core.Value right)
      {
        switch (right.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) right).item;
            return MakeValue(dbl1 + toDouble.Invoke(left));
          case 4:
            string item = ((Core.Value.Character) right).item;
            object obj = (object) left;
            string str1;
            if (obj is IFormattable formattable)
              str1 = formattable.ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture);
            else
              str1 = obj != null ? left.ToString() : string.Empty;
            return MakeValue(str1 + item);
          case 5:
            return MakeValue(toDouble.Invoke(left));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497888)));
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new AddLeftConvertedErrorMessage<T>(toDouble, format), left, right));
        }
      }

      /// <summary>
      /// Numbers subtract; a tag-5 right side leaves the left side unchanged, and there is no
      /// string case, so Character minus Character throws.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Subtraction(Core.Value left, Core.Value right)
      {
        switch (left.Tag)
        {
          case 0:
            Core.Value.Number number = (Core.Value.Number) left;
            switch (right.Tag)
            {
              case 0:
                return MakeValue(number.item - ((Core.Value.Number) right).item);
              case 5:
                return left;
            }
            break;
          // A tag-5 left side acts as zero: tag 5 minus Number 4 gives Number -4, and tag 5 minus
          // tag 5 gives Missing.
          case 5:
            switch (right.Tag)
            {
              case 0:
                return MakeValue(-((Core.Value.Number) right).item);
              case 5:
                return Core.Value.Missing;
            }
            break;
          // Any other left value, dates and strings included, is only accepted with a tag-5 right
          // side and is returned unchanged.
          default:
            if (right.Tag == 5)
              return left;
            break;
        }
        FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<Core.Value, Core.Value>>(StringTable.Get(-1604497721)));
        throw new InvalidOperationException(FSharpFunc<Core.Value, Core.Value>.InvokeFast<string>(new SubtractErrorMessage(format), left, right));
      }

      /// <summary>
      /// Subtracts a plain T from a Value; a Character or date on the left throws, because only the
      /// number and tag-5 cases exist.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Subtraction<T>(Core.Value left, T right)
      {
        switch (left.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) left).item;
            return MakeValue(dbl1 - LanguagePrimitives.ExplicitDynamic<T, double>(right));
          case 5:
            // The negation runs on T before the conversion to double, so T must support unary
            // minus as well as explicit conversion.
            T negated = LanguagePrimitives.UnaryNegationDynamic<T, T>(right);
            return MakeValue(LanguagePrimitives.ExplicitDynamic<T, double>(negated));
          default:
            FSharpFunc<Core.Value, FSharpFunc<T, string>> format = PrintFormatToString<FSharpFunc<Core.Value, FSharpFunc<T, string>>>(new PrintfFormat<FSharpFunc<Core.Value, FSharpFunc<T, string>>, Unit, string, string, Tuple<Core.Value, T>>(StringTable.Get(-1604497721)));
            throw new InvalidOperationException(FSharpFunc<Core.Value, T>.InvokeFast<string>(new SubtractRightErrorMessage<T>(format), left, right));
        }
      }

      [SpecialName]
      internal static Core.Value SubtractConverted<T>(
        FSharpFunc<T, double> toDouble,
        FSharpFunc<T, T> negate,
        Core.Value left,
        T right)
      {
        switch (left.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) left).item;
            return MakeValue(dbl1 - toDouble.Invoke(right));
          case 5:
            T negated = negate.Invoke(right);
            return MakeValue(toDouble.Invoke(negated));
          default:
            FSharpFunc<Core.Value, FSharpFunc<T, string>> format = PrintFormatToString<FSharpFunc<Core.Value, FSharpFunc<T, string>>>(new PrintfFormat<FSharpFunc<Core.Value, FSharpFunc<T, string>>, Unit, string, string, Tuple<Core.Value, T>>(StringTable.Get(-1604497721)));
            throw new InvalidOperationException(FSharpFunc<Core.Value, T>.InvokeFast<string>(new SubtractRightConvertedErrorMessage<T>(toDouble, negate, format), left, right));
        }
      }

      /// <summary>
      /// T minus a Value: the T is converted and the number subtracted from it, so 10 - Number 4
      /// gives Number 6.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Subtraction<T>(T left, Core.Value right)
      {
        switch (right.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) right).item;
            return MakeValue(LanguagePrimitives.ExplicitDynamic<T, double>(left) - dbl1);
          // A tag-5 right side leaves the converted left operand unchanged instead of producing
          // Missing.
          case 5:
            return MakeValue(LanguagePrimitives.ExplicitDynamic<T, double>(left));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497721)));
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new SubtractLeftErrorMessage<T>(format), left, right));
        }
      }

      [SpecialName]
      internal static Core.Value SubtractConverted<T>(FSharpFunc<T, double> toDouble, T left, Core.Value right)
      {
        switch (right.Tag)
        {
          case 0:
            double dbl1 = ((Core.Value.Number) right).item;
            return MakeValue(toDouble.Invoke(left) - dbl1);
          case 5:
            return MakeValue(toDouble.Invoke(left));
          default:
            FSharpFunc<T, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<T, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<T, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<T, Core.Value>>(StringTable.Get(-1604497721)));
            throw new InvalidOperationException(FSharpFunc<T, Core.Value>.InvokeFast<string>(new SubtractLeftConvertedErrorMessage<T>(toDouble, format), left, right));
        }
      }

      /// <summary>
      /// Numbers multiply, and a Number with a Character repeats the string; unlike addition, any
      /// tag-5 operand makes the result Missing.
      /// </summary>
      [SpecialName]
      internal static Core.Value op_Multiply(Core.Value left, Core.Value right)
      {
        switch (left.Tag)
        {
          case 0:
            Core.Value.Number number = (Core.Value.Number) left;
            switch (right.Tag)
            {
              case 0:
                return MakeValue(number.item * ((Core.Value.Number) right).item);
              case 4:
                // The cast to int truncates toward zero, so Number 2.9 times "ab" repeats twice
                // and gives "abab".
                return MakeValue(Replicate((int) number.item, ((Core.Value.Character) right).item));
              case 5:
                return Core.Value.Missing;
            }
            break;
          case 4:
            Core.Value.Character character = (Core.Value.Character) left;
            switch (right.Tag)
            {
              case 0:
                return MakeValue(Replicate((int) ((Core.Value.Number) right).item, character.item));
              case 5:
                return Core.Value.Missing;
            }
            break;
          // A tag-5 left side gives Missing whatever the right side is, even a pairing that would
          // otherwise throw.
          case 5:
            return Core.Value.Missing;
          // Dates and times can only be multiplied by a tag-5 operand, which gives Missing;
          // Character times Character falls through to the throw.
          default:
            if (right.Tag == 5)
              return Core.Value.Missing;
            break;
        }
        // Unhandled pairings report both operands, with the multiplication format string fetched
        // from StringTable.
        FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>> format = PrintFormatToString<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>>(new PrintfFormat<FSharpFunc<Core.Value, FSharpFunc<Core.Value, string>>, Unit, string, string, Tuple<Core.Value, Core.Value>>(StringTable.Get(-1604497691)));
        throw new InvalidOperationException(FSharpFunc<Core.Value, Core.Value>.InvokeFast<string>(new MultiplyErrorMessage(format), left, right));
      }
    }
  }
}
