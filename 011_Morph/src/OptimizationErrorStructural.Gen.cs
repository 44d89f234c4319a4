/*
 * Supplies ordering, hashing and equality for OptimizationError values by dispatching on the case
 * tag. Every method first separates values by tag and then compares, hashes or tests equality on
 * the one payload of the cases that carry data. Cases 3 and 9 wrap nested error values that have
 * their own structural CompareTo, Equals and GetHashCode. Cases 5 through 8 hold a single name
 * string, which is handled ordinally. Any other tag has no payload examined here, so two values
 * with that tag are treated as identical.
 */
using System.Collections;
using Microsoft.FSharp.Core;

/// <summary>
/// Stateless helpers taking explicit x and y, so each method can be called with either argument
/// being any OptimizationError case; nothing is cached between calls.
/// </summary>
internal static class OptimizationErrorStructural
{
  /// <summary>
  /// Orders two errors by tag first, then by payload. Nested payloads use F#'s generic comparer
  /// rather than one supplied by the caller. Results are signed differences or comparer results,
  /// not normalised to -1, 0 or 1, so callers should test only the sign.
  /// </summary>
  internal static int Compare(Morph.DataServices.Expressions.Optimization.OptimizationError x, Morph.DataServices.Expressions.Optimization.OptimizationError y, Unit _unitPar)
  {
    // The tag check comes before any cast below, which guarantees both sides are the same case.
    // Otherwise casting y to x's case type would throw InvalidCastException.
    if (x._tag != y._tag)
    {
      // Subtraction gives the sign of the tag order; for example tag 5 against tag 8 returns -3,
      // so a CannotFindField sorts before a FieldReferenceInGlobalFormula regardless of names.
      return x._tag - y._tag;
    }

    switch (x.Tag)
    {
    case 3:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)y;
        // No comparer is passed into this overload, so the nested parse error is compared with
        // LanguagePrimitives.GenericComparer, the F# default structural comparer.
        IComparer comparer = LanguagePrimitives.GenericComparer;
        Morph.DataServices.Expressions.Parsing.ParseError leftItem = left.item;
        Morph.DataServices.Expressions.Parsing.ParseError rightItem = right.item;
        // Delegates to the parse error's own structural CompareTo, which decides the whole result
        // for this case.
        return leftItem.CompareTo(rightItem, comparer);
      }
    case 5:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)y;
        // Ordinal comparison works on UTF-16 code units and ignores culture, so "Zeta" sorts
        // before "alpha" because uppercase letters have lower codes. A null name sorts before any
        // non-null name.
        return string.CompareOrdinal(left._fieldName, right._fieldName);
      }
    case 6:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)y;
        return string.CompareOrdinal(left._parameterName, right._parameterName);
      }
    case 7:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated left = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated right = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)y;
        return string.CompareOrdinal(left._parameterName, right._parameterName);
      }
    case 8:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)y;
        return string.CompareOrdinal(left._fieldName, right._fieldName);
      }
    case 9:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError left = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError right = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)y;
        IComparer comparer = LanguagePrimitives.GenericComparer;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError leftItem = left.item;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError rightItem = right.item;
        return leftItem.CompareTo(rightItem, comparer);
      }
    // Reached when the tags match but the case has no payload compared here; such values count as
    // equal, keeping the ordering total.
    default:
      {
        return 0;
      }
    }
  }

  /// <summary>
  /// Same ordering as the overload above, except that nested payloads in cases 3 and 9 are compared
  /// with the caller's comparer. String payloads still use ordinal comparison and ignore comp.
  /// </summary>
  internal static int Compare(IComparer comp, Morph.DataServices.Expressions.Optimization.OptimizationError x, Morph.DataServices.Expressions.Optimization.OptimizationError y, Unit _unitPar)
  {
    int leftTag = x._tag;
    int rightTag = y._tag;
    // Tags are read into locals once, then compared the same way as the first overload, so both
    // overloads agree on how cases are ordered.
    if (leftTag != rightTag)
    {
      return leftTag - rightTag;
    }

    switch (x.Tag)
    {
    case 3:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)y;
        Morph.DataServices.Expressions.Parsing.ParseError leftItem = left.item;
        Morph.DataServices.Expressions.Parsing.ParseError rightItem = right.item;
        // Passing comp down lets a caller's comparer govern how the nested parse error orders its
        // own contents.
        return leftItem.CompareTo(rightItem, comp);
      }
    case 5:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)y;
        // Uses string.CompareOrdinal directly and does not route through comp, so the field name
        // order here does not depend on the comparer supplied.
        return string.CompareOrdinal(left._fieldName, right._fieldName);
      }
    case 6:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)y;
        return string.CompareOrdinal(left._parameterName, right._parameterName);
      }
    case 7:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated left = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated right = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)y;
        return string.CompareOrdinal(left._parameterName, right._parameterName);
      }
    case 8:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)y;
        return string.CompareOrdinal(left._fieldName, right._fieldName);
      }
    case 9:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError left = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError right = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)y;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError leftItem = left.item;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError rightItem = right.item;
        // The nested function usage error receives the caller's comparer, matching the handling of
        // case 3.
        return leftItem.CompareTo(rightItem, comp);
      }
    default:
      {
        // Payload-free cases of equal tag compare as 0 in this overload too, consistent with the
        // first overload.
        return 0;
      }
    }
  }

  /// <summary>
  /// Hashes a value by mixing its case tag with its payload hash. The result matches Equals: equal
  /// values share a tag and an equal payload, so they produce the same hash, provided comp hashes
  /// nested items consistently with how it compares them.
  /// </summary>
  internal static int HashOf(IEqualityComparer comp, Morph.DataServices.Expressions.Optimization.OptimizationError x, Unit _unitPar)
  {
    // Holds the case tag number as the seed that gets mixed in; it is set from a literal in each
    // branch rather than read from x.
    int hash;
    switch (x.Tag)
    {
    case 3:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula error = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)x;
        // The seed equals this case's tag, so errors of different cases with equal payload hashes
        // still tend to hash apart.
        hash = 3;
        // The seed mixes as (hash << 6) + (hash >> 2); for tag 3 that is 192 + 0 = 192. The
        // payload hash and the constant are then added. Large payload hashes can make the sum
        // leave the int range.
        return -1640531527 + (error.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      }
    case 5:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField error = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)x;
        hash = 5;
        // A null field name contributes 0 instead of throwing. For tag 5 the seed term is 320 + 1
        // = 321. The string's own GetHashCode is used and comp is not consulted for names.
        return -1640531527 + ((error._fieldName != null ? error._fieldName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      }
    case 6:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter error = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)x;
        hash = 6;
        // Same scheme with seed 6, giving a mix term of 384 + 1 = 385, so a parameter name and a
        // field name with equal text still hash differently from case 5.
        return -1640531527 + ((error._parameterName != null ? error._parameterName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      }
    case 7:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated error = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)x;
        hash = 7;
        // Seed 7 gives a mix term of 448 + 1 = 449, which keeps this case's hashes apart from
        // CannotFindParameter even though both hash a parameter name.
        return -1640531527 + ((error._parameterName != null ? error._parameterName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      }
    case 8:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula error = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)x;
        hash = 8;
        // Seed 8 gives a mix term of 512 + 2 = 514, which separates this case from
        // CannotFindField, which also hashes a field name.
        return -1640531527 + ((error._fieldName != null ? error._fieldName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      }
    case 9:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError error = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)x;
        hash = 9;
        // Seed 9 gives 576 + 2 = 578; the nested error hashes itself with the caller's comparer,
        // like the case 3 branch.
        return -1640531527 + (error.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      }
    default:
      {
        // Cases without a hashed payload return their tag unmixed, so every value of such a case
        // hashes alike, as Equals requires for values it treats as equal.
        return x._tag;
      }
    }
  }

  /// <summary>
  /// Structural equality in which nested payloads use the supplied comparer. y is not checked for
  /// null here, so both arguments must be non-null.
  /// </summary>
  internal static bool Equals(Morph.DataServices.Expressions.Optimization.OptimizationError x, Morph.DataServices.Expressions.Optimization.OptimizationError y, IEqualityComparer comp, Unit _unitPar)
  {
    // Different tags are never equal, and this check also protects the casts below from mismatched
    // case types.
    if (x._tag != y._tag)
    {
      return false;
    }

    switch (x.Tag)
    {
    case 3:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)y;
        Morph.DataServices.Expressions.Parsing.ParseError leftItem = left.item;
        Morph.DataServices.Expressions.Parsing.ParseError rightItem = right.item;
        // Equality of the nested parse error is decided by that type's comparer-aware Equals,
        // keeping it consistent with HashOf when the same comp is used.
        return leftItem.Equals(rightItem, comp);
      }
    case 5:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)y;
        // string.Equals is ordinal and case-sensitive; two null names count as equal and a null
        // against a non-null name does not.
        return string.Equals(left._fieldName, right._fieldName);
      }
    case 6:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)y;
        return string.Equals(left._parameterName, right._parameterName);
      }
    case 7:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated left = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated right = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)y;
        return string.Equals(left._parameterName, right._parameterName);
      }
    case 8:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)y;
        return string.Equals(left._fieldName, right._fieldName);
      }
    case 9:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError left = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError right = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)y;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError leftItem = left.item;
        Morph.DataServices.Expressions.Library.InvalidFunctionUsageError rightItem = right.item;
        return leftItem.Equals(rightItem, comp);
      }
    default:
      {
        // A shared tag with no payload examined means equal, matching Compare returning 0 and
        // HashOf returning the bare tag.
        return true;
      }
    }
  }

  /// <summary>
  /// Equality without a comparer: nested payloads fall back to their own single-argument Equals.
  /// </summary>
  internal static bool Equals(Morph.DataServices.Expressions.Optimization.OptimizationError x, Morph.DataServices.Expressions.Optimization.OptimizationError y, Unit _unitPar)
  {
    // Only y is checked for null. x is dereferenced directly, so a null x throws instead of
    // returning false.
    if (y == null)
    {
      return false;
    }

    // Values from different cases are unequal, and this check comes before the casts so each cast
    // matches the actual case type.
    if (x._tag != y._tag)
    {
      return false;
    }

    switch (x.Tag)
    {
    case 3:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotParseEvalFormula)y;
        // Uses the parse error's parameterless Equals, so any comparer-sensitive parts of it
        // follow that type's default equality rather than a caller's comparer.
        return left.item.Equals(right.item);
      }
    case 5:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindField)y;
        // Name checks are ordinal, like every other overload here, so both Equals overloads agree
        // for cases 5 to 8.
        return string.Equals(left._fieldName, right._fieldName);
      }
    case 6:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter left = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter right = (Morph.DataServices.Expressions.Optimization.OptimizationError.CannotFindParameter)y;
        return string.Equals(left._parameterName, right._parameterName);
      }
    case 7:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated left = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated right = (Morph.DataServices.Expressions.Optimization.OptimizationError.ParameterNotEvaluated)y;
        return string.Equals(left._parameterName, right._parameterName);
      }
    case 8:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula left = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula right = (Morph.DataServices.Expressions.Optimization.OptimizationError.FieldReferenceInGlobalFormula)y;
        return string.Equals(left._fieldName, right._fieldName);
      }
    case 9:
      {
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError left = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)x;
        Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError right = (Morph.DataServices.Expressions.Optimization.OptimizationError.InvalidFunctionUsageError)y;
        return left.item.Equals(right.item);
      }
    default:
      {
        // Tags matched and no payload exists to check, so the values are equal.
        return true;
      }
    }
  }
}
