/*
 * Defines the ordering, equality and hashing used for the record types in Morph.Engine.Sas:
 * headers, subheader pointers, column format labels, row descriptors, pages, columns and cell
 * values. The comparers walk a fixed list of fields and return the first nonzero result, so the
 * order of fields in each method sets the sort priority. The union types Page and Value are first
 * ordered by their tag difference, and then by the fields of the shared case. The overloads that
 * take an IComparer or IEqualityComparer pass that object on to the nested list, array and generic
 * calls. Hashes fold each field into a running int with a shift-and-add step, and the trailing
 * Unit parameters are never read.
 */
namespace Morph.Engine.Sas
{
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  [global::Microsoft.FSharp.Core.AutoOpen]
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static partial class Core
  {
    /// <summary>
    /// Orders two headers by epl, then epm, then the ints epn and epo, and hands any tie to
    /// CompareHeadersTail for the remaining fields. epk is never read, so headers that differ only
    /// in epk compare as 0. Example: with equal epl and a.epm earlier than b.epm, the negative
    /// DateTime.Compare result is returned at once.
    /// </summary>
    internal static int CompareHeaders(Core.Header a, Core.Header b, Unit c)
    {
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      // DateTime.Compare looks only at the tick counts, so two values with the same ticks but a
      // different Kind count as equal here.
      int num2 = DateTime.Compare(a.epl, b.epl);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      int num3 = DateTime.Compare(a.epm, b.epm);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      num = a.epn;
      int num4 = b.epn;
      int num5;
      // The ints are mapped to -1, 0 or 1 by explicit tests rather than by subtraction, which
      // could overflow for values near int.MinValue or int.MaxValue.
      if (num < num4)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num > num4 ? 1 : 0);
      }
      int num6 = num5;
      if (num6 < 0)
      {
        return num6;
      }
      else if (num6 > 0)
      {
        return num6;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      num4 = a.epo;
      int num7 = b.epo;
      int num8;
      if (num4 < num7)
      {
        num8 = -1;
      }
      else
      {
        num8 = (num4 > num7 ? 1 : 0);
      }
      num = num8;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      // This is reached only when all four leading fields tie, so the full order is epl, epm, epn,
      // epo, epp, epq, epr, eps, ept.
      return Core.CompareHeadersTail(a, b, null);
    }

    /// <summary>
    /// Second half of the header ordering: epp as an int, then epq, epr, eps and ept with
    /// string.CompareOrdinal. CompareOrdinal compares UTF-16 code units, so culture and case play
    /// no part.
    /// </summary>
    internal static int CompareHeadersTail(Core.Header a, Core.Header b, Unit c)
    {
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      int num2 = a.epp;
      int num3 = b.epp;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      // CompareOrdinal places null before any non-null string and treats two nulls as equal, so
      // missing strings sort first.
      num2 = string.CompareOrdinal(a.epq, b.epq);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      num3 = string.CompareOrdinal(a.epr, b.epr);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      int num5 = string.CompareOrdinal(a.eps, b.eps);
      if (num5 < 0)
      {
        return num5;
      }
      else if (num5 > 0)
      {
        return num5;
      }
      var _5 = LanguagePrimitives.GenericComparer;
      // The last string comparison is returned unchanged, so its magnitude can exceed 1 and
      // callers must test only the sign.
      return string.CompareOrdinal(a.ept, b.ept);
    }

    /// <summary>
    /// Uses the same field order and gives the same results as CompareHeaders, ending in
    /// CompareHeadersStructuralTail. A change to one header ordering should be mirrored in the
    /// other if the two are to stay interchangeable.
    /// </summary>
    internal static int CompareHeadersStructural(Core.Header a, Core.Header b, Unit c)
    {
      int num;
      int num2 = DateTime.Compare(a.epl, b.epl);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      int num3 = DateTime.Compare(a.epm, b.epm);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      num = a.epn;
      int num4 = b.epn;
      int num5;
      if (num < num4)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num > num4 ? 1 : 0);
      }
      int num6 = num5;
      if (num6 < 0)
      {
        return num6;
      }
      else if (num6 > 0)
      {
        return num6;
      }
      num4 = a.epo;
      int num7 = b.epo;
      int num8;
      if (num4 < num7)
      {
        num8 = -1;
      }
      else
      {
        num8 = (num4 > num7 ? 1 : 0);
      }
      num = num8;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      return Core.CompareHeadersStructuralTail(a, b, null);
    }

    /// <summary>
    /// Tail of the structural ordering, with the same fields and string rules as
    /// CompareHeadersTail.
    /// </summary>
    internal static int CompareHeadersStructuralTail(Core.Header a, Core.Header b, Unit c)
    {
      int num;
      int num2 = a.epp;
      int num3 = b.epp;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      num2 = string.CompareOrdinal(a.epq, b.epq);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      num3 = string.CompareOrdinal(a.epr, b.epr);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      int num5 = string.CompareOrdinal(a.eps, b.eps);
      if (num5 < 0)
      {
        return num5;
      }
      else if (num5 > 0)
      {
        return num5;
      }
      return string.CompareOrdinal(a.ept, b.ept);
    }

    /// <summary>
    /// Tests every header field except epk for equality, checking epl through ept in the comparers'
    /// order and stopping at the first mismatch. string.Equals here is ordinal and treats two nulls
    /// as equal, so the headers this accepts are exactly those for which CompareHeaders returns 0.
    /// </summary>
    internal static bool HeadersEqualExceptFirst(Core.Header a, Core.Header b, Unit c)
    {
      // DateTime.Equals compares ticks only, which matches the DateTime.Compare calls in the
      // comparers.
      if (DateTime.Equals(a.epl, b.epl))
      {
        if (DateTime.Equals(a.epm, b.epm))
        {
          if (a.epn == b.epn)
          {
            if (a.epo == b.epo)
            {
              if (a.epp == b.epp)
              {
                if (string.Equals(a.epq, b.epq))
                {
                  if (string.Equals(a.epr, b.epr))
                  {
                    if (string.Equals(a.eps, b.eps))
                    {
                      return string.Equals(a.ept, b.ept);
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Runs the same chain as HeadersEqualExceptFirst with the string epk checked first, which
    /// makes it stricter than the header comparers, since they never read epk. Two headers can
    /// therefore compare as 0 and still be unequal here.
    /// </summary>
    internal static bool HeadersEqual(Core.Header a, Core.Header b, Unit c)
    {
      if (string.Equals(a.epk, b.epk))
      {
        if (DateTime.Equals(a.epl, b.epl))
        {
          if (DateTime.Equals(a.epm, b.epm))
          {
            if (a.epn == b.epn)
            {
              if (a.epo == b.epo)
              {
                if (a.epp == b.epp)
                {
                  if (string.Equals(a.epq, b.epq))
                  {
                    if (string.Equals(a.epr, b.epr))
                    {
                      if (string.Equals(a.eps, b.eps))
                      {
                        return string.Equals(a.ept, b.ept);
                      }
                      else
                      {
                        return false;
                      }
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Orders pointers by the ints etg and eth, then by the bytes eti and etj. Every step is
    /// normalised, so the result is always -1, 0 or 1.
    /// </summary>
    internal static int CompareSubHeaderPointers(Core.SubHeaderPointer a, Core.SubHeaderPointer b, Unit c)
    {
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      int num2 = a.etg;
      num = b.etg;
      int num3;
      if (num2 < num)
      {
        num3 = -1;
      }
      else
      {
        num3 = (num2 > num ? 1 : 0);
      }
      int num4 = num3;
      if (num4 < 0)
      {
        return num4;
      }
      else if (num4 > 0)
      {
        return num4;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      num = a.eth;
      int num5 = b.eth;
      int num6;
      if (num < num5)
      {
        num6 = -1;
      }
      else
      {
        num6 = (num > num5 ? 1 : 0);
      }
      num2 = num6;
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      // Bytes are unsigned, so 200 sorts above 10, as plain numbers would.
      byte b2 = a.eti;
      byte b3 = b.eti;
      int num7;
      if (b2 < b3)
      {
        num7 = -1;
      }
      else
      {
        num7 = (b2 > b3 ? 1 : 0);
      }
      num = num7;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      b2 = a.etj;
      b3 = b.etj;
      if (b2 < b3)
      {
        return -1;
      }
      else if (b2 > b3)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Same ordering and same results as CompareSubHeaderPointers.
    /// </summary>
    internal static int CompareSubHeaderPointersStructural(Core.SubHeaderPointer a, Core.SubHeaderPointer b, Unit c)
    {
      int num;
      int num2 = a.etg;
      num = b.etg;
      int num3;
      if (num2 < num)
      {
        num3 = -1;
      }
      else
      {
        num3 = (num2 > num ? 1 : 0);
      }
      int num4 = num3;
      if (num4 < 0)
      {
        return num4;
      }
      else if (num4 > 0)
      {
        return num4;
      }
      num = a.eth;
      int num5 = b.eth;
      int num6;
      if (num < num5)
      {
        num6 = -1;
      }
      else
      {
        num6 = (num > num5 ? 1 : 0);
      }
      num2 = num6;
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      byte b2 = a.eti;
      byte b3 = b.eti;
      int num7;
      if (b2 < b3)
      {
        num7 = -1;
      }
      else
      {
        num7 = (b2 > b3 ? 1 : 0);
      }
      num = num7;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      b2 = a.etj;
      b3 = b.etj;
      if (b2 < b3)
      {
        return -1;
      }
      else if (b2 > b3)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Orders labels by the shorts enh, eni, enj and enk in that sequence, returning only -1, 0 or
    /// 1. The fields eng and enf are not read here, though HashFormatLabel folds them in.
    /// </summary>
    internal static int CompareFormatLabels(Core.ColumnFormatLabel a, Core.ColumnFormatLabel b, Unit c)
    {
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      short num2 = a.enh;
      short num3 = b.enh;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      num2 = a.eni;
      num3 = b.eni;
      int num5;
      if (num2 < num3)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num2 > num3 ? 1 : 0);
      }
      int num6 = num5;
      if (num6 < 0)
      {
        return num6;
      }
      else if (num6 > 0)
      {
        return num6;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      num2 = a.enj;
      num3 = b.enj;
      int num7;
      if (num2 < num3)
      {
        num7 = -1;
      }
      else
      {
        num7 = (num2 > num3 ? 1 : 0);
      }
      int num8 = num7;
      if (num8 < 0)
      {
        return num8;
      }
      else if (num8 > 0)
      {
        return num8;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      num2 = a.enk;
      num3 = b.enk;
      if (num2 < num3)
      {
        return -1;
      }
      else if (num2 > num3)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Same ordering and same results as CompareFormatLabels.
    /// </summary>
    internal static int CompareFormatLabelsStructural(Core.ColumnFormatLabel a, Core.ColumnFormatLabel b, Unit c)
    {
      int num;
      short num2 = a.enh;
      short num3 = b.enh;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      num2 = a.eni;
      num3 = b.eni;
      int num5;
      if (num2 < num3)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num2 > num3 ? 1 : 0);
      }
      int num6 = num5;
      if (num6 < 0)
      {
        return num6;
      }
      else if (num6 > 0)
      {
        return num6;
      }
      num2 = a.enj;
      num3 = b.enj;
      int num7;
      if (num2 < num3)
      {
        num7 = -1;
      }
      else
      {
        num7 = (num2 > num3 ? 1 : 0);
      }
      int num8 = num7;
      if (num8 < 0)
      {
        return num8;
      }
      else if (num8 > 0)
      {
        return num8;
      }
      num2 = a.enk;
      num3 = b.enk;
      if (num2 < num3)
      {
        return -1;
      }
      else if (num2 > num3)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Folds six short fields into one int, in the order enk, enj, eni, enh, eng, enf. Each step
    /// computes hash = seed + (widened field + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)) with the same
    /// seed constant, and overflow wraps in C#'s default unchecked arithmetic. Changing the order
    /// of the steps changes every hash value.
    /// </summary>
    internal static int HashFormatLabel(Core.ColumnFormatLabel a, Unit b)
    {
      int num = 0;
      int seed = -1640531527;
      short num3 = a.enk;
      // The short is widened by copying its 16 bits into both halves of the int: 5 becomes 5 | (5
      // << 16) = 327685, and -1 becomes 65535 | -65536 = -1. Starting from 0, enk = 5 gives
      // -1640531527 + 327685 = -1640203842. On a negative hash, >> 2 is an arithmetic shift and
      // keeps the sign.
      num = seed + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      int seed2 = -1640531527;
      num3 = a.enj;
      num = seed2 + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      int seed3 = -1640531527;
      num3 = a.eni;
      num = seed3 + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      int seed4 = -1640531527;
      num3 = a.enh;
      num = seed4 + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      int seed5 = -1640531527;
      num3 = a.eng;
      num = seed5 + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      int seed6 = -1640531527;
      num3 = a.enf;
      num = seed6 + (((ushort)num3 | (num3 << 16)) + ((num << 6) + (num >> 2)));
      return num;
    }

    /// <summary>
    /// Orders Rows cases by the ints item3 and item4, then the shorts item5 and item6, returning
    /// -1, 0 or 1. Only item3 through item6 are read.
    /// </summary>
    internal static int CompareRows(Core.SubHeader.Rows a, Core.SubHeader.Rows b, Unit c)
    {
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      int item = a.item3;
      num = b.item3;
      int num2;
      if (item < num)
      {
        num2 = -1;
      }
      else
      {
        num2 = (item > num ? 1 : 0);
      }
      int num3 = num2;
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      num = a.item4;
      int num4 = b.item4;
      int num5;
      if (num < num4)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num > num4 ? 1 : 0);
      }
      item = num5;
      if (item < 0)
      {
        return item;
      }
      else if (item > 0)
      {
        return item;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      short item2 = a.item5;
      short num6 = b.item5;
      int num7;
      if (item2 < num6)
      {
        num7 = -1;
      }
      else
      {
        num7 = (item2 > num6 ? 1 : 0);
      }
      num = num7;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      item2 = a.item6;
      num6 = b.item6;
      if (item2 < num6)
      {
        return -1;
      }
      else if (item2 > num6)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Same ordering and same results as CompareRows.
    /// </summary>
    internal static int CompareRowsStructural(Core.SubHeader.Rows a, Core.SubHeader.Rows b, Unit c)
    {
      int num;
      int item = a.item3;
      num = b.item3;
      int num2;
      if (item < num)
      {
        num2 = -1;
      }
      else
      {
        num2 = (item > num ? 1 : 0);
      }
      int num3 = num2;
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      num = a.item4;
      int num4 = b.item4;
      int num5;
      if (num < num4)
      {
        num5 = -1;
      }
      else
      {
        num5 = (num > num4 ? 1 : 0);
      }
      item = num5;
      if (item < 0)
      {
        return item;
      }
      else if (item > 0)
      {
        return item;
      }
      short item2 = a.item5;
      short num6 = b.item5;
      int num7;
      if (item2 < num6)
      {
        num7 = -1;
      }
      else
      {
        num7 = (item2 > num6 ? 1 : 0);
      }
      num = num7;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      item2 = a.item6;
      num6 = b.item6;
      if (item2 < num6)
      {
        return -1;
      }
      else if (item2 > num6)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Orders pages by case. Pages of different kinds order by the difference of their tags;
    /// otherwise a's case is switched on and b is cast to the same case.
    /// </summary>
    internal static int ComparePages(Core.Page a, Core.Page b, Unit c)
    {
      IComparer genericComparer;
      // The raw tag difference is returned rather than -1 or 1; for example, tags 2 and 0 give 2.
      // Callers must test only the sign.
      if (a._tag != b._tag)
      {
        return a._tag - b._tag;
      }
      // The case is chosen from fwz while the tag test reads _tag, so the casts of b rely on equal
      // tags meaning the same case; a wrong case makes the cast throw InvalidCastException.
      switch (a.fwz)
      {
        case 0:
          {
            Page.Meta meta = (Page.Meta)a;
            Page.Meta meta2 = (Page.Meta)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            // Meta pages compare their subheader lists with F# structural list comparison, element
            // by element, using the generic comparer.
            FSharpList<SubHeader> item = meta.item;
            FSharpList<SubHeader> item2 = meta2.item;
            return item.CompareTo((object)item2, genericComparer);
          }
        case 1:
          {
            Page.Data data = (Page.Data)a;
            Page.Data data2 = (Page.Data)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            int num;
            // Data pages compare item1 first and look at the byte arrays only when item1 ties.
            int item3 = data.item1;
            int num2 = data2.item1;
            int num3;
            if (item3 < num2)
            {
              num3 = -1;
            }
            else
            {
              num3 = (item3 > num2 ? 1 : 0);
            }
            num = num3;
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            // F# generic comparison orders arrays by length first and then element by element, so
            // a shorter byte array sorts before a longer one whatever its contents.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, data.item2, data2.item2);
          }
        case 2:
          {
            Page.Mix mix = (Page.Mix)a;
            Page.Mix mix2 = (Page.Mix)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            int num;
            FSharpList<SubHeader> item4 = mix.item1;
            FSharpList<SubHeader> item5 = mix2.item1;
            // Mix pages order by the subheader list first, then by item2, then by the byte array
            // item3.
            num = item4.CompareTo((object)item5, genericComparer);
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            genericComparer = LanguagePrimitives.GenericComparer;
            int num6 = mix.item2;
            int num7 = mix2.item2;
            int num8;
            if (num6 < num7)
            {
              num8 = -1;
            }
            else
            {
              num8 = (num6 > num7 ? 1 : 0);
            }
            int num9 = num8;
            if (num9 < 0)
            {
              return num9;
            }
            else if (num9 > 0)
            {
              return num9;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, mix.item3, mix2.item3);
          }
        default:
          // Reached only when fwz is outside 0 to 2, and such pages tie.
          return 0;
      }
    }

    /// <summary>
    /// Variant of ComparePages whose first argument is the comparer for the nested list and array
    /// comparisons; the two pages come second and third. The field order and tag handling match the
    /// two-page overload.
    /// </summary>
    internal static int ComparePages(IComparer a, Core.Page b, Core.Page c, Unit d)
    {
      if (b._tag != c._tag)
      {
        return b._tag - c._tag;
      }
      switch (b.fwz)
      {
        case 0:
          {
            Page.Meta meta = (Page.Meta)b;
            Page.Meta meta2 = (Page.Meta)c;
            FSharpList<SubHeader> item = meta.item;
            FSharpList<SubHeader> item2 = meta2.item;
            // The supplied comparer is passed into the list comparison, so it also decides how the
            // subheaders inside the lists are ordered.
            return item.CompareTo((object)item2, a);
          }
        case 1:
          {
            Page.Data data = (Page.Data)b;
            Page.Data data2 = (Page.Data)c;
            int item3 = data.item1;
            int item4 = data2.item1;
            int num;
            if (item3 < item4)
            {
              num = -1;
            }
            else
            {
              num = (item3 > item4 ? 1 : 0);
            }
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(a, data.item2, data2.item2);
          }
        case 2:
          {
            Page.Mix mix = (Page.Mix)b;
            Page.Mix mix2 = (Page.Mix)c;
            FSharpList<SubHeader> item5 = mix.item1;
            FSharpList<SubHeader> item6 = mix2.item1;
            int num = item5.CompareTo((object)item6, a);
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            int num2;
            int item7 = mix.item2;
            int num3 = mix2.item2;
            int num4;
            if (item7 < num3)
            {
              num4 = -1;
            }
            else
            {
              num4 = (item7 > num3 ? 1 : 0);
            }
            num2 = num4;
            if (num2 < 0)
            {
              return num2;
            }
            else if (num2 > 0)
            {
              return num2;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(a, mix.item3, mix2.item3);
          }
        default:
          return 0;
      }
    }

    /// <summary>
    /// Hashes a page by seeding with its case number 0, 1 or 2 and folding in its fields with the
    /// shift-and-add step of HashFormatLabel, using comparer a for the list and array parts. Fields
    /// are folded last first: Data folds item2 then item1, and Mix folds item3, item2, item1.
    /// </summary>
    internal static int HashPage(IEqualityComparer a, Core.Page b, Unit c)
    {
      int num = 0;
      switch (b.fwz)
      {
        case 0:
          {
            Page.Meta meta = (Page.Meta)b;
            num = 0;
            // With a seed of 0 the shift terms vanish, so a Meta page hashes to -1640531527 plus
            // the list hash.
            num = -1640531527 + (meta.item.GetHashCode(a) + ((num << 6) + (num >> 2)));
            return num;
          }
        case 1:
          {
            Page.Data data = (Page.Data)b;
            num = 1;
            // Seed 1 contributes (1 << 6) + (1 >> 2) = 64 before the array hash is added.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(a, data.item2) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (data.item1 + ((num << 6) + (num >> 2)));
            return num;
          }
        case 2:
          {
            Page.Mix mix = (Page.Mix)b;
            num = 2;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(a, mix.item3) + ((num << 6) + (num >> 2)));
            // item2 is added directly as an int and does not go through the comparer.
            num = -1640531527 + (mix.item2 + ((num << 6) + (num >> 2)));
            num = -1640531527 + (mix.item1.GetHashCode(a) + ((num << 6) + (num >> 2)));
            return num;
          }
        // Cases other than 0 to 2 hash to their tag alone.
        default: return b._tag;
      }
    }

    /// <summary>
    /// Structural equality of pages, with comparer c passed into the list and array equality tests.
    /// Pages with different tags are never equal, and pages whose case falls outside 0 to 2 are
    /// equal whenever their tags match. Each case checks the same fields that ComparePages orders
    /// by.
    /// </summary>
    internal static bool PagesEqual(Core.Page a, Core.Page b, IEqualityComparer c, Unit d)
    {
      int tag = a._tag;
      int tag2 = b._tag;
      if (tag == tag2)
      {
        switch (a.fwz)
        {
          case 0:
            {
              Page.Meta meta = (Page.Meta)a;
              Page.Meta meta2 = (Page.Meta)b;
              FSharpList<SubHeader> item = meta.item;
              FSharpList<SubHeader> item2 = meta2.item;
              return item.Equals((object)item2, c);
            }
          case 1:
            {
              Page.Data data = (Page.Data)a;
              Page.Data data2 = (Page.Data)b;
              if (data.item1 == data2.item1)
              {
                // The byte arrays are compared only after item1 matches. Generic array equality
                // needs equal lengths and equal elements.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(c, data.item2, data2.item2);
              }
              else
              {
                return false;
              }
            }
          case 2:
            {
              Page.Mix mix = (Page.Mix)a;
              Page.Mix mix2 = (Page.Mix)b;
              FSharpList<SubHeader> item3 = mix.item1;
              FSharpList<SubHeader> item4 = mix2.item1;
              if (item3.Equals((object)item4, c))
              {
                if (mix.item2 == mix2.item2)
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(c, mix.item3, mix2.item3);
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
          default:
            return true;
        }
      }
      else
      {
        return false;
      }
    }
    /// <summary>
    /// Orders columns by emt, then emu and emv ordinally, then emw. The int c acts as an earlier
    /// result: a positive c is returned at once without reading either column, while zero or a
    /// negative value is ignored and the columns are compared in full. Example: c = 3 returns 3,
    /// and c = -2 with a.emt 1 and b.emt 4 returns -1.
    /// </summary>
    internal static int CompareColumns(Core.Column a, Core.Column b, int c, Unit d)
    {
      if (c > 0)
      {
        return c;
      }
      var _ = LanguagePrimitives.GenericComparer;
      int num;
      int num2 = a.emt;
      int num3 = b.emt;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      var _2 = LanguagePrimitives.GenericComparer;
      // An ordinal comparison can return any signed int, not just -1 or 1.
      num2 = string.CompareOrdinal(a.emu, b.emu);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      var _3 = LanguagePrimitives.GenericComparer;
      num3 = string.CompareOrdinal(a.emv, b.emv);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      var _4 = LanguagePrimitives.GenericComparer;
      int num5 = a.emw;
      int num6 = b.emw;
      if (num5 < num6)
      {
        return -1;
      }
      else if (num5 > num6)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Same rule for c and same field order as CompareColumns.
    /// </summary>
    internal static int CompareColumnsStructural(Core.Column a, Core.Column b, int c, Unit d)
    {
      if (c > 0)
      {
        return c;
      }
      int num;
      int num2 = a.emt;
      int num3 = b.emt;
      int num4;
      if (num2 < num3)
      {
        num4 = -1;
      }
      else
      {
        num4 = (num2 > num3 ? 1 : 0);
      }
      num = num4;
      if (num < 0)
      {
        return num;
      }
      else if (num > 0)
      {
        return num;
      }
      num2 = string.CompareOrdinal(a.emu, b.emu);
      if (num2 < 0)
      {
        return num2;
      }
      else if (num2 > 0)
      {
        return num2;
      }
      num3 = string.CompareOrdinal(a.emv, b.emv);
      if (num3 < 0)
      {
        return num3;
      }
      else if (num3 > 0)
      {
        return num3;
      }
      int num5 = a.emw;
      int num6 = b.emw;
      if (num5 < num6)
      {
        return -1;
      }
      else if (num5 > num6)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Orders two cell values. Values of different kinds order by the difference of their tags;
    /// otherwise the switch on a's case is read, and b is cast to that same case.
    /// </summary>
    internal static int CompareValues(Core.Value a, Core.Value b, Unit c)
    {
      IComparer genericComparer;
      if (a._tag != b._tag)
      {
        // This is the tag difference, so the result can be any int and callers should test only
        // the sign.
        return a._tag - b._tag;
      }
      // gaq chooses the case, and the casts of b assume that equal tags mean the same case;
      // otherwise the cast throws InvalidCastException.
      switch (a.gaq)
      {
        case 0:
          {
            Value.Number number = (Value.Number)a;
            Value.Number number2 = (Value.Number)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            double item = number.item;
            double item2 = number2.item;
            if (item < item2)
            {
              return -1;
            }
            if (item > item2)
            {
              return 1;
            }
            // A double pair that fails all three tests must involve NaN, since NaN is neither less
            // than, greater than nor equal to anything. Only then is F# generic comparison asked
            // for an answer.
            if (item == item2)
            {
              return 0;
            }
            else
            {
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer, item, item2);
            }
          }
        case 1:
          {
            Value.DateAndTime dateAndTime = (Value.DateAndTime)a;
            Value.DateAndTime dateAndTime2 = (Value.DateAndTime)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            // The date and time cases compare by ticks through DateTime.Compare.
            return DateTime.Compare(dateAndTime.item, dateAndTime2.item);
          }
        case 2:
          {
            Value.Date date = (Value.Date)a;
            Value.Date date2 = (Value.Date)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            return DateTime.Compare(date.item, date2.item);
          }
        case 3:
          {
            Value.Time time = (Value.Time)a;
            Value.Time time2 = (Value.Time)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            return DateTime.Compare(time.item, time2.item);
          }
        case 4:
          {
            Value.Character character = (Value.Character)a;
            Value.Character character2 = (Value.Character)b;
            genericComparer = LanguagePrimitives.GenericComparer;
            // Character values sort ordinally, with null before any string.
            return string.CompareOrdinal(character.item, character2.item);
          }
        default:
          return 0;
      }
    }

    /// <summary>
    /// Overload that takes the comparer first. It checks that the tags are equal before switching
    /// and returns the tag difference otherwise. The supplied comparer is used only for the NaN
    /// fallback of Number values.
    /// </summary>
    internal static int CompareValues(IComparer a, Core.Value b, Core.Value c, Unit d)
    {
      int tag = b._tag;
      int tag2 = c._tag;
      if (tag == tag2)
      {
        double num;
        double num2;
        switch (b.gaq)
        {
          case 0:
            {
              Value.Number number = (Value.Number)b;
              Value.Number number2 = (Value.Number)c;
              num = number.item;
              num2 = number2.item;
              if (num < num2)
              {
                return -1;
              }
              else if (num > num2)
              {
                return 1;
              }
              if (num == num2)
              {
                return 0;
              }
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(a, num, num2);
            }
          case 1:
            {
              Value.DateAndTime dateAndTime = (Value.DateAndTime)b;
              Value.DateAndTime dateAndTime2 = (Value.DateAndTime)c;
              return DateTime.Compare(dateAndTime.item, dateAndTime2.item);
            }
          case 2:
            {
              Value.Date date = (Value.Date)b;
              Value.Date date2 = (Value.Date)c;
              return DateTime.Compare(date.item, date2.item);
            }
          case 3:
            {
              Value.Time time = (Value.Time)b;
              Value.Time time2 = (Value.Time)c;
              return DateTime.Compare(time.item, time2.item);
            }
          case 4:
            {
              Value.Character character = (Value.Character)b;
              Value.Character character2 = (Value.Character)c;
              return string.CompareOrdinal(character.item, character2.item);
            }
          default:
            return 0;
        }
      }
      else
      {
        return tag - tag2;
      }
    }
    /// <summary>
    /// Hashes a value by seeding with its case number 0 to 4 and folding in one hash of the payload
    /// with the shift-and-add step. The seed terms (k &lt;&lt; 6) + (k &gt;&gt; 2) give 0, 64, 128,
    /// 192 and 257 for cases 0 to 4, so equal payload hashes in different cases give different
    /// results.
    /// </summary>
    internal static int HashValue(IEqualityComparer a, Core.Value b, Unit c)
    {
      int num = 0;
      switch (b.gaq)
      {
        case 0:
          {
            Value.Number number = (Value.Number)b;
            num = 0;
            // The Number, DateAndTime, Date and Time payloads are hashed through comparer a.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(a, number.item) + ((num << 6) + (num >> 2)));
            return num;
          }
        case 1:
          {
            Value.DateAndTime dateAndTime = (Value.DateAndTime)b;
            num = 1;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(a, dateAndTime.item) + ((num << 6) + (num >> 2)));
            return num;
          }
        case 2:
          {
            Value.Date d = (Value.Date)b;
            num = 2;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(a, d.item) + ((num << 6) + (num >> 2)));
            return num;
          }
        case 3:
          {
            Value.Time time = (Value.Time)b;
            num = 3;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(a, time.item) + ((num << 6) + (num >> 2)));
            return num;
          }
        case 4:
          {
            Value.Character character = (Value.Character)b;
            num = 4;
            string text = character.item;
            // The Character case does not consult comparer a: a null string hashes as 0 and any
            // other string uses string.GetHashCode.
            int textHash = (text != null) ? ((object)text).GetHashCode() : 0;
            num = -1640531527 + (textHash + ((num << 6) + (num >> 2)));
            return num;
          }
        default:
          // Cases outside 0 to 4 hash to their tag.
          return b._tag;
      }
    }
  }
}
